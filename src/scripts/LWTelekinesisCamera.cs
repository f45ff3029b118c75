/*
 * Aims the camera during a telekinesis throw. Init subscribes once to the player's throw and hit
 * events. A throw starts FOLLOWING, where the look point travels from the thrown object to the
 * player's target along interpolationCurve, and a hit switches to ZOOMING, which aims at the
 * target. Each event resets timer and records the current FOV, which the active state then blends
 * toward its own target through its curve. LateUpdate relies on a throw having happened first,
 * since fromTarget and toTarget are only set there.
 */
using UnityEngine;

[AddComponentMenu("LoneWolf/Camera Behaviors/CrossbowCamera")]
public class LWTelekinesisCamera : LWCameraBehavior
{
	#region Public Fields
	
	public bool elastic = true;
	public float followingSpeed = 3.5f;
	public AnimationCurve interpolationCurve;
	
	public float followingFovTarget;
	public float impactFovTarget;
	public AnimationCurve followingFovCurve;
	public AnimationCurve impactFovCurve;
	
	#endregion
	
	#region States
	
	private enum LWTelekinesisCameraState
	{
		FOLLOWING,
		ZOOMING
	}
	
	private LWTelekinesisCameraState state;
	
	#endregion
	
	#region Cached Fields
	
	private Transform fromTarget;
	private Transform toTarget;
	
	private Transform transformComponent;
	private Camera cameraComponent;
	
	private Vector3 lookAtPosition;
	private float roll;
	private float timer;
	private float fromFov;
	
	private LWPlayer player;
	
	#endregion
	
	#region Functions
	
	void Awake()
	{
		state = LWTelekinesisCameraState.FOLLOWING;
		
		transformComponent = transform;
		cameraComponent = camera;
		
		// The roll is read once here and reapplied after every LookAt, which would otherwise
		// discard it.
		roll = transformComponent.localRotation.eulerAngles.z;
	}
	
	void LateUpdate()
	{
		timer += Time.deltaTime;
		
		switch(state)
		{
			case LWTelekinesisCameraState.FOLLOWING:
				
				Vector3 newLookAtPosition = Vector3.Lerp(fromTarget.position, toTarget.position, interpolationCurve.Evaluate(timer));
				if(elastic)
				{
					// Elastic mode closes followingSpeed times deltaTime of the gap each frame,
					// e.g. 3.5 times 0.016 is about 5.6 percent, so the view trails the moving
					// point.
					lookAtPosition = Vector3.Lerp(lookAtPosition, newLookAtPosition, followingSpeed * Time.deltaTime);
				}
				else
				{
					lookAtPosition = newLookAtPosition;
				}
				
				transformComponent.LookAt(lookAtPosition);
				transformComponent.Rotate(Vector3.forward, roll);
				cameraComponent.fieldOfView = Mathf.Lerp(fromFov, followingFovTarget, followingFovCurve.Evaluate(timer));
				
				break;
			
			case LWTelekinesisCameraState.ZOOMING:
			
				if(elastic)
				{
					// Here the factor is the growing timer, so catching up speeds up and becomes a
					// snap once timer reaches one second.
					lookAtPosition = Vector3.Lerp(lookAtPosition, toTarget.position, timer);
				}
				else
				{
					lookAtPosition = toTarget.position;
				}
				
				transformComponent.LookAt(lookAtPosition);
				transformComponent.Rotate(Vector3.forward, roll);
				cameraComponent.fieldOfView = Mathf.Lerp(fromFov, impactFovTarget, impactFovCurve.Evaluate(timer));
			
				break;
		}
	}
	
	private void OnTelekinesisObjectThrown(Transform telekinesisObject)
	{
		state = LWTelekinesisCameraState.FOLLOWING;
		
		fromTarget = telekinesisObject;
		lookAtPosition = fromTarget.position;
		
		toTarget = LWArenaManager.combatManager.GetPlayerTarget().bodyTransform;
		
		timer = 0;
		fromFov = cameraComponent.fieldOfView;
	}
	
	private void OnTelekinesisObjectHit()
	{
		state = LWTelekinesisCameraState.ZOOMING;
		
		timer = 0;
		fromFov = cameraComponent.fieldOfView;
	}
	
	public override void Init()
	{
		if(player == null)
		{
			player = (LWPlayer)LWArenaManager.combatManager.GetPlayer();
			player.OnTelekinesisObjectThrownEvent += OnTelekinesisObjectThrown;
			player.OnTelekinesisObjectHitEvent += OnTelekinesisObjectHit;
		}
	}
	
	#endregion
}
