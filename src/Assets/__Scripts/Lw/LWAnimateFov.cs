/*
 * Animates a camera's field of view from the value it had at Awake toward fovTarget over
 * timeToTarget seconds. The update runs in LateUpdate, so it overrides field-of-view changes made
 * earlier in the same frame. Each Init call rewinds the timer and restores the starting value,
 * which restarts the animation.
 */
using UnityEngine;

[AddComponentMenu("LoneWolf/Camera Behaviors/Animate FOV")]
public class LWAnimateFov : LWCameraBehavior 
{
	// --------------------------------------------------------------------
	// Inspector-assigned variables
	// --------------------------------------------------------------------
	
	public float fovTarget;
	public float timeToTarget;
	
	// --------------------------------------------------------------------
	// MonoBehaviour methods
	// --------------------------------------------------------------------
	
	void Awake()
	{
		cameraComponent = camera;
		// This value is the start point of every animation and the value Init restores.
		defaultFov = cameraComponent.fieldOfView;
	}
	
	// Use this for late modification
	void LateUpdate ()
	{
		timer += Time.deltaTime;
		// Mathf.Lerp clamps its factor to 0..1, so the view holds at fovTarget once timer passes
		// timeToTarget. For example, with a default of 60, a target of 40 and 2 seconds, the view
		// is at 50 after 1 second.
		cameraComponent.fieldOfView = Mathf.Lerp(defaultFov, fovTarget, timer / timeToTarget);
	}
	
	// --------------------------------------------------------------------
	// Public methods
	// --------------------------------------------------------------------
	
	public override void Init()
	{
		timer = 0f;
		cameraComponent.fieldOfView = defaultFov;
	}
	
	// --------------------------------------------------------------------
	// Private variables
	// --------------------------------------------------------------------
	
	private float timer;
	private float defaultFov;
	private Camera cameraComponent;
}
