/*
 * Drives eased transitions of the child cameras' x/y position, z rotation and orthographic size
 * through a single static instance. Callers set targets with AnimatePosition, AnimateRotation,
 * AnimateSize or MoveTo, may set AnimationDuration, and then call StartAnimation. LateUpdate
 * advances unpaused time, shapes it with TransitionCurve, and when time runs out snaps to the
 * targets, calls Reset and then the end callback. The Animate methods throw while an animation
 * plays, so Reset must come first to change one.
 */
using UnityEngine;

public class BookCameraController : MonoBehaviour 
{
	/// references
	static private BookCameraController instance;
	
	/// MEMBERS
	public float DefaultTransitionDuration;
	public AnimationCurve TransitionCurve;
	
	// absolute animated values
	private Vector3 startPosition, targetPosition;
	private float startRotation, targetRotation;
	private float startSize, targetSize;
	
	// private
	private float animationDuration;
	private float currentTime;
	private bool animatingPosition;
	private bool animatingRotation;
	private bool animatingSize;
	private bool isAnimating;
	
	// all cameras as children
	private Camera[] cameras;
	
	// end of transition delegate
	private System.Action OnAnimationEnded;
	
	////
	
	/// accessors - get/set
	static public BookCameraController Instance { get { return instance; } }

	public Vector2 Position
	{
		get
		{
			// The implicit Vector3 to Vector2 conversion drops z.
			return transform.position;	
		}
		set
		{
			// Only x and y are replaced, so the camera keeps its depth.
			Vector3 position = transform.position;
			position.x = value.x;
			position.y = value.y;
			transform.position = position;
		}
	}
	
	public Vector2 TargetPosition
	{
		set
		{
			targetPosition.x = value.x;
			targetPosition.y = value.y;
		}
	}

	public float ZRotation
	{
		get
		{
			return transform.rotation.eulerAngles.z;
		}
		set
		{
			Quaternion rotation = transform.rotation;
			// A zero angle becomes the identity quaternion instead of going through Euler angles.
			if(Mathf.Approximately(value, 0))
			{
				rotation = Quaternion.identity;
			}
			else
			{
				rotation.eulerAngles = new Vector3(0, 0, value);
			}
			transform.rotation = rotation;
		}
	}

	public float Size
	{
		get
		{
			// Reads only the first camera, because the setter writes the same size to every
			// camera. This needs at least one child camera.
			return cameras[0].orthographicSize;
		}
		set
		{
			foreach(Camera cam in cameras)
			{
				cam.orthographicSize = value;
			}
		}
	}
	
	public Camera GetCameraByLayer(string layerName)
	{
		foreach(Camera cam in cameras)
		{
			// An unknown layer name gives -1, so the mask becomes 0 and no camera matches, which
			// returns null. Layer 8, for example, gives the mask 256.
			int layerID = LayerMask.NameToLayer(layerName);
			int mask = (layerID < 0) ? 0 : (1 << layerID);

			if((cam.cullingMask & mask) != 0)
			{
				return cam;
			}
		}
		
		return null;
	}
	
	public float AnimationDuration
	{
		set
		{
			// Zero or negative values fall back to DefaultTransitionDuration. Reset also restores
			// the default, so set this after Reset.
			animationDuration = (value <= 0) ? DefaultTransitionDuration : value;
		}
	}
	
	public bool IsAnimating{ get{ return isAnimating; } }
	
	public System.Action OnAnimationEndedDelegate
	{
		set { OnAnimationEnded = value; }
	}

	/// methods
	public void MoveTo(Vector3 target, bool immediate)
	{
		// The immediate path writes only x and y, and turns off any pending position channel.
		if(immediate)
		{
			Vector3 p = transform.position;
			p.x = target.x;
			p.y = target.y;
			transform.position = p;
			animatingPosition = false;
		}
		else
		{
			// Only arms the position channel and does not set isAnimating, so nothing moves until
			// StartAnimation.
			startPosition = transform.position;
			targetPosition = target;
			currentTime = 0;
			animatingPosition = true;
		}
	}
	
	/// Assigning start and target and immediatly start the animation
	public void AnimatePosition(Vector2 target)
	{	
		if(isAnimating)
		{
			throw new System.Exception("Animations cannot be changed while already playing! Maybe you should call Reset() first?");
		}
		
		startPosition = Position;
		targetPosition = target;
		animatingPosition = true;
	}
	
	/// Assigning start and target and immediatly start the animation
	public void AnimateRotation(float target)
	{
		if(isAnimating)
		{
			throw new System.Exception("Animations cannot be changed while already playing! Maybe you should call Reset() first?");
		}
		
		startRotation = ZRotation;
		targetRotation = target;
		animatingRotation = true;
	}
	
	public void AnimateSize(float target)
	{
		if(isAnimating)
		{
			throw new System.Exception("Animations cannot be changed while already playing! Maybe you should call Reset() first?");
		}
		
		startSize = Size;
		targetSize = target;
		animatingSize = true;
	}
	
	public void Reset()
	{
		animatingPosition = false;
		animatingRotation = false;
		animatingSize = false;
		
		isAnimating = false;
		
		animationDuration = DefaultTransitionDuration;
		currentTime = 0;
	}
	
	public void StartAnimation(System.Action onAnimationEndedDelegate = null)
	{
		// At least one of the three channels must be armed.
		if(!animatingPosition && !animatingRotation && !animatingSize)
		{
			throw new System.Exception("No animation is set!");
		}
		
		currentTime = 0;
		isAnimating = true;
		
		// Replaces any callback set through OnAnimationEndedDelegate, even with null.
		OnAnimationEnded = onAnimationEndedDelegate;
	}

	/// events
	void Awake()
	{
		if(instance != null)
		{
			throw new System.Exception(string.Format("An object of type {0} already exists: {1}", this.GetType().ToString(), instance.name));
		}

		// init singleton and members
		instance = this;

		startPosition = transform.position;
		targetPosition = startPosition;
		
		currentTime = 0;
		animatingPosition = false;

		// Cameras are collected once here, so cameras added later are never resized.
		cameras = gameObject.GetComponentsInChildren<Camera>();
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	void LateUpdate()
	{
		// if no animation, do nothing
		if(!isAnimating)
			return;
		
		// else advance the current animations
		currentTime += TimeManager.Instance.GetUnpausedDeltaTime();
		
		// Strict comparison, so the finishing frame writes the exact targets instead of the curve
		// value at 1.
		if(currentTime > animationDuration) 
		{
			// End Animation
			if(animatingPosition)
			    Position = targetPosition;
			
			if(animatingRotation)
				ZRotation = targetRotation;
			
			if(animatingSize)
				Size = targetSize;
			
			// The callback is taken and cleared before Reset, so a callback that starts a new
			// animation is not wiped by Reset.
			System.Action onEnded = OnAnimationEnded;
			OnAnimationEnded = null;

			Reset();

			if(onEnded != null)
			{
				onEnded();
			}
		}
		else
		{
			// Animate
			if(animatingPosition)
			{
				// Normalised time, for example 0.5 s of 2 s, gives 0.25 before the curve is
				// applied.
				float t = TransitionCurve.Evaluate(currentTime/animationDuration);
				Vector3 p = Vector3.Lerp(startPosition, targetPosition, t);
				Position = p;
			}
			
			if(animatingRotation)
			{
				float t = TransitionCurve.Evaluate(currentTime/animationDuration);
				// LerpAngle takes the short way round, so 350 to 10 passes through 0 rather than
				// 180.
				float r = Mathf.LerpAngle(startRotation, targetRotation, t);
				ZRotation = r;
			}
			
			if(animatingSize)
			{
				float t = TransitionCurve.Evaluate(currentTime/animationDuration);
				float s = Mathf.Lerp(startSize, targetSize, t);
				Size = s;
			}
		}
	}
}
