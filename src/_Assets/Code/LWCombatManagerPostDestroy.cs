/*
 * Empty MonoBehaviour component; attaching it adds no state or behaviour.
 */
using UnityEngine;

public class LWCombatManagerPostDestroy : MonoBehaviour {
	
}
