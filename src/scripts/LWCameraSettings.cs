/*
 * Holds camera tuning values as an asset. They are private serialized fields with defaults,
 * readable only through the get-only properties. The two lineup fields are the only public,
 * writable members.
 */
using UnityEngine;

public class LWCameraSettings : ScriptableObject
{
	[SerializeField] private Vector2 speed = new Vector2(100f, 100f);
	[SerializeField] private float resetDelay = 2f;
	[SerializeField] private float resetSpeed = 1f;
	/// <summary>
	/// DefaultAngle has no initializer, so it is (0, 0) unless the asset sets it.
	/// </summary>
	[SerializeField] private Vector2 defaultAngle;
	[SerializeField] private float minVerticalAngle = -10f;
	[SerializeField] private float maxVerticalAngle = 40f;
	[SerializeField] private float halfHorizontalAngle = 30f;
	[SerializeField] private float fov = 45f;
	[SerializeField] private float distance = 5f;
	/// <summary>
	/// PreferredBoundarySize is 0 unless the asset sets it.
	/// </summary>
	[SerializeField] private float preferredBoundarySize;

	public bool useDetailedLineup;
	public bool[] lineupDescription;

	public Vector2 Speed { get { return speed; } }
	public float ResetDelay { get { return resetDelay; } }
	public float ResetSpeed { get { return resetSpeed; } }
	public Vector2 DefaultAngle { get { return defaultAngle; } }
	public float MinVerticalAngle { get { return minVerticalAngle; } }
	public float MaxVerticalAngle { get { return maxVerticalAngle; } }
	public float HalfHorizontalAngle { get { return halfHorizontalAngle; } }
	public float Fov { get { return fov; } }
	public float Distance { get { return distance; } }
	public float PreferredBoundarySize { get { return preferredBoundarySize; } }
}
