using UnityEngine;

/// <summary>
/// Compound Directional Gesture QTE that starts out with a precision evaluation.
/// </summary>
public class LWKeyboardPrecisionDirectionalQTE : LWQTE
{
	private enum PrecisionSwipeState
	{
		INIT,
		PRECISION,
		SWIPE,
		RESULT,
	}
	
	/// <summary>
	/// QTE State
	/// </summary>
	private PrecisionSwipeState internalState;
	
	/// <summary>
	/// Direction of the swipe
	/// </summary>
	private Vector3 direction;
	
	/// <summary>
	/// QTE Graphics.
	/// </summary> 
	private LWPrecisionSwipeQTEGraphics qteGraphics;
	
	/// <summary>
	/// Start position of the drag QTE.
	/// </summary>
	[HideInInspector]
    public Vector3 startPosition;
	
	/// <summary>
	/// End position of the drag QTE.
	/// </summary>
	[HideInInspector]
    public Vector3 endPosition;
	
	/// <summary>
	/// Drag target position
	/// </summary>
	public Transform dragTarget;
	
	/// <summary>
	/// Precision duration.
	/// </summary> 
	private float precisionDuration;
	
	/// <summary>
	/// Scale curve during precision phase.
	/// </summary> 
	private AnimationCurve precisionScaleCurve;

	/// <summary>
	/// Duration for swipe stage.
	/// </summary> 
	private float swipeDuration;
	
	/// <summary>
	/// Duration of swipe stage that must be exceeded in order to get a lower success.
	/// </summary> 
	private float swipePerfectDuration;
	
	/// <summary>
	/// Timer of the precision stage.
	/// </summary> 
	private float precisionTimer;
	
	/// <summary>
	/// Timer of the swipe stage.
	/// </summary> 
	private float swipeTimer;	
	
	/// <summary>
	/// The total unprojected swipe so far.
	/// </summary>
	private Vector3 totalUnprojectedSwipe;

	private string virtualKeyName = "Right";
	
	////////////////////////////////////////////////////////////////////////////////
	/// Properties
	////////////////////////////////////////////////////////////////////////////////
	
    /// <summary>
    /// Swipe direction.
    /// </summary>
    public Vector3 Direction
    {
        get
        {
            return direction;
        }
        set
        {
            direction = value.normalized;
            direction.z = 0.0f;
        }
    }

	public void FlipHorizontally()
	{
		Vector3 direction = this.Direction;
		direction.x = -direction.x;
		this.Direction = direction;

		if (this.virtualKeyName == "Right")
		{
			this.virtualKeyName = "Left";
		}
		else if (this.virtualKeyName == "Left")
		{
			this.virtualKeyName = "Right";
		}
	}
	
	/// <summary>
    /// Called upon construction
    /// </summary>
    protected void Awake()
    {
        this.qteGraphics = GetComponent<LWPrecisionSwipeQTEGraphics>();
        Disable();
        gameObject.SetActive(false);
        internalState = PrecisionSwipeState.INIT;
    }
	
	/// <summary>
	/// Called every frame while in enabled state to update the swipe status.
	/// </summary>
	protected void Update()
	{
		if(this.enabled)
		{
			switch(internalState)
			{
			case PrecisionSwipeState.PRECISION:
				{
					precisionTimer += TimeManager.Instance.GetUnscaledDeltaTime();
                    KeyBindingManager keyBindings = KeyBindingManager.Instance;
					if (precisionTimer >= (.7f * precisionDuration))
					{
						if (keyBindings.GetVirtualKeyDown("QTE", "Right") ||
							keyBindings.GetVirtualKeyDown("QTE", "Left") ||
							keyBindings.GetVirtualKeyDown("QTE", "Up") ||
							keyBindings.GetVirtualKeyDown("QTE", "Down") ||
							keyBindings.GetVirtualKeyDown("QTE", "Action"))
						{
							this.qteGraphics.PlayFailAnimation();
		                    SendResult(0f);
		                    internalState = PrecisionSwipeState.RESULT;
		                    Disable();
		                    return; // Don't continue to swipe stage this frame.
						}						
					}
					
					if (precisionTimer >= precisionDuration)
					{
						this.qteGraphics.SetPrecisionScaleAmount(0f);
						internalState = PrecisionSwipeState.SWIPE;
					}
					
					float scale = precisionScaleCurve.Evaluate(precisionTimer / precisionDuration);
					this.qteGraphics.SetPrecisionScaleAmount(scale);
					break;
				}
				
			case PrecisionSwipeState.SWIPE:
				{
					swipeTimer += TimeManager.Instance.GetUnscaledDeltaTime();
					this.qteGraphics.SetSwipeNormalizedTime(1f - Mathf.Clamp01(swipeTimer / swipeDuration));
				
					EvaluateGesture(false);
					
					break;
				}
			}
		}
	}

	public void Setup(LWPrecisionSwipeQTEDescriptor qteDescriptor, bool healthConsumingQte)
	{
		// HACK - qte descriptors don't specify combat/item
		this.combat = true;
		
		
		this.precisionDuration = qteDescriptor.PrecisionDuration;		
		this.swipePerfectDuration = qteDescriptor.SwipePerfectDuration;
        this.swipeDuration = qteDescriptor.SwipeDuration;
        this.OutputHandler = qteDescriptor.Handler;
        this.precisionScaleCurve = qteDescriptor.PrecisionScaleCurve;

		this.direction = (Vector3)qteDescriptor.SwipeDirection;

		// Determine the virtual key closest to the swipe direction
		float angle = Mathf.Abs(Mathf.Acos(Vector3.Dot(this.direction, new Vector3(1.0f, 0.0f, 0.0f))));
		float smallestAngle = angle;
		this.virtualKeyName = "Right";
		
		angle = Mathf.Abs(Mathf.Acos(Vector3.Dot(this.direction, new Vector3(0.0f, 1.0f, 0.0f))));
		if (angle < smallestAngle)
		{
			smallestAngle = angle;
			this.virtualKeyName = "Up";
		}

		angle = Mathf.Abs(Mathf.Acos(Vector3.Dot(this.direction, new Vector3(-1.0f, 0.0f, 0.0f))));
		if (angle < smallestAngle)
		{
			smallestAngle = angle;
			this.virtualKeyName = "Left";
		}

		angle = Mathf.Abs(Mathf.Acos(Vector3.Dot(this.direction, new Vector3(0.0f, -1.0f, 0.0f))));
		if (angle < smallestAngle)
		{
			smallestAngle = angle;
			this.virtualKeyName = "Down";
		}

		
		Vector3 position = this.transform.localPosition;
        position = (Vector3)qteDescriptor.ScreenPosition;
        this.transform.localPosition = position;

		this.qteGraphics.SetHealthConsuming(healthConsumingQte);
	}
	
	/// <summary>
	/// Enables the player to input commands.
	/// </summary>
	public void Enable()
	{
		this.dragTarget.localPosition = Vector3.zero;
		this.startPosition = Vector3.zero;
		this.precisionTimer = 0.0f;
		this.swipeTimer = 0.0f;
		
		this.qteGraphics.setArrowDirection(this.direction);
		this.qteGraphics.SetPrecisionScaleAmount(1f);
		this.qteGraphics.SetSwipeNormalizedTime(1f);
		this.qteGraphics.OnQTEEnable();
		
		gameObject.SetActive(true);
		this.enabled = true;
		collider.enabled = false;
		this.internalState = PrecisionSwipeState.PRECISION;
	}
	
	/// <summary>
	/// Disables the player from being able to input commands.
	/// </summary>
	public void Disable()
	{
		this.enabled = false;
		this.qteGraphics.OnQTEDisable();
	}

	/// <summary>
	/// Evaluates the player's gesture, and tells us if they successfully made it or not.
	/// </summary>
    private void EvaluateGesture(bool dragEnded)
    {
        if (this.enabled)
        {
			float currentPercentage = 0.0f;
			
			if (swipeTimer <= swipePerfectDuration)
			{
				// Fast enough for a perfect result.
				currentPercentage = 1.0f;
			}
			else
			{
				// Took too long, so set the percentage to 60%.
				currentPercentage = 0.6f;
			}	

            KeyBindingManager keyBindings = KeyBindingManager.Instance;
			if (keyBindings.GetVirtualKeyDown("QTE", virtualKeyName))
			{
                this.qteGraphics.PlaySuccessAnimation();
                SendResult(currentPercentage);
                internalState = PrecisionSwipeState.RESULT;
                Disable();
				return;
			}
			else if (keyBindings.GetVirtualKeyDown("QTE", "Right") ||
					 keyBindings.GetVirtualKeyDown("QTE", "Left") ||
					 keyBindings.GetVirtualKeyDown("QTE", "Up") ||
					 keyBindings.GetVirtualKeyDown("QTE", "Down") ||
					 keyBindings.GetVirtualKeyDown("QTE", "Action"))
			{
                this.qteGraphics.PlayFailAnimation();
                SendResult(0.0f);
                internalState = PrecisionSwipeState.RESULT;
                Disable();
				return;
			}
			
			if (swipeTimer >= swipeDuration)
			{
				this.qteGraphics.PlayFailAnimation();
                SendResult(0.0f);
                internalState = PrecisionSwipeState.RESULT;
                Disable();
				return;
			}
        }
    }
	
	/// <summary>
	/// Gets the current swipe offset from the start position.
	/// </summary>
	public Vector3 GetCurrentSwipe()
	{
		return this.dragTarget.localPosition - this.startPosition;
	}

	/// <summary>
	/// Gets the error of the current swipe.
	/// </summary>
	public float GetCurrentSwipeError()
	{
		return (0.0f);
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// LWQTE overrides
	////////////////////////////////////////////////////////////////////////////////
	protected override void LogFlurryEvent(string success)
	{
		Flurry.LogEvent (combat ? "QTE_COMBAT_PRECISION_SWIPE" : "QTE_BOOK_PRECISION_SWIPE", 
				 new string[] { "@success", success,
		                        "precisionDuration", precisionDuration.ToString(),
		                        "swipeDuration", swipeDuration.ToString(),
								"direction", direction.ToString() });
	}
}
