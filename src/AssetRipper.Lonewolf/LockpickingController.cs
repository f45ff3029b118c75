/*
 * Runs a touch-driven lockpicking minigame: the player turns a lockpick to find a hidden green
 * zone, then turns a knife to rotate the keyhole, and a full 90 degrees of keyhole rotation opens
 * the lock. How close the lockpick ratio is to the randomly generated solution caps how far the
 * keyhole can turn; forcing past that cap drains the lockpick's durability until it breaks and a
 * spare is consumed. Update drives a small state machine, while iTween completion callbacks named
 * by string, fade coroutines and popup delegates move it between phases: intro fade, enter
 * animations, play, break, win or give-up, and the return to the book scene. Drag input arrives
 * through the LockpickingInputInterface methods and only acts in RUNNING. Time.timeScale is shared
 * with the pause, focus and fade logic.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LockpickingController : MonoBehaviour, LockpickingInputInterface {
    /// <summary>
    /// OPENING and START are handled once by Update and then replaced by WAIT. WAIT, UNLOCK, END
    /// and PAUSE do nothing per frame and are left only through animation, fade or popup callbacks.
    /// </summary>
    private enum LockpickingState {
        OPENING,
        START,
        RUNNING,
        UNLOCK,
        BREAK,
        END,
        WAIT,
        PAUSE
    }

    /// <summary>
    /// Held in knifeTouchId and lockpickTouchId when no finger is holding that item; the drag
    /// handlers compare incoming ids against these fields.
    /// </summary>
    private const int INVALID_TOUCH_ID = -1;
    public enum ScenarioType {
        INTERIOR, EXTERIOR 
    }

#region Public Properties
    //
    // NOTE: All value are in DEGREE
    //       Additional fields please add at bottom of the class
    //
    public int startingLockpickNumber = 5; // defaut value in testing case when this is launched as a stand alone minigame per debug, ie not via gameplay flow (e.g. exits or fights)
	/// <summary>
	/// Lower clamp of the lockpick's rotation in RotateLockpickAt, and subtracted in
	/// getLockpickRatio so that the ratio is 0 at this angle.
	/// </summary>
	public float lockpickZoneStartingOffset = 90f;      // used to set the starting point for lockpick zone
	/// <summary>
	/// The ratio reaches 1 at offset plus range. With the defaults 90 and 225, a relative lockpick
	/// angle of 202.5 gives (202.5 - 90) / 225 = 0.5.
	/// </summary>
	public float lockpickZoneRotationRange  = 225f;      // determine the amount of degree in which the lockpick zone is active
	/// <summary>
	/// Applied once per frame while the knife is released, so the return is frame based: 40 becomes
	/// 38, then 36.1, and so on until the angle is at most 0.1, when it snaps to 0.
	/// </summary>
	public float keyholeResetSpeedFactor = 0.95f;		// factor used to determine the speed at which the keyhole return to startin position
    
	public ScenarioType scenarioType = ScenarioType.INTERIOR;
	public LockpickingTrialDescriptor.DifficultySetting testingDifficutlyRate = LockpickingTrialDescriptor.DifficultySetting.MEDIUM;
	public List<LockpickingDifficultyDescriptor> difficultyLevelsDescription;

	/// <summary>
	/// Returned by getMaximumKnifeAngle outside both yellow zones. CheckForSolutionOrDamage also
	/// compares against this exact value to choose the red damage rate over the yellow one.
	/// </summary>
	public float redZoneMaximumRotation = 30f;   // determine the amount of degree from 90 in which you are able to rotate the keyhole on the red zone
	/// <summary>
	/// Copied into lockpickCurrentDurability at Start and whenever a broken lockpick is restored.
	/// The lockpick breaks once the current value drops below 0.
	/// </summary>
	public float lockpickDurability = 100f;		// bar used to determine how much the lockpick can endure (stress) before to break
	public float lockpickShakingTime = 0.5f;	// reference time for the shaking animation
	public float lockpickShakingStrenght = 5f;
	public float brokenLockpickHeadRotation = 22.5f;

	/// <summary>
	/// Compared against the lockpick's angular speed in degrees per second; slower movement can
	/// trigger the scratch sound.
	/// </summary>
	public float angularVelocitySoundThreshold = 10f;
	/// <summary>
	/// Minimum gap between move and scratch sounds while the lockpick keeps turning in the same
	/// direction.
	/// </summary>
	public float angularVelocitySoundDuration = 0.25f;

	public float enterObjectsTransitionTime = 1.0f;
	public float enterObjectsSoundDelay = 0.9f;
	public float exitObjectsTransitionTime= 1.0f;
	public float enterGuiTransitionTime = 1.0f;
	public float exitGuiTransitionTime = 1.0f;

	public float breakLockpickTransitionTime = 2.0f;
	public float loseLockpickTransitionTime = 1.0f;
	public float endGameCameraTransitionTime = 1.0f;
	public float highlihtsItemTransitionTime = 0.05f;

	public float highlightStrenghtKnife = 0.1f;
	public float highlightStrengthLockpick = 0.2f;
	/// <summary>
	/// Scale passed to iTween.PunchScale on the lockpick counter each time a lockpick is lost.
	/// </summary>
	public float loseLockpickScaleMultiplier = 1.33f;
	
	/// <summary>
	/// Played both when the lock opens and again when the win sequence starts after the camera
	/// reset.
	/// </summary>
	public string successSoundCueName = "lockpick_success_chest";

#endregion

#region Private Properties
    //
    // NOTE: All value are in DEGREE
    //       Additional fields please add at bottom of the class
    //

	private LockpickingTrialDescriptor.DifficultySetting solutionDifficutlyRate;
	/// <summary>
	/// Centre of the green zone, expressed in the same 0..1 space as getLockpickRatio.
	/// </summary>
	private float solutionValue = 0f;
	/// <summary>
	/// Half the green zone's width, so the zone spans solutionValue plus or minus this value.
	/// </summary>
	private float halfGreenZoneRange = 0f;
	/// <summary>
	/// In getMaximumKnifeAngle, yellowZoneRangeLeft applies to ratios above solutionValue and
	/// yellowZoneRangeRight to ratios below it.
	/// </summary>
	private float yellowZoneRangeLeft = 0f;
	private float yellowZoneRangeRight = 0f;
	/// <summary>
	/// Chance, from 0 to 1, that entering the green zone plays the hint sound.
	/// </summary>
	private float greenZoneSoundHintProb = 0f;
	/// <summary>
	/// Durability lost per second while forcing the knife; the yellow rate applies when the cap is
	/// above redZoneMaximumRotation.
	/// </summary>
	private float damagePerSecondYellow = 0f;
	private float damagePerSecondRed = 0f;

	// gameobjects
	private GameObject keyhole;
	private GameObject keyholePivot;
	private GameObject lockpick;
	private GameObject lockpickIntact;
	private GameObject lockpickBroken;
	private GameObject lockpickBrokenHead;
	private GameObject lockpickBrokenTail;
	private GameObject lockpickShakePivot;
	private GameObject lockPickInsertPoint;
	private GameObject knife;

	// transform
	private Transform startKnifePosition;
	private Transform resetKnifePosition;
	private Transform slideOutKnifePosition;
	private Transform startLockpickPosition;
	private Transform resetLockpickPosition;
	private Transform brokenLockpickFallingPosition;

	// prefabs
	private GameObject popUpPausePrefab = null;
	private GameObject popUpGiveUpPrefab = null;

	private GameObject popUpRoot = null;

	// gui
	private GameObject lockpickNumberLabel;
	private GameObject guiLockpick;
	private GameObject guiPause;
	private GameObject guiExit;

	HatchFilter hatchFilter;

	//popups
	LockpickingGiveupPopup popUpGiveUp;
	PausePopup popUpPause;
	/// <summary>
	/// Creates the pause popup lazily on first access from the prefab loaded in
	/// LoadGameObjectReference, parents it under popUpRoot at local z -1, and reuses that same
	/// instance on every later call.
	/// </summary>
	public  PausePopup PauseMenu {
		get {
			if (popUpPause == null) {
				GameObject popUpInstance = Object.Instantiate (popUpPausePrefab) as GameObject;
				Radical.SetParent (popUpInstance, popUpRoot);
				popUpInstance.transform.localPosition = Vector3.back;
				popUpInstance.transform.localScale = Vector3.one;
				popUpPause = popUpInstance.GetComponent<PausePopup> ();
			}
			return popUpPause;
		}
	}
	
	// knife rotation
	private Vector2 halfScreenPoint;
	private int knifeTouchId;
	/// <summary>
	/// Offset chosen on grab so that the keyhole angle equals the touch angle minus this value,
	/// which keeps the keyhole from jumping when the knife is picked up.
	/// </summary>
	private float knifeZeroAngle;
	private float knifeCurrentAngle;
	private bool knifeInputReleased;   // if true, set knife keyhole to zero
	/// <summary>
	/// False from the moment a lockpick grab slides the knife out until AfterKnifeSlidedIn runs;
	/// knife drags are ignored during that time.
	/// </summary>
	private bool knifeReadyForRotation;
	private float angularVelocitySoundTimer = 0;

	// lockpick rotation
	private int lockpickTouchId;
	private float lockpickZeroAngle;
	private float lockpickCurrentAngle;
	/// <summary>
	/// Holds the sign (-1, 0 or 1) of the last lockpick movement. It is reset to 0 on every grab,
	/// so the first movement always plays the move sound.
	/// </summary>
	private float lockpickLastAngleDiff;
	private float lockpickCurrentDurability;
	/// <summary>
	/// Cleared by ShakeLockpick and set again by ShakeLockpickReset, which blocks new lockpick
	/// grabs while the lockpick shakes.
	/// </summary>
	private bool lockpickInputEnabled;

	// game logic
	private int lockpicksRemaining;
	/// <summary>
	/// The difference between this count and lockpicksRemaining gives the lockpicks used, which
	/// feeds analytics and the achievement granted in OpenLock.
	/// </summary>
	private int lockpicksInitialCount;
	private bool blockSoundIsPlaying;
	/// <summary>
	/// Used to detect the moment of entering the green zone, so the hint sound can roll only once
	/// per entry.
	/// </summary>
	private bool insideGreenZone;
	private LockpickingState state;
    /// <summary>
    /// Pushed in Start and popped in OnDestroy, so the back button opens the pause menu only while
    /// this controller exists.
    /// </summary>
    private AndroidBackManager.Token backHandler;
		
	/// <summary>
	/// True during fades, which blocks user pause. pauseFade is the predicate the fade routines
	/// poll to halt. resetTimeScale is the time scale to restore on regaining focus, where -1 means
	/// there is nothing to restore.
	/// </summary>
	private bool isFading = false;
	private bool pauseFade = false;
	private float resetTimeScale = -1f;
	#endregion

#region Unity methods
	void Awake() {
		PostProcessingManagerCSharp.ApplyPostEffects();
	}

	// Use this for initialization
	void Start () {
		// Time stays frozen until OpeningAnimation animates it through TimeManager once the intro
		// fade is done.
		Time.timeScale = 0f;
		
		// Must run first, because every following step uses the knife, lockpick and GUI references
		// it fills.
		LoadGameObjectReference ();

		LWApplication app = LWApplication.GetInstance();
		// With a running game, the lockpick count comes from inventory and the difficulty from the
		// current descriptor. Without one, the inspector test values are used.
		if (app.CurrentGame != null) {
			lockpicksRemaining = app.CurrentPlayerState.Equipment.GetItemCount(ItemTag.Picklock);
			solutionDifficutlyRate = app.CurrentGame.CurrentLockpickingDescriptor.difficulty;
			
			app.CurrentGame.CurrentMinigameSession.isWon = false;
		} else {
			lockpicksRemaining = startingLockpickNumber;
			solutionDifficutlyRate = testingDifficutlyRate;
			app.CreateNewGame(-1, false); // need an empty game or reward pickup will fall over screens later
		}
		lockpicksInitialCount = lockpicksRemaining;
		// Screen centre used as the pivot for all touch angles.
		halfScreenPoint = new Vector2 (app.ScreenWidth, app.ScreenHeight) / 2.0f;

		// setup knife
		SetPosition (knife, startKnifePosition);
		knifeTouchId = INVALID_TOUCH_ID;
		knifeZeroAngle = 0.0f;
		// Read after the knife is placed at its start marker, so it reflects that marker's
		// rotation.
		knifeCurrentAngle = knife.transform.localRotation.eulerAngles.z; 
		knifeInputReleased = true;
		knifeReadyForRotation = true;

		// setup lockpick
		lockpickCurrentAngle = lockpick.transform.localRotation.eulerAngles.z;
		SetPosition (lockpick, startLockpickPosition);
		lockpickTouchId = INVALID_TOUCH_ID;
		lockpickZeroAngle = 0.0f;
		lockpickLastAngleDiff = 0.0f;
		lockpickCurrentDurability = lockpickDurability;
		lockpickInputEnabled = true;
		blockSoundIsPlaying = false;
		insideGreenZone = getMaximumKnifeAngle () == 90f;
		angularVelocitySoundTimer = angularVelocitySoundDuration;
		
		// setup gui
		lockpickNumberLabel.GetComponent<DigitalCounter>().SetValue(lockpicksRemaining);
		lockpickNumberLabel.GetComponent<DigitalCounter> ().SetColor(Color.white);

		// The three GUI elements start at their off-screen markers; PlayGuiAnimation(true) in the
		// START state slides them on.
		guiLockpick.transform.localPosition = guiLockpick.transform.parent.FindChild ("MarkerOffScreenPosition").transform.localPosition;
		guiPause.transform.localPosition = guiPause.transform.parent.FindChild ("MarkerOffScreenPosition").transform.localPosition;
		guiExit.transform.localPosition = guiExit.transform.parent.FindChild ("MarkerOffScreenPosition").transform.localPosition;
		
		// Relies on lockpickCurrentAngle and lockpickZeroAngle being set above, because it rerolls
		// any solution whose green zone covers the starting lockpick ratio.
		GenerateLockpickTrial ();
		// Stays in WAIT until AfterAnimationGoOpening sets OPENING, either after the loading
		// screen hides or immediately when there is no loading screen.
		state = LockpickingState.WAIT;

		LoadingScreen loadingScreen = LoadingScreen.Instance ();
		if (loadingScreen) {
			isFading = true;
			loadingScreen.HideLoading( AfterAnimationGoOpening );
		} else {
			// will be deprecated
			AfterAnimationGoOpening();
		}

        // The back button is routed to the same pause path as the on-screen pause button.
        backHandler = AndroidBackManager.PushHandler(OnVirtualGUIPausePressed, 0);
	}

    void OnDestroy()
    {
        backHandler.Pop();
    }
	
	/// <summary>
	/// Copies scene references from the LockpickingGameobjectCache component on this object. The
	/// pause popup prefab is the one reference loaded from Resources instead.
	/// </summary>
	void LoadGameObjectReference() {
		LockpickingGameobjectCache lockpickingGameobjectCache = gameObject.GetComponent<LockpickingGameobjectCache>();

		keyhole = lockpickingGameobjectCache.keyhole;
		keyholePivot = lockpickingGameobjectCache.keyholePivot;
		lockpick = lockpickingGameobjectCache.lockpick;
		lockpickIntact = lockpickingGameobjectCache.lockpickIntact;
		lockpickBroken = lockpickingGameobjectCache.lockpickBroken;
		lockpickBrokenHead = lockpickingGameobjectCache.lockpickBrokenHead;
		lockpickBrokenTail = lockpickingGameobjectCache.lockpickBrokenTail;
		lockpickShakePivot = lockpickingGameobjectCache.lockpickShakePivot;
		lockPickInsertPoint = lockpickingGameobjectCache.lockPickInsertPoint;
		knife = lockpickingGameobjectCache.knife;

		startKnifePosition = lockpickingGameobjectCache.startKnifeMarker.transform;
		resetKnifePosition = lockpickingGameobjectCache.resetKnifeMarker.transform;
		slideOutKnifePosition = lockpickingGameobjectCache.slideOutKnifeMarker.transform;
		startLockpickPosition = lockpickingGameobjectCache.startLockpickMarker.transform;
		resetLockpickPosition = lockpickingGameobjectCache.resetLockpickMarker.transform;
		brokenLockpickFallingPosition = lockpickingGameobjectCache.brokenLockpickFallMarker.transform;

		popUpPausePrefab = Resources.Load("Minigame/Prefabs/LockpickingPausePopup") as GameObject;
		popUpGiveUpPrefab = lockpickingGameobjectCache.popUpGiveUpPrefab;
		popUpRoot = lockpickingGameobjectCache.popUpRoot;

		lockpickNumberLabel = lockpickingGameobjectCache.lockpickNumberLabel;		
        guiLockpick = lockpickingGameobjectCache.guiLockpick;        
        guiPause = lockpickingGameobjectCache.guiPause;         
        guiExit = lockpickingGameobjectCache.guiExit;

		// The HatchFilter on the main camera performs the fade to 3D at the start and the fade to
		// paper at the end.
		hatchFilter = Camera.main.GetComponent<HatchFilter>();
	}

	// Update is called once per frame
	void Update () {
		switch ( state ) {
		case LockpickingState.OPENING:
			// The coroutine is started only once, because the state switches to WAIT within the
			// same frame.
			StartCoroutine( OpeningAnimation() );
			state = LockpickingState.WAIT;
			break;
		case LockpickingState.START:
			PlayKnifeEnterAnimation();
			// Only the lockpick's enter move carries a callback, so AfterAnimationGoRunning fires
			// exactly once per entry.
			PlayLockpickEnterAnimation("AfterAnimationGoRunning");
			PlayGuiAnimation(true);
			AudioManager.instance.PlaySound("lockpick_start", enterObjectsSoundDelay);
			state = LockpickingState.WAIT;
			break;
		case LockpickingState.RUNNING:
			// The keyhole eases back first, then the forced angle is checked for a win or for
			// damage.
			UpdateKeyholeRestPoint();
			CheckForSolutionOrDamage();
			break;
		case LockpickingState.UNLOCK:
			// AfterAnimationWinSequence
			break;
		case LockpickingState.BREAK:
			// While a new lockpick enters after a break, the keyhole keeps easing back to rest,
			// but no damage is checked.
			UpdateKeyholeRestPoint();
			// AfterAnimationCheckLockpickRemaining
			break;
		case LockpickingState.PAUSE:
			// AfterPausePopupUp
			// AfterPausePopupDown
			break;
		case LockpickingState.END:
			// AfterAnimationQuit
			break;
		}
	}
#endregion

	/// <summary>
	/// Acts only while the knife is released. eulerAngles.z lies in [0, 360), but RotateKeyholeAt
	/// clamps the keyhole to between 0 and the current cap of at most 90, so the angle stays small.
	/// Because RotateKeyholeAt clamps again, the keyhole also drops to a lower cap right away if
	/// the lockpick has moved away from the solution.
	/// </summary>
	void UpdateKeyholeRestPoint() {
		if ( knifeInputReleased ) {
			float angle = keyhole.transform.localRotation.eulerAngles.z;
			if ( angle > 0.1f ) RotateKeyholeAt( angle * keyholeResetSpeedFactor );
			else if ( angle > 0f ) RotateKeyholeAt( 0f );
		}
	}

	/// <summary>
	/// Compares the raw knife angle with the angle clamped to the current cap. Reaching exactly 90
	/// is only possible inside the green zone and opens the lock. When the raw angle exceeds the
	/// cap, the player is forcing the knife, and durability drains by rate times deltaTime. For
	/// example, with red at 30 and a cap of 60, the shake factor is 30 / 60 = 0.5, which becomes
	/// (0.1 + 0.45) * 5 = 2.75. The shake grows as the cap falls toward red.
	/// </summary>
	void CheckForSolutionOrDamage() {
		if (!knifeInputReleased) {
			float angleDiff = knifeCurrentAngle - knifeZeroAngle;
			float currentRotation = Mathf.Clamp( angleDiff, 0f, getMaximumKnifeAngle() );

			if ( currentRotation == 90f ) {
				OpenLock();
			} else if ( currentRotation < angleDiff ) {
				if ( currentRotation == redZoneMaximumRotation ) {
					lockpickCurrentDurability -= damagePerSecondRed * Time.deltaTime;
					ShakeLockpick( lockpickShakingStrenght );
				} else {
					lockpickCurrentDurability -= damagePerSecondYellow * Time.deltaTime;
					float shakeFactor = (90f - currentRotation) / (90f - redZoneMaximumRotation);
					shakeFactor = (0.1f + shakeFactor * 0.9f) * lockpickShakingStrenght;
					ShakeLockpick( shakeFactor );
				}
				// Strictly below zero, so a durability of exactly 0 survives one more frame.
				if ( lockpickCurrentDurability < 0 )
					BreakLockpick();
			}
		}
	}
	
#region LockpickingInputInterface
	/// <summary>
	/// A raycast identifies the touched object by its name, "Knife" or "Lockpick". The lockpick is
	/// accepted only while it is not shaking. The branches that follow then set up whichever item
	/// this touch id now holds.
	/// </summary>
	public void OnDragStart( int id, Vector2 position ) {
		if (state != LockpickingState.RUNNING) return;

		// check if it's a valid hit
		Ray ray = Camera.main.ScreenPointToRay( new Vector3( position.x, position.y, 0f ) );
		RaycastHit hit;
		if( Physics.Raycast( ray, out hit, Mathf.Infinity ) ) {			
			Debug.DrawLine( ray.origin, hit.point, Color.white, 1.0f );
			GameObject objectHit = hit.collider.gameObject;
			if ( objectHit.name == "Knife" ) {
				knifeTouchId = id;
			} else if ( objectHit.name == "Lockpick" && lockpickInputEnabled ) {
				lockpickTouchId = id;
			}
		}

		if ( id == knifeTouchId ) {
			knifeTouchId = id;
			// The zero angle is derived from the keyhole's current rotation. For example, a touch
			// at 100 degrees with the keyhole at 20 gives a zero of 80, and dragging to 130 then
			// sets the keyhole to 50.
			knifeCurrentAngle = keyhole.transform.localRotation.eulerAngles.z;
			knifeZeroAngle = (getAngleBetweenFromCenter( position, Vector2.up, Vector2.right ) - knifeCurrentAngle);
			knifeInputReleased = false;
			HighlightItem(knife, highlightStrenghtKnife);
			// Only one item can be held at a time: grabbing the knife releases the lockpick, and
			// grabbing the lockpick releases the knife.
			if (lockpickTouchId != INVALID_TOUCH_ID) {
				LockpickFocusLost();
			}
		} else if ( id == lockpickTouchId ) {
			lockpickTouchId = id;
			lockpickLastAngleDiff = 0.0f;
			lockpickCurrentAngle = lockpick.transform.localRotation.eulerAngles.z;
			// The lockpick angle uses screen-down as 0, unlike the knife, which uses screen-up.
			lockpickZeroAngle = (getAngleBetweenFromCenter( position, -Vector2.up, Vector2.right ) - lockpickCurrentAngle);
			HighlightItem(lockpick, highlightStrengthLockpick);
			if (knifeTouchId != INVALID_TOUCH_ID ) {
				KnifeFocusLost();
			}
			// Holding the lockpick slides the knife out and blocks knife rotation until
			// LockpickFocusLost slides it back in.
			PlayKnifeSlidingOutAnimation();
		}
	}
		
	public void OnDragContinue( int id, Vector2 position ) {
		if (state != LockpickingState.RUNNING) return;

		if ( id == knifeTouchId && knifeReadyForRotation ) {
			float currentAngle = getAngleBetweenFromCenter( position, Vector2.up, Vector2.right );
			// A jump of more than 180 degrees in one step is treated as crossing the 0/360 seam,
			// for example 350 to 5, and releases the item instead of spinning it.
			if (Mathf.Abs(knifeCurrentAngle - currentAngle) > 180f) {
				KnifeFocusLost();
				return;
			}
			knifeCurrentAngle = currentAngle;
			RotateKeyholeAt( knifeCurrentAngle - knifeZeroAngle );
		} else if ( id == lockpickTouchId ) {
			float currentAngle = getAngleBetweenFromCenter( position, -Vector2.up, Vector2.right );
			if (Mathf.Abs(lockpickCurrentAngle - currentAngle) > 180f) {
				LockpickFocusLost();
				return;
			}
			float angleDiff = currentAngle - lockpickCurrentAngle;
			if (Mathf.Abs(angleDiff) > 0f) {
				// A change of direction, or the first movement after a grab, plays the move sound
				// and restarts the timer.
				if (lockpickLastAngleDiff != Mathf.Sign(angleDiff))
				{
					AudioManager.instance.PlaySound( "lockpick_move" );
					angularVelocitySoundTimer = angularVelocitySoundDuration;
				}
				else
				{
					angularVelocitySoundTimer -= Time.deltaTime;
					// deltaTime is floored at 0.01 so that a frozen time scale cannot cause a
					// division by zero. The speed is in degrees per second.
					float angularSpeed = angleDiff / Mathf.Max(0.01f, Time.deltaTime);
					if (Mathf.Abs(angularSpeed) < angularVelocitySoundThreshold && angularVelocitySoundTimer < 0.0f)
					{
						AudioManager.instance.PlaySound( "lockpick_scratch" );
						angularVelocitySoundTimer = angularVelocitySoundDuration;
					}
				}
				lockpickLastAngleDiff = Mathf.Sign(angleDiff);
			}
			lockpickCurrentAngle = currentAngle;
			// Applied relative to the zero angle taken on grab, the same way as the knife.
			RotateLockpickAt( lockpickCurrentAngle - lockpickZeroAngle );
		}
	}
	
	/// <summary>
	/// No state check, so lifting a finger always releases the item, even outside RUNNING.
	/// </summary>
	public void OnDragEnd( int id, Vector2 position ) {
		if ( id == knifeTouchId ) {
			KnifeFocusLost();
		} else if ( id == lockpickTouchId ) {
			LockpickFocusLost();
		}
	}
#endregion

	// NOTE: all values used for angle in degrees
	// does not take into account halfScreenPoint diffused offset so next change will be easier
	float getAngleBetweenFromCenter( Vector2 pos, Vector2 up, Vector2 right ) {
		Vector2 v = pos - halfScreenPoint;
		v.Normalize();
		float angle = Mathf.Acos(Vector2.Dot( up, v )) * Mathf.Rad2Deg;
		float sign = Vector2.Dot( right, v );
		if ( sign < 0 ) angle = 360 - angle;
		return angle;
	}

	/// <summary>
	/// Maps the lockpick's relative angle onto 0..1 across the active zone, clamped at both ends.
	/// </summary>
	float getLockpickRatio() {
		return Mathf.Clamp01( (lockpickCurrentAngle - lockpickZeroAngle - lockpickZoneStartingOffset) / lockpickZoneRotationRange );
	}

	/// <summary>
	/// Piecewise cap for the keyhole: 90 inside the green zone, falling linearly to
	/// redZoneMaximumRotation across each yellow zone, then flat red. For example, with solution
	/// 0.5, half green 0.05, yellow 0.1 and red 30: a ratio of 0.52 gives 90, a ratio of 0.6 gives
	/// 90 - (0.6 - 0.55) / 0.1 * 60 = 60, and a ratio of 0.7 gives 30.
	/// </summary>
	float getMaximumKnifeAngle() {
		float diff = getLockpickRatio ();
		// return 90 if inside green zone
		if (Mathf.Abs( diff - solutionValue ) < halfGreenZoneRange) {
			return 90f;
		} else if ( diff > solutionValue && diff - solutionValue < yellowZoneRangeLeft + halfGreenZoneRange ) {
			return 90f - (diff - (solutionValue + halfGreenZoneRange)) / yellowZoneRangeLeft * (90f - redZoneMaximumRotation);
		} else if ( diff < solutionValue && solutionValue - diff < yellowZoneRangeRight + halfGreenZoneRange ) {
			return 90f - (solutionValue - halfGreenZoneRange - diff) / (yellowZoneRangeRight) * (90f - redZoneMaximumRotation);
		} else {
			return redZoneMaximumRotation;
		}
	}
	
#region Animations
	/// <summary>
	/// Copies the marker's local position and rotation onto obj.
	/// </summary>
	void SetPosition(GameObject obj, Transform marker) {
		obj.transform.localPosition = marker.localPosition;
		obj.transform.localRotation = marker.localRotation;

	}
	
	/// <summary>
	/// Each GUI element moves to a marker child of its own parent, named for on-screen or
	/// off-screen.
	/// </summary>
	void PlayGuiAnimation(bool isEntering) {
		string position = isEntering ? "MarkerOnScreenPosition" : "MarkerOffScreenPosition";
		float transitionTime = isEntering ? enterGuiTransitionTime : exitGuiTransitionTime;

		iTween.MoveTo( guiLockpick, 
		              iTween.Hash("position", guiLockpick.transform.parent.FindChild(position), "time", transitionTime, "easetype", iTween.EaseType.easeInOutCubic ) );
		iTween.MoveTo( guiPause, 
		              iTween.Hash("position", guiPause.transform.parent.FindChild(position), "time", transitionTime, "easetype", iTween.EaseType.easeInOutCubic ) );
		iTween.MoveTo( guiExit, 
		              iTween.Hash("position", guiExit.transform.parent.FindChild(position), "time", transitionTime, "easetype", iTween.EaseType.easeInOutCubic ) );
	}
	
	/// <summary>
	/// An empty callback means no completion message. Otherwise iTween calls the named method on
	/// this object when the move ends. The rotation never carries a callback.
	/// </summary>
	void PlayKnifeEnterAnimation(string callback = "") {
		iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
		if (callback.Length > 0)
		{
			iTween.MoveTo(knife, iTween.Hash("position", resetKnifePosition, "time", enterObjectsTransitionTime, "easetype", easeType, "oncomplete", callback,
			                                 "oncompletetarget", gameObject));
		}
		else
		{
			iTween.MoveTo(knife, iTween.Hash("position", resetKnifePosition, "time", enterObjectsTransitionTime, "easetype", easeType));
		}
		iTween.RotateTo(knife, iTween.Hash("rotation", resetKnifePosition, "time", enterObjectsTransitionTime, "easetype", easeType));
	}
	
	void PlayLockpickEnterAnimation(string callback = "") {
		iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
		if (callback.Length > 0)
		{
			iTween.MoveTo(lockpick, iTween.Hash("position", resetLockpickPosition, "time", enterObjectsTransitionTime, "easetype", easeType, "oncomplete", callback,
			                                    "oncompletetarget", gameObject));
		}
		else
		{
			iTween.MoveTo(lockpick, iTween.Hash("position", resetLockpickPosition, "time", enterObjectsTransitionTime, "easetype", easeType));
		}
		// The rotation starts 0.1 seconds after the move and uses a quad ease, unlike the knife.
		iTween.RotateTo(lockpick, iTween.Hash("rotation", resetLockpickPosition, "time", enterObjectsTransitionTime, "delay", 0.1f, "easetype", iTween.EaseType.easeInOutQuad));
	}
	
	void PlayKnifeExitAnimation(string callback = "") {
		iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
		if (callback.Length > 0)
		{
			iTween.MoveTo(knife, iTween.Hash("position", startKnifePosition, "time", exitObjectsTransitionTime, "easetype", easeType, "oncomplete", callback,
			                                 "oncompletetarget", gameObject));
		} else {
			iTween.MoveTo(knife, iTween.Hash("position", startKnifePosition, "time", exitObjectsTransitionTime, "easetype", easeType));
		}
		iTween.RotateTo(knife, iTween.Hash("rotation", startKnifePosition, "time", exitObjectsTransitionTime, "easetype", easeType));
	}
	
	void PlayLockpickExitAnimation(string callback = "") {
		iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
		if (callback.Length > 0)
		{
			iTween.MoveTo(lockpick, iTween.Hash("position", startLockpickPosition, "time", exitObjectsTransitionTime, "easetype", easeType, "oncomplete", callback, 
			                                    "oncompletetarget", gameObject));
		} else {
			iTween.MoveTo(lockpick, iTween.Hash("position", startLockpickPosition, "time", exitObjectsTransitionTime, "easetype", easeType));
		}
		iTween.RotateTo(lockpick, iTween.Hash("rotation", startLockpickPosition, "time", exitObjectsTransitionTime, "easetype", easeType));
	}
	
	/// <summary>
	/// Disables knife rotation first, then moves the knife to the slide-out marker over 0.15
	/// seconds.
	/// </summary>
	void PlayKnifeSlidingOutAnimation() {
		knifeReadyForRotation = false;
		iTween.MoveTo(knife, iTween.Hash("position", slideOutKnifePosition, "time", 0.15f, "easetype", iTween.EaseType.easeOutCubic));
		iTween.RotateTo(knife, iTween.Hash("rotation", slideOutKnifePosition, "time", 0.15f, "easetype", iTween.EaseType.easeOutCubic));
	}
	
	/// <summary>
	/// AfterKnifeSlidedIn, invoked when the move completes, re-enables knife rotation.
	/// </summary>
	void PlayKnifeSlidingInAnimation() {
		iTween.MoveTo(knife, iTween.Hash("position", resetKnifePosition, "time", 0.15f, "easetype", iTween.EaseType.easeOutCubic, 
		                                 "oncompletetarget", gameObject, "oncomplete", "AfterKnifeSlidedIn"));
		iTween.RotateTo(knife, iTween.Hash("rotation", resetKnifePosition, "time", 0.15f, "easetype", iTween.EaseType.easeOutCubic));
	}
	
	/// <summary>
	/// Swaps the intact model for the broken one. The tail falls to the marker in world space, and
	/// the head tilts by -brokenLockpickHeadRotation over half the break time. The callback is
	/// attached to the tail's move.
	/// </summary>
	void PlayLockpickBreakAnimation(string callback = "") {
		lockpickIntact.SetActive(false);
		lockpickBroken.SetActive(true);
		if (callback.Length > 0)
		{
			iTween.MoveTo(lockpickBrokenTail, iTween.Hash("position", brokenLockpickFallingPosition, "time", breakLockpickTransitionTime, "space", Space.World, "easetype", iTween.EaseType.easeOutCubic,
			                                              "oncompletetarget", gameObject, "oncomplete", callback));
		}
		else
		{
			iTween.MoveTo(lockpickBrokenTail, iTween.Hash("position", brokenLockpickFallingPosition, "time", breakLockpickTransitionTime, "space", Space.World, "easetype", iTween.EaseType.easeOutCubic));
		}
		iTween.RotateTo(lockpickBrokenTail, iTween.Hash("rotation", brokenLockpickFallingPosition, "time", breakLockpickTransitionTime, "space", Space.World, "easetype", iTween.EaseType.easeOutCubic));		
		iTween.RotateAdd(lockpickBrokenHead, iTween.Hash("z", -brokenLockpickHeadRotation, "time", breakLockpickTransitionTime * 0.5f, "easetype", iTween.EaseType.easeOutExpo));
	}
	
	void PlayKeyholeResetAnimation() {
		// Returns the keyhole to 0 linearly over the camera controller's end-level reset time.
		iTween.RotateTo(keyhole, iTween.Hash("z", 0, "time", Camera.main.GetComponent<MinigameCameraController>().endLevelResetTime, "easetype", iTween.EaseType.linear));
	}
	
	/// <summary>
	/// Undoes the break animation's transforms, shows the intact model again, and refills
	/// durability so the next lockpick starts fresh.
	/// </summary>
	void RestoreIntactLockpick() {
		lockpickBrokenTail.transform.localPosition = Vector3.zero;
		lockpickBrokenTail.transform.localRotation = Quaternion.identity;
		lockpickBrokenHead.transform.localRotation = Quaternion.identity;
		lockpickBroken.SetActive(false);
		lockpickIntact.SetActive(true);
		lockpickCurrentDurability = lockpickDurability;
	}

	// Flurry logging
	void LogEndFlurryEvent( string reason ) {
		int lockpicksUsed = lockpicksInitialCount - lockpicksRemaining;
		Flurry.EndTimedEvent( "MINIGAME_LOCKPICKING", "@result", reason, "lockpicksUsed", lockpicksUsed.ToString(), "lockpicksRemaining", lockpicksRemaining.ToString() );
	}

	/// <summary>
	/// Tints the counter from white to red over half of loseLockpickTransitionTime, then continues
	/// in RunOutOfLockpickCompleted.
	/// </summary>
	void PlayRunOutOfLockpickAnimation() {
		LogEndFlurryEvent( "failure" );

		iTween.ValueTo( gameObject, iTween.Hash( "from", 0.0f, "to", 1.0f, "time", loseLockpickTransitionTime / 2.0f, "easetype", iTween.EaseType.linear, 
		                                           "onupdatetarget", gameObject, "onupdate", "RunOutOfLockpickUpdate",
		                                           "oncompletetarget", gameObject, "oncomplete", "RunOutOfLockpickCompleted") );
	}

	void RunOutOfLockpickUpdate( float ratio ) {
		lockpickNumberLabel.GetComponent<DigitalCounter>().SetColor( Color.Lerp( Color.white, Color.red, ratio ) );
	}

	/// <summary>
	/// The exit runs like a give-up, except that the lockpick does not animate, since it was
	/// already put back at its start marker.
	/// </summary>
	void RunOutOfLockpickCompleted() {
		Camera.main.GetComponent<MinigameCameraController>().PlayCameraResetAnimation(gameObject, "AfterAnimationExitSequence");
		PlayKnifeExitAnimation();
		PlayKeyholeResetAnimation();
		PlayGuiAnimation(false);
	}
#endregion

#region Callbacks
	/// <summary>
	/// In exterior scenarios music starts here. OpeningAnimation calls PlayMusic again, in every
	/// scenario, one second later.
	/// </summary>
	void AfterAnimationGoOpening () {
		if (scenarioType == ScenarioType.EXTERIOR) {
			AudioManager.instance.PlayMusic();
		}
		state = LockpickingState.OPENING;
	}
	/// <summary>
	/// The waits use real time because timeScale is still 0. The fade to 3D runs for 3 seconds,
	/// receives AfterAnimationGoStart, and halts while pauseFade is true. After that, timeScale is
	/// animated over one real second and isFading is cleared at the end.
	/// </summary>
	IEnumerator OpeningAnimation () {
		yield return TimeManager.Instance.WaitForRealTimeSeconds( 1.0f );
		AudioManager.instance.PlayMusic();
		isFading = true;
		yield return StartCoroutine( hatchFilter.FadeTo3D( 3.0f, AfterAnimationGoStart, (() => { return pauseFade; }) ) );
		TimeManager.AnimateValueRealTime( this, 1.0f, false, (float t) => { Time.timeScale = t; }, () => { isFading = false; }, (() => { return pauseFade; }) );
	}
	/// <summary>
	/// Switches on the floating camera and sets START so that Update plays the enter animations on
	/// the next frame.
	/// </summary>
	void AfterAnimationGoStart () {
		Camera.main.GetComponent<MinigameCameraController>().ActivateFloatingCamera();
		state = LockpickingState.START;
		
		GameState game = LWApplication.GetInstance().CurrentGame;
		Flurry.BeginTimedEvent( "MINIGAME_LOCKPICKING", "descriptor", game.CurrentMinigameSession != null ? game.CurrentMinigameSession.descriptor : "<none>", "lockpicksAvailable", lockpicksRemaining.ToString() );
	}
	/// <summary>
	/// Reached after the first entry and after every replacement lockpick. The tutorial, if shown,
	/// pauses the game until OnTutorialClosed sets RUNNING.
	/// </summary>
	void AfterAnimationGoRunning() {
		if (MinigameTutorialManager.Instance.ShowTutorialPopup( OnTutorialClosed )) {
			TimeManager.Instance.SetPauseImmediately();
			state = LockpickingState.PAUSE;
		} else {
			state = LockpickingState.RUNNING;
		}
	}

	void OnTutorialClosed() {
		Time.timeScale = 1.0f;
		TimeManager.Instance.Reset();
		state = LockpickingState.RUNNING;
	}

	/// <summary>
	/// Runs when the broken tail finishes falling. Inventory is consumed only when a real game
	/// exists, while the local count always drops by one. The lockpick is reset to its start
	/// marker, then either re-enters, which leads back to RUNNING, or the run-out sequence starts.
	/// BREAK is set at once so the keyhole eases back meanwhile.
	/// </summary>
	void AfterAnimationCheckLockpickRemaining() {
		LWApplication app = LWApplication.GetInstance ();
		if (app.CurrentGame != null) {
			app.CurrentPlayerState.Equipment.ConsumeItem<LWItem>(ItemTag.Picklock);
		}

		lockpicksRemaining--;
		lockpickNumberLabel.GetComponent<DigitalCounter>().SetValue(lockpicksRemaining);
		iTween.PunchScale( lockpickNumberLabel, Vector3.one * loseLockpickScaleMultiplier, loseLockpickTransitionTime );
		RestoreIntactLockpick();
		SetPosition(lockpick, startLockpickPosition);

		if (lockpicksRemaining > 0)
			PlayLockpickEnterAnimation("AfterAnimationGoRunning");
		else
			PlayRunOutOfLockpickAnimation();

		state = LockpickingState.BREAK;
	}
	/// <summary>
	/// Marks the session as won when one exists, then moves the camera toward half its local
	/// position. AfterAnimationExitSequence is called when the move ends.
	/// </summary>
	void AfterAnimationWinSequence() {
		AudioManager.instance.PlaySound( successSoundCueName );
		
		if (LWApplication.GetInstance().CurrentGame.CurrentMinigameSession != null)
		{
			LWApplication.GetInstance().CurrentGame.CurrentMinigameSession.isWon = true;
		}

		iTween.MoveTo(Camera.main.gameObject, iTween.Hash("position", Camera.main.transform.localPosition / 2, "time", endGameCameraTransitionTime, "space", Space.World, "easetype", iTween.EaseType.easeInBack, "oncompletetarget", gameObject, "oncomplete", "AfterAnimationExitSequence"));
	}
	void AfterAnimationExitSequence() {
		AudioManager.instance.StopMusic( null );
		isFading = true;
		// After the 3-second fade to paper, AfterAnimationQuit shows the loading screen.
		StartCoroutine( hatchFilter.FadeToPaper( 3.0f, AfterAnimationQuit, (() => { return pauseFade; }) ) );
	}
	void AfterAnimationQuit() {
		state = LockpickingState.END;

		// show black screen
		LoadingScreen loadingScreen = LoadingScreen.Instance();
		if ( loadingScreen ) {
			// Without a loading screen the application quits instead of changing scene.
			loadingScreen.ShowLoadingNoWait(TransitionToBook);
		} else {
			// will be deprecated
			Log.LogInfo("[ERROR] Cannot found loading screen: Quit application!");
			Application.Quit();
		}
	}

	void AfterKnifeSlidedIn() {
		knifeReadyForRotation = true;
	}

	/// <summary>
	/// Restores normal time before loading. A game created from the cheats page is cleared, and the
	/// next scene's name is read from the settings key.
	/// </summary>
	void TransitionToBook() {
		Time.timeScale = 1.0f;
		TimeManager.Instance.Reset();

		LWApplication app = LWApplication.GetInstance();
		if (app.FromCheatsPage)
		{
			app.ClearCurrentGame();
		}
		Application.LoadLevelAsync(app.Settings.GetString("Book/MinigameToBookScene", string.Empty));
	}
#endregion
	  
	/// <summary>
	/// Clamps the difficulty index to the last description, converts its percentages to 0..1, and
	/// draws a green width between min and max. The solution is then placed so the whole green zone
	/// fits in [0, 1]. For example, a min of 10 and a max of 20 give a half width of 0.05 to 0.1.
	/// </summary>
	void GenerateLockpickTrial () {		
		int tmpSolutionDifficutlyRate = (int) solutionDifficutlyRate;
		if (tmpSolutionDifficutlyRate >= difficultyLevelsDescription.Count)
		{
			Log.LogWarning("[Lockpicking] Difficulty Level out of range: {0:D}; set to maximum available: {1:D}", tmpSolutionDifficutlyRate, difficultyLevelsDescription.Count - 1);
			tmpSolutionDifficutlyRate = difficultyLevelsDescription.Count - 1;
		}
		
		float greenZoneMin = Mathf.Clamp01( difficultyLevelsDescription[tmpSolutionDifficutlyRate].greenZoneMin / 100f);
		float greenZoneMax = Mathf.Clamp01( difficultyLevelsDescription[tmpSolutionDifficutlyRate].greenZoneMax / 100f);
		float yellowZoneMin = Mathf.Clamp01( difficultyLevelsDescription[tmpSolutionDifficutlyRate].yellowZoneMin / 100f);
		float yellowZoneMax = Mathf.Clamp01( difficultyLevelsDescription[tmpSolutionDifficutlyRate].yellowZoneMax / 100f);

		// we work with values between 0 and 1
		halfGreenZoneRange = UnityEngine.Random.Range( greenZoneMin, greenZoneMax ) / 2f;
		solutionValue = UnityEngine.Random.Range( halfGreenZoneRange, 1 - halfGreenZoneRange );
		float diff = getLockpickRatio(); 
		
		// generate solution value until it's OUTSIDE the green zone
		int lockTries = 1;
		// Rerolls while the starting lockpick ratio lies inside the green zone, so the lock cannot
		// open without moving the lockpick. The loop stops after 100 draws, keeping the last one.
		while(Mathf.Abs( diff - solutionValue ) < halfGreenZoneRange) {
			solutionValue = UnityEngine.Random.Range( halfGreenZoneRange, 1 - halfGreenZoneRange );
			lockTries++;
			
			// jump to avoid infinite loop
			if (lockTries >= 100)
				break;
		}
		
		// The symmetric flag copies the first yellow width onto the other side; otherwise each
		// side gets its own random width.
		yellowZoneRangeLeft = UnityEngine.Random.Range( yellowZoneMin, yellowZoneMax );
		if (difficultyLevelsDescription[tmpSolutionDifficutlyRate].simmetricYellowZone) {
			yellowZoneRangeRight = yellowZoneRangeLeft;
		} else {
			yellowZoneRangeRight = UnityEngine.Random.Range( yellowZoneMin, yellowZoneMax );
		}

		greenZoneSoundHintProb = Mathf.Clamp01( difficultyLevelsDescription[tmpSolutionDifficutlyRate].greenZoneSoundHintProb );

		damagePerSecondYellow = difficultyLevelsDescription[tmpSolutionDifficutlyRate].damagePerSecondYellow;
		damagePerSecondRed = difficultyLevelsDescription[tmpSolutionDifficutlyRate].damagePerSecondRed;

		// Logs the zone boundaries in ratio space from 0 to 1, together with the number of draws
		// used.
		Log.LogInfo("[TRIAL] difficulty = {12}, solution = {0}\n"
		            + "attempts: {13}\n"
		            + "RED: [0.000 - {1}]\n"
		            + "YELLOW: [{2} - {3}]\n"
		            + "GREEN: [{4} - {5}]\n"
		            + "YELLOW: [{6} - {7}]\n"
		            + "RED: [{8} - 1.000]\n"
		            + "dam.Yellow = {9}, dam.Red = {10}, prob.Hint = {11}\n"
		            + "zones: half green = {14}, yellow = {15}/{16}", solutionValue,
		            solutionValue - halfGreenZoneRange - yellowZoneRangeLeft,
		            solutionValue - halfGreenZoneRange - yellowZoneRangeLeft,
		            solutionValue - halfGreenZoneRange,
		            solutionValue - halfGreenZoneRange, solutionValue + halfGreenZoneRange,
		            solutionValue + halfGreenZoneRange, solutionValue + halfGreenZoneRange + yellowZoneRangeRight,
		            solutionValue + halfGreenZoneRange + yellowZoneRangeRight,
		            damagePerSecondYellow, damagePerSecondRed, greenZoneSoundHintProb, solutionDifficutlyRate, lockTries,
		            halfGreenZoneRange, yellowZoneRangeLeft, yellowZoneRangeRight);
	}
	
	/// <summary>
	/// Setting knifeInputReleased lets UpdateKeyholeRestPoint start easing the keyhole back and
	/// stops the damage checks.
	/// </summary>
	void KnifeFocusLost() {
		knifeInputReleased = true;
		knifeTouchId = INVALID_TOUCH_ID;
		HighlightItem(knife, highlightStrenghtKnife);
	}
	
	/// <summary>
	/// Releasing the lockpick also slides the knife back in, which makes it usable again.
	/// </summary>
	void LockpickFocusLost() {
		lockpickTouchId = INVALID_TOUCH_ID;
		HighlightItem(lockpick, highlightStrengthLockpick);
		PlayKnifeSlidingInAnimation();
	}
	
	/// <summary>
	/// Setting WAIT stops CheckForSolutionOrDamage, so the break fires only once.
	/// AfterAnimationCheckLockpickRemaining continues once the tail has fallen.
	/// </summary>
	void BreakLockpick () {
		KnifeFocusLost();
		AudioManager.instance.PlaySound("lockpick_break");
		PlayLockpickBreakAnimation("AfterAnimationCheckLockpickRemaining");
		state = LockpickingState.WAIT;
	}
	
	void OpenLock () {
		LogEndFlurryEvent( "success" );
		// The achievement is granted only when no lockpick was lost during this session.
		if (lockpicksInitialCount == lockpicksRemaining)
		{
			Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.010", true);
		}

		Log.LogInfo("[LOCKPICK] lockpick at: " + getLockpickRatio());
		
		KnifeFocusLost();
		AudioManager.instance.PlaySound( successSoundCueName );
		
		// The knife, lockpick, keyhole and GUI animate out alongside the camera reset. When the
		// reset completes it calls AfterAnimationWinSequence.
		Camera.main.GetComponent<MinigameCameraController>().PlayCameraResetAnimation(gameObject, "AfterAnimationWinSequence");

		PlayKnifeExitAnimation();
		PlayLockpickExitAnimation();
		PlayKeyholeResetAnimation();
		PlayGuiAnimation(false);
		
		state = LockpickingState.UNLOCK;
	}
	
	/// <summary>
	/// Clamps to the current cap and counter-rotates the pivot. It also moves the lockpick to the
	/// insert point, so the lockpick follows the keyhole as it turns.
	/// </summary>
	void RotateKeyholeAt( float angle ) {
		float rotation = Mathf.Clamp( angle, 0.0f, getMaximumKnifeAngle() );
		
		keyhole.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, rotation ) );
		keyholePivot.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, -rotation ) );
		lockpick.transform.position = lockPickInsertPoint.transform.position;
	}
	
	/// <summary>
	/// The cap reads lockpickCurrentAngle, which the caller has already updated. The hint sound is
	/// rolled only on the transition into the green zone, not on every frame spent inside it.
	/// </summary>
	void RotateLockpickAt( float angle ) {
		if (getMaximumKnifeAngle() < 90f)
		{
			insideGreenZone = false;
		}
		else if (!insideGreenZone)
		{
			insideGreenZone = true;
			
			if (UnityEngine.Random.Range( 0f, 1f ) < greenZoneSoundHintProb)
			{
				AudioManager.instance.PlaySound( "lockpick_entered_in_green_zone" );
			}
		}
		
		// Clamped to the same range that getLockpickRatio maps onto 0..1, so the visible rotation
		// matches the ratio.
		float rotation = Mathf.Clamp( angle, lockpickZoneStartingOffset, lockpickZoneStartingOffset + lockpickZoneRotationRange );
		lockpick.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, rotation ) );
	}
	
	/// <summary>
	/// Called every frame while the knife is forced. Each call starts a new shake and drops any
	/// lockpick touch. The block sound plays once, until ShakeLockpickReset clears the flag.
	/// </summary>
	void ShakeLockpick( float force ) {
		if ( !blockSoundIsPlaying ) {
			blockSoundIsPlaying = true;
			AudioManager.instance.PlaySound("lockpick_block");
		}
		
		lockpickInputEnabled = false;
		lockpickTouchId = INVALID_TOUCH_ID;
		iTween.ShakeRotation( 
		                     lockpickShakePivot, iTween.Hash(
				"z", force, 
				"time", lockpickShakingTime, 
				"oncompletetarget", gameObject, 
				"oncomplete", "ShakeLockpickReset") );
	}
	/// <summary>
	/// Runs when a shake completes: lockpick input is allowed again and the pivot is straightened.
	/// </summary>
	void ShakeLockpickReset() {
		blockSoundIsPlaying = false;
		lockpickInputEnabled = true;
		lockpickShakePivot.transform.localRotation = Quaternion.identity;
	}
	
	void HighlightItem(GameObject obj, float val) {
	}
	void HighlightItemBack(GameObject obj) {
	}
	void OnVirtualGUIPausePressed() {
		OnGUIPausePressed( true );
	}
	void OnGUIPausePressed () {
		OnGUIPausePressed( true );
	}
	/// <summary>
	/// Acts only in RUNNING. The popup's end delegate restores RUNNING, and time is frozen here in
	/// the meantime.
	/// </summary>
	void OnGUIPausePressed ( bool playSound ) {
		if (state != LockpickingState.RUNNING) return;
		if( playSound ) AudioManager.instance.PlaySound("sfx_paper_select");
		DoOpenPauseMenuPanel( () => { state = LockpickingState.RUNNING; } );
		Time.timeScale = 0f;
		state = LockpickingState.PAUSE;
	}
	/// <summary>
	/// WAIT makes the drag handlers ignore input while the give-up popup is open. DoOpenGiveUpPanel
	/// freezes time.
	/// </summary>
	void OnGUIGiveUpPressed() {
		if (state != LockpickingState.RUNNING) return;
		AudioManager.instance.PlaySound( "sfx_paper_select" );
		DoOpenGiveUpPanel ();
		state = LockpickingState.WAIT;
	}
	/// <summary>
	/// Only the state is restored here; the time scale is left unchanged.
	/// </summary>
	void OnGUIGiveUpNoPressed () {
		state = LockpickingState.RUNNING;
	}
	/// <summary>
	/// Sets END, then ends through the camera reset, AfterAnimationExitSequence, the paper fade and
	/// the scene load.
	/// </summary>
	void OnGUIGiveUpYesPressed () {
		LogEndFlurryEvent( "giveup" );

		Camera.main.GetComponent<MinigameCameraController>().PlayCameraResetAnimation(gameObject, "AfterAnimationExitSequence");
		PlayKnifeExitAnimation();
		PlayLockpickExitAnimation();
		PlayGuiAnimation(false);
		state = LockpickingState.END;
	}
	/// <summary>
	/// Pausing is refused during fades, while any child of popUpRoot is active, or while a hints
	/// popup exists.
	/// </summary>
	bool IsUserPauseAllowed () {
		if (isFading) return false;
		foreach (Transform popup in popUpRoot.transform) {
			if (popup.gameObject.activeSelf) return false;
		}
		// check if hints popup is active
		if (UnityEngine.Object.FindObjectOfType<HintsPopupController>() != null) return false;
		return true;
	}
	/// <summary>
	/// On resume, the pause menu opens if pausing is allowed. If time is then frozen, the stored
	/// scale is discarded so that a focus gain will not restart time.
	/// </summary>
	void OnApplicationPause( bool pause ) {
		if( !pause && IsUserPauseAllowed() ) {
			OnGUIPausePressed ( false );
			if (Time.timeScale == 0f) {
				resetTimeScale = -1f;
			}
		}
	}

	/// <summary>
	/// On focus loss with pausing allowed, the pause menu opens. Because OnGUIPausePressed already
	/// sets timeScale to 0 when it opens the menu, nothing is stored in that case. Otherwise time
	/// is frozen, the old scale is stored, and fades are halted. For example, losing focus at scale
	/// 0.4 during a fade stores 0.4, and regaining focus restores it and resumes the fade.
	/// </summary>
	void OnApplicationFocus(bool focus) {
		if (focus) {
			if (resetTimeScale >= 0f) {
				Time.timeScale = resetTimeScale;
				if (isFading) pauseFade = false;
				resetTimeScale = -1f;
			}
		}
		else if (IsUserPauseAllowed() ) {
			OnGUIPausePressed ( false );
			if (Time.timeScale > 0f) {
				resetTimeScale = Time.timeScale;
				Time.timeScale = 0f;
			} else {
				resetTimeScale = -1f;
			}
		}
		else {
			if (isFading) pauseFade = true;
			resetTimeScale = Time.timeScale;
			Time.timeScale = 0f;
		}

	}
	//
	// MODALSCREENS
	//
	void DoOpenPauseMenuPanel( System.Action onEndDelegate ) {
		PauseMenu.Show( PausePopup.StartedFrom.Lockpicking, onEndDelegate );
	}
	/// <summary>
	/// Creates the give-up popup lazily, at local zero under popUpRoot, and reuses it afterwards.
	/// Its yes and no buttons route to OnGUIGiveUpYesPressed and OnGUIGiveUpNoPressed.
	/// </summary>
	void DoOpenGiveUpPanel () {
		if (popUpGiveUp == null) {
			GameObject popUpInstance = Object.Instantiate(popUpGiveUpPrefab) as GameObject;
			Radical.SetParent(popUpInstance, popUpRoot);
			popUpInstance.transform.localPosition = Vector3.zero;
			popUpInstance.transform.localScale = Vector3.one;
			popUpGiveUp = popUpInstance.GetComponent<LockpickingGiveupPopup> ();
		}
		popUpGiveUp.Show (() => OnGUIGiveUpYesPressed (), () => OnGUIGiveUpNoPressed ());
		Time.timeScale = 0f;
	}
}
