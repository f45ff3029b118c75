using UnityEngine;

/// <summary>
/// A lock mechanism of the Shianti cube: the wards that its buttons work.
/// </summary>
public class LockWardMatrix : MonoBehaviour
{
}
