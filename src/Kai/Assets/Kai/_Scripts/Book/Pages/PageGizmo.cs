using UnityEngine;

/// <summary>
/// Page gizmo.
/// </summary>
public class PageGizmo : MonoBehaviour
{
}
