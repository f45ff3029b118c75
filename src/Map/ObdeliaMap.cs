using UnityEngine;

public class ObdeliaMap : MonoBehaviour
{
	// How a map location lets the player pass through it
	public enum PassConditionType
	{
		None,
		Flag,
	}
}
