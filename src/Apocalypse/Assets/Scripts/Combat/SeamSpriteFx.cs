using UnityEngine;

/// <summary>
/// Full screen seam sprite of the combat GUI.
/// </summary>
public class SeamSpriteFx : MonoBehaviour
{
}
