using UnityEngine;

public class Scene3DInputManager : MonoBehaviour {

	#region Constants	
	
	/// <summary>
	/// How many units the touch has to be dragged until the cube gets rotated. 
	/// </summary>
	private const float ROTATE_TOUCH_DRAG_THRESHOLD = 1.0f;

	/// <summary>
	/// How much the scroll wheel has to roll to twist the cube n degrees.
	/// </summary>
	private const float SCROLL_TWIST_FACTOR = 24.0f;

	/// <summary>
	/// How much the drag with two fingers has to roll to twist the cube n degrees.
	/// </summary>
	private const float DRAG_TWIST_FACTOR = -180.0f;
	
	#endregion
	
	/// <summary>
	/// This is what the user can be doing at any given moment:
	/// Idle: Not interacting with the cube.
	/// BlockButton: Event targeted a button on the cube.
	/// RotateCube: Rotating the cube.
	/// TwistCube: Twisting the cube.
	/// </summary>
	private enum UserInteraction
	{
		Idle = 0,
		BlockButton = 1,
		RotateCube = 2,
		TwistCube = 3
	}
	
	/// <summary>
	/// What the user is doing at the moment.
	/// </summary>	
	private UserInteraction userInteraction;	
	
	/// <summary>
	/// It can be the cube, the current button or legal input in general.
	/// </summary>
	private GameObject inputOwner; 
	
	/// <summary>
	/// Whether to receive input from the user or not.
	/// </summary>
	private bool isEnabled;
	
	/// <summary>
	/// The 2D interface camera.
	/// </summary>
	UICamera camera2D;
	
	/// <summary>
	/// To know what drag distance to get back to later.
	/// </summary>
	private float savedTouchDragThreshold;
	
	/// <summary>
	/// To know what drag distance to get back to later.
	/// </summary>
	private float savedMouseDragThreshold;
	
    public void SetEnabled(bool enabled)
	{
		// Only an actual change of the flag resets the interaction; enabling or disabling twice in
		// a row leaves the current state and owner alone.
		if(isEnabled ^ enabled)
		{
			isEnabled = enabled;
			userInteraction = UserInteraction.Idle;
		}
	}
	
	/// <summary>
	/// Cancels any user input.
	/// Triggered by WorldScene.
	/// </summary>
	public void ClearInput()
    {
		// Back to old drag distances.
      	camera2D.touchDragThreshold = savedTouchDragThreshold;
		camera2D.mouseDragThreshold = savedMouseDragThreshold;
		
        userInteraction = UserInteraction.Idle;
    }

	private void Awake()
	{
		isEnabled = true;	
		RotationGestureRecognizer r = GetComponent<RotationGestureRecognizer>();		
		r.OnRotationBegin += OnTwistBegin;
    	r.OnRotationMove += OnTwistMove;
    	r.OnRotationEnd += OnTwistEnd;
		// The recognizer may always begin; whether a twist is accepted is decided in OnTwistBegin
		// from the current state.
		r.SetCanBeginDelegate((rg, touches) => { return true; });
	}

	void Start () 
	{
		// Get default values (from the editor) of mouse/touch drag thresholds for the Camera2D.
		camera2D = ShantiCubeGUI.Instance.camera2D.GetComponent<UICamera>();		
		// Start runs after the editor values are set and before any press lowers them, so these
		// are the values every return to Idle restores.
		savedTouchDragThreshold = camera2D.touchDragThreshold;
		savedMouseDragThreshold = camera2D.mouseDragThreshold;
	}	

	void Update () 
	{
	}

	/// <summary>
	/// Receives presses (touch begin/end events).
	/// </summary>
	/// <param name="pressed">
	/// A <see cref="System.Boolean"/>: <c>true</c> = touch begin, <c>false</c> = touch end.
	/// </param>
	private void OnPress(bool pressed)
	{	
		if(!isEnabled)
			return;
		
		// Not interested if more than one finger (may be a rotation gesture).
		// If the user releases, interaction ends nevertheless.
		if (UICamera.touchCount > 1)
			return;
        
        if (pressed)
        {
			// Receiving presses out of a non idle state should normally never happen.
            switch(userInteraction)
            {
            case UserInteraction.Idle:
								inputOwner = null;
								// Any press that does not hit a BlockButton starts a cube
								// rotation, including a press that hits nothing.
								bool checkCube = true;
								
                GameObject objectTouched = GetObjectTouched();
                if (objectTouched != null && objectTouched.GetComponent<BlockButton>() != null)
                {
                    // Touched a lock button.
                    userInteraction = UserInteraction.BlockButton;                    
                    inputOwner = objectTouched;
                    inputOwner.SendMessage("OnPress", true);
                    
                    checkCube = false;
                }                
                
                if(checkCube)               
                {					
					// Touched cube.
					inputOwner = ShantiCube.Instance.gameObject;
					inputOwner.SendMessage("OnPress", true);
					userInteraction = UserInteraction.RotateCube;

					// Stop UI input (buttons) to avoid interference.
					camera2D.touchDragThreshold = ROTATE_TOUCH_DRAG_THRESHOLD;
                }
                
                break;
            default:
                Log.LogWarning("Discarding event: OnPress(true) while in state {0}", userInteraction.ToString());
                break;
            }
        }
        else
        {
          	switch(userInteraction)
            {
            // The button gets its release before the click, in that order.
            case UserInteraction.BlockButton:
                // Treat as a click (button has not been dragged).
                inputOwner.SendMessage("OnPress", false);
                inputOwner.SendMessage("OnClick");
                inputOwner = null;
                userInteraction = UserInteraction.Idle;
                break;
            case UserInteraction.RotateCube:
                inputOwner.SendMessage("OnPress", false);
                inputOwner = null;
                userInteraction = UserInteraction.Idle;
				// Back to old drag distances.
      			camera2D.touchDragThreshold = savedTouchDragThreshold;
				camera2D.mouseDragThreshold = savedMouseDragThreshold;
				           
                break;
            // A release while twisting is ignored here; OnTwistEnd releases the cube and restores
            // the drag thresholds for that path.
            default:
                Log.LogWarning("Discarding event: OnPress(false) while in state {0}", userInteraction.ToString());             
                break;
            }
        }            
	}	
	
	/// <summary>
	/// Receives drags (finger moving without finger having been lifted).
	/// </summary>
	/// <param name="delta">
	/// A <see cref="Vector2"/>: delta of the drag.
	/// </param>
	private void OnDrag(Vector2 delta)
	{
		if(!isEnabled)
			return;
		
		// Not interested if more than one finger (may be a rotation gesture).
		// If the user releases, interaction ends nevertheless.
		if (UICamera.touchCount > 1)
			return;
		
        switch(userInteraction)
        {
		    // The button is released first so it never stays pressed, then the cube is pressed and
		    // given this same delta so the first movement is not lost.
		    case UserInteraction.BlockButton:
				// Dragging on a lock changes to rotation.
				inputOwner.SendMessage("OnPress", false);
				userInteraction = UserInteraction.RotateCube;
                
                inputOwner = ShantiCube.Instance.gameObject;
                inputOwner.SendMessage("OnPress", true);
                inputOwner.SendMessage("OnDrag", delta);
						
				break;				
			case UserInteraction.RotateCube:
				inputOwner.SendMessage("OnDrag", delta);				
            	break;
        }
	}
	
	/// <summary>
	/// Invoked by the rotation gesture recognizer with 2 fingers.
	/// </summary>
	/// <param name="r">
	/// A <see cref="RotationGestureRecognizer"/>
	/// </param>
	private void OnTwistBegin(RotationGestureRecognizer r)
	{		
		if(!isEnabled)
			return;
		
		switch(userInteraction)
        {
		    // The button is released and ownership moves to the cube, which then receives the
		    // twist.
		    case UserInteraction.BlockButton:					
				inputOwner.SendMessage("OnPress", false);
				userInteraction = UserInteraction.TwistCube;
                
                inputOwner = ShantiCube.Instance.gameObject;

                inputOwner.SendMessage("OnTwist", r.RotationDelta);						
				break;			
			// The cube keeps ownership and its press; only the kind of input sent to it changes.
			case UserInteraction.RotateCube:
				userInteraction = UserInteraction.TwistCube;
				inputOwner.SendMessage("OnTwist", r.RotationDelta);						
				break;
			// A twist is only taken over from a press that was accepted first, so a twist out of
			// Idle is dropped.
			default:
                Log.LogWarning("Discarding event: OnTwistBegin() while in state {0}", userInteraction.ToString());
				break;
		}
	}
	
	/// <summary>
	/// Invoked by the rotation gesture recognizer with 2 fingers.
	/// </summary>
	/// <param name="r">
	/// A <see cref="RotationGestureRecognizer"/>
	/// </param>
	private void OnTwistMove(RotationGestureRecognizer r)
	{
		if(!isEnabled)
			return;
		
		if(userInteraction == UserInteraction.TwistCube)		
			inputOwner.SendMessage("OnTwist", r.RotationDelta);
		else
			Log.LogWarning("Discarding event: OnTwistBegin() while in state {0}", userInteraction.ToString());
	}
	
	/// <summary>
	/// Invoked by the rotation gesture recognizer with 2 fingers.
	/// </summary>
	/// <param name="r">
	/// A <see cref="RotationGestureRecognizer"/>
	/// </param>
	private void OnTwistEnd(RotationGestureRecognizer r)
	{
		if(!isEnabled)
			return;
		
		if(userInteraction == UserInteraction.TwistCube)
		{
			// The last rotation delta is forwarded before the release so the final movement is not
			// lost.
			inputOwner.SendMessage("OnTwist", r.RotationDelta);
			inputOwner.SendMessage("OnPress", false);
			inputOwner = null;
			userInteraction = UserInteraction.Idle;
			// Back to old drag distances.
			camera2D.touchDragThreshold = savedTouchDragThreshold;
			camera2D.mouseDragThreshold = savedMouseDragThreshold;
		}
		else
			Log.LogWarning("Discarding event: OnTwistBegin() while in state {0}", userInteraction.ToString());
	}

	/// <summary>
	/// Simulate a twist event.
	/// </summary>
	/// <param name="amount">Amount of degrees to rotate.</param>
	private void EmulateTwist(float amount)
	{
		// Emulation should only work if no input is directed to the books (people may test it when reading).
		if(amount != 0 && isEnabled && !PageInputBypass.Instance.IsEnabled())
		{
			// One active popup is enough to block the emulated twist; with no popups at all the
			// twist goes through.
			bool activePopup = false;
			foreach(Transform popup in ShantiCubeGUI.Instance.popupRoot)
			{
				// Only each popup's own active flag is checked, not whether its parents are
				// active.
				activePopup |= popup.gameObject.activeSelf;
			}
			if(!activePopup)
				ShantiCube.Instance.SendMessage("OnTwist", amount);
		}
	}
	
	/// <summary>
	/// Gets the object touched
	/// </summary>
	/// <returns>
	/// A <see cref="GameObject"/>: the game object touched (null if no object was touched).
	/// </returns>
	private GameObject GetObjectTouched()
    {
        // The screen position of the touch being handled right now, so this is only meaningful
        // while a touch event is being processed.
        Ray ray = Camera.main.ScreenPointToRay(UICamera.currentTouch.pos);
        RaycastHit rayHit;
        GameObject objectTouched = null;
        
        // Only hits on these two layers count; colliders on any other layer are passed through.
        // Default is layer 0, so its bit is 1.
        int layerMask = (1 << LayerMask.NameToLayer("Default")) 
            | (1 << LayerMask.NameToLayer("CharacterLayer"));                
        
        // Physics.Raycast reports the nearest hit along the ray.
        if (Physics.Raycast(ray, out rayHit, Mathf.Infinity, layerMask))
        {
            objectTouched = rayHit.collider.gameObject;
        }        
        return objectTouched;
    }
}
