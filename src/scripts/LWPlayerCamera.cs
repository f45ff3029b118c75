/*
 * Combat camera built on the exception-driven state machine: it starts in Init, moves to
 * Controlled on the first Update, and public calls such as PlayAnimation, StopAnimation and
 * StartCrossfade are forwarded to the current state, whose handlers throw to change state.
 * Controlled orbits the camera around a smoothed target point under touch input and blends FOV and
 * distance toward values chosen by ApplySettings or ApplyBestSettings. Animated parents the camera
 * to a controller's location; when the clip ends, RestoreControlled reattaches it to the combat
 * locator and fires the completion callback. Crossfade instead blends the camera's parent toward
 * the resting orbit pose.
 */
using UnityEngine;

public class LWPlayerCamera : LWActorFSM
{
	#region Public Fields
	public LWCameraSettings defaultSettings;
	public LWCameraSettings telekinesisSettings;
	public LWCameraSettings[] settings;
	private LWCameraSettings currentSettings;
	private LWCameraSettings lastSettings;
	
    public event System.Action OnControlledEnter;
	public event System.Action StartCinematicEvent;
    private Transform target;
    [HideInInspector]public LWAnimatedCameraController defaultController;
	#endregion
	
	#region Private Fields
	private LWAnimatedCameraController animatedController;
    [DoNotSerialize]
    public float cofDistance;
    private float xSpeed;
	private float ySpeed;
	private float halfHorizontalAngle;
	private float maxVerticalAngle;
	private float minVerticalAngle;
	private float elapsedResetDelayTime;
	private float resetDelay;
	private float resetSpeed;
	private float defaultVerticalAngle;
	private float defaultHorizontalAngle;
	private float startFOV;
	private float endFOV;
	/// <summary>
	/// Progress from 0 to 1 of the FOV blend from startFOV to endFOV; at 1 Controlled stops writing
	/// fieldOfView.
	/// </summary>
	private float fovAmount;
	private float startDistance;
	private float endDistance;
	/// <summary>
	/// Progress from 0 to 1 of the distance blend from startDistance to endDistance; at 1 distance
	/// is left alone.
	/// </summary>
	private float distanceAmount;
	private float distance;
	private Vector3 startTargetPosition;
	private float targetAmount;
	private Vector3 startPosition;
	private float positionAmount;
	private float startRotZ;
	/// <summary>
	/// Flat unit direction from the enemies' midpoint, or BackwardTarget, to the combat locator;
	/// backward eases toward it and is the vector the orbit rotation is applied to.
	/// </summary>
	private Vector3 targetBackward;
	private Vector3 backward;
	/// <summary>
	/// Smoothed copy of target.position that the camera orbits and looks at.
	/// </summary>
	private Vector3 targetPosition;
	private float horizontalAngle;
	private float verticalAngle;
	/// <summary>
	/// Stored by the play calls and passed to RefreshCamera by RestoreControlled when the animation
	/// ends.
	/// </summary>
	private bool smoothPositionReset;
	private Transform backwardTarget;
	
	private Camera cameraComponent;
	private Transform transformComponent;
	private UICamera uiCamera;
		
	private Transform combatLocator;
    /// <summary>
    /// Invoked only by RestoreControlled; an animation cut off by StopAnimation or ended inside
    /// Crossfade goes to Controlled without calling it.
    /// </summary>
    private System.Action onAnimationFinished;
	#endregion
	
	#region Static Fields
	/// <summary>
	/// Shared by every instance: Awake overwrites them with states bound to the newest camera, and
	/// OnDestroy sets them to null.
	/// </summary>
	private static LWPlayerCameraState INIT = null;
	private static LWPlayerCameraState CONTROLLED = null;
	private static LWPlayerCameraState ANIMATED = null;
	private static LWPlayerCameraState RESTORE_CONTROLLED = null;
	private static LWPlayerCameraState CROSSFADE = null;
	#endregion

    #region State Classes
    private class LWPlayerCameraState : LWActorState
    {
        protected LWPlayerCamera owner = null;

        public LWPlayerCameraState(LWPlayerCamera owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Stops the running controller, picks the given controller or defaultController, starts
        /// the clips, then throws so the caller's catch switches to Animated. The throw is the
        /// normal way out, so nothing after this call in the caller's try runs. No state overrides
        /// this handler, so it behaves the same from every state.
        /// </summary>
        public virtual void PlayAnimation(AnimationClip[] clips, bool smoothPositionReset = true, AnimationSequence syncWithSequence = null, System.Action onAnimationFinished = null, LWAnimatedCameraController animatedController = null)
        {
            if (owner.animatedController != null)
            {
                owner.animatedController.Stop();
            }
            if (animatedController != null)
            {
                owner.animatedController = animatedController;
            }
            else
            {
                owner.animatedController = owner.defaultController;
            }
			owner.smoothPositionReset = smoothPositionReset;
            owner.onAnimationFinished = onAnimationFinished;
            owner.animatedController.Play(clips, syncWithSequence);
            throw new LWChangeStateException(LWPlayerCamera.ANIMATED);
        }

        /// <summary>
        /// Unlike PlayAnimation, the given controller is used as is, the previously running one is
        /// not stopped, and Play receives null clips.
        /// </summary>
        public virtual void PlayAnimationOnController(LWAnimatedCameraController animatedController, bool smoothPositionReset = true, System.Action onAnimationFinished = null)
        {
            owner.animatedController = animatedController;
            owner.smoothPositionReset = smoothPositionReset;
            owner.onAnimationFinished = onAnimationFinished;
            owner.animatedController.Play(null);
            throw new LWChangeStateException(LWPlayerCamera.ANIMATED);
        }

        /// <summary>
        /// Switches to Crossfade from any state, Crossfade included, in which case its OnExit and
        /// OnEnter run again and its helper object is rebuilt.
        /// </summary>
        public virtual void StartCrossfade()
        {
            throw new LWChangeStateException(LWPlayerCamera.CROSSFADE);
        }

        /// <summary>
        /// Empty here, so a stop request has an effect only while Animated is current.
        /// </summary>
        public virtual void StopAnimation()
        {

        }
    }

    private class Init : LWPlayerCameraState
    {
        public Init( LWPlayerCamera owner ) : base(owner) {}

        public override void OnEnter ()
        {
        }

        /// <summary>
        /// Init leaves on its first Update, so Controlled's OnEnter runs on the first frame after
        /// Start.
        /// </summary>
        public override void OnUpdate ()
        {
            throw new LWChangeStateException(LWPlayerCamera.CONTROLLED);
        }
    }

    private class Controlled : LWPlayerCameraState
    {
        public Controlled(LWPlayerCamera owner) : base(owner) {}

        public override void OnEnter ()
        {
            // Raised on every entry, including returns from Animated, RestoreControlled and
            // Crossfade.
            if (owner.OnControlledEnter != null)
            {
                owner.OnControlledEnter();
            }
        }

        public override void OnLateUpdate ()
        {
			// While paused the camera holds its pose: input is ignored, the FOV and distance
			// blends stop and the reset timer does not advance.
			if(owner.isCombatPaused)
				return;
			
			// Field Of View
			if (owner.fovAmount < 1)
			{
				// Uses unscaled time, so the blend continues when game time is slowed; 0.7 per
				// second finishes in about 1.43 s, and SmoothStep eases both ends.
				owner.fovAmount = Mathf.Min(1, owner.fovAmount + 0.7f * TimeManager.Instance.GetUnscaledDeltaTime());
				owner.cameraComponent.fieldOfView = Mathf.SmoothStep(owner.startFOV, owner.endFOV, owner.fovAmount);
			}
			
			// Distance to Target
			if (owner.distanceAmount < 1)
			{
				// Same timing as the FOV blend; SetTargetDistance rearms it by setting
				// distanceAmount to 0.
				owner.distanceAmount = Mathf.Min(1, owner.distanceAmount + 0.7f * TimeManager.Instance.GetUnscaledDeltaTime());
				owner.distance = Mathf.SmoothStep(owner.startDistance, owner.endDistance, owner.distanceAmount);
			}
			
			// Update Target Position
			owner.targetPosition = Vector3.Lerp(owner.targetPosition, owner.target.position, 5 * Time.deltaTime);
			
			// If a finger is touching the screen
			if (Input.touchCount > 0)
			{						
				// Any touch restarts the idle countdown, so the return to the default angle waits
				// resetDelay seconds after the last touch.
				owner.elapsedResetDelayTime = 0;
				
				// Sensitivities are the same regardless of resolution (iPhone vs. iPad)
				LWApplication lwApp = (LWApplication)LWApplication.GetInstance();
				// Scales drag pixels to a 1536-pixel-high reference: on a 768-pixel-high screen
				// the multiplier is 2, so a 10-pixel drag counts as 20.
				float sensitivityMultiplier = 1536f / lwApp.ScreenHeight;
				
				float ratio = 1;
				if(Input.GetTouch(0).deltaTime > 0)
				{
					// The ratio is this frame's time over the touch's own sample time, e.g. 0.016
					// / 0.032 = 0.5 halves the applied drag; it stays 1 when the touch reports
					// zero time, which avoids dividing by zero.
					ratio = (TimeManager.Instance.GetUnscaledDeltaTime() / Input.GetTouch(0).deltaTime);
				}
				
				float angleX = Input.GetTouch(0).deltaPosition.x * sensitivityMultiplier * owner.xSpeed * ratio;
				float angleY = Input.GetTouch(0).deltaPosition.y * sensitivityMultiplier * owner.ySpeed * ratio;
				
				owner.horizontalAngle += angleX;
				// Vertical drag is applied with the opposite sign to horizontal drag.
				owner.verticalAngle -= angleY;
			}
			else
			{
				// Go smoothly to the default angle if enough time has elapsed (and the player is not touching the screen)
				if (owner.elapsedResetDelayTime >= owner.resetDelay)
				{
					// Each frame closes resetSpeed times deltaTime of the gap, e.g. resetSpeed 2
					// at 60 fps is about 3.3 percent per frame, an ease-out that approaches the
					// default angle without a fixed end time.
					owner.verticalAngle = Mathf.Lerp(owner.verticalAngle, owner.defaultVerticalAngle, owner.resetSpeed * Time.deltaTime);
					owner.horizontalAngle = Mathf.Lerp(owner.horizontalAngle, owner.defaultHorizontalAngle, owner.resetSpeed * Time.deltaTime);
				}
				else
				{
					owner.elapsedResetDelayTime += Time.deltaTime;
				}
			}
			
			// Clamp Camera Angle
			owner.verticalAngle = Mathf.Clamp(owner.verticalAngle, owner.minVerticalAngle, owner.maxVerticalAngle);
			// The horizontal range is symmetric, plus or minus halfHorizontalAngle, while the
			// vertical range uses the configured min and max; clamping after both branches keeps
			// the limits whichever one ran.
			owner.horizontalAngle = Mathf.Clamp(owner.horizontalAngle, -owner.halfHorizontalAngle, owner.halfHorizontalAngle);
			
			// Update backward direction
			owner.backward = Vector3.Slerp(owner.backward, owner.targetBackward, 1.5f * Time.deltaTime);
			// Kept at unit length so that distance alone sets how far the camera sits from the
			// target.
			owner.backward.Normalize();
			
			// Calculate the rotation (as a quaternion) starting from the Combat Locator
			Quaternion rot = Quaternion.AngleAxis(owner.horizontalAngle, owner.combatLocator.up) 
							* Quaternion.AngleAxis(owner.verticalAngle, owner.combatLocator.right);
			
			// Rotate backwards vector
			Vector3 orbitTarget = rot * owner.backward;
			
			// Calculate the new position
			Vector3 correctedPosition = owner.targetPosition + orbitTarget * owner.distance;
			
			// Set formal position
			owner.transformComponent.position = correctedPosition + LWArenaManager.cameraManager.ShakeVector; // manages screen shake
			
			// Set formal orientation
			owner.transformComponent.LookAt(owner.targetPosition + LWArenaManager.cameraManager.ShakeVector);
        }
    }

    private class Animated : LWPlayerCameraState
    {
        public Animated( LWPlayerCamera owner ) : base(owner) {}

        public override void OnEnter ()
        {
            // Parenting to the controller's location makes the animation move the camera; the
            // local pose is reset so the camera sits on that point with a fixed yaw of -90
            // degrees.
            owner.transform.parent = owner.animatedController.location;

            // Set initial local orientation and relative position
            owner.transformComponent.localPosition = Vector3.zero;
            owner.transformComponent.localRotation = Quaternion.Euler(0, -90, 0);
			
			if(owner.StartCinematicEvent != null)
			{
				owner.StartCinematicEvent();
			}
        }

        public override void OnLateUpdate ()
        {
			owner.cameraComponent.fieldOfView = owner.cameraComponent.fieldOfView * 0.75f;
            // Completion is checked every LateUpdate; the exit goes through RestoreControlled so
            // smoothPositionReset and the finish callback are applied.
            if (owner.AnimationComplete())
            {
                throw new LWChangeStateException(LWPlayerCamera.RESTORE_CONTROLLED);
            }
        }

        /// <summary>
        /// A manual stop reattaches the camera at the combat locator's origin, snaps it with
        /// RefreshCamera(false) and goes straight to Controlled, so onAnimationFinished is not
        /// called.
        /// </summary>
        public override void StopAnimation()
        {
            owner.animatedController.Stop();
            owner.transform.parent = owner.combatLocator;
			owner.transform.localPosition = Vector3.zero;
			owner.transform.localRotation = Quaternion.identity;
            owner.RefreshCamera(false);
            throw new LWChangeStateException(LWPlayerCamera.CONTROLLED);
        }

        public override void OnExit ()
        {
        }
    }

    private class Crossfade : LWPlayerCameraState
    {
        private float timer;
        private Vector3 finalPosition;
        private Quaternion finalRotation;
        private Transform crossFadeTransform;
        private GameObject crossFadeGameObject;

        public Crossfade(LWPlayerCamera owner) : base(owner) {}

        /// <summary>
        /// Snaps backward to the current target direction and creates a helper object under the
        /// combat locator, used only to compute a look-at rotation; OnExit destroys it.
        /// </summary>
        public override void OnEnter ()
        {
            timer = 0f;
            owner.ComputeTargetBackward(false);
            crossFadeGameObject = new GameObject();
            crossFadeTransform = crossFadeGameObject.transform;
            crossFadeTransform.parent = owner.combatLocator;
			
			if(owner.StartCinematicEvent != null)
			{
				owner.StartCinematicEvent();
			}
        }
        public override void OnLateUpdate ()
        {
            // Estimate rotation and position
            Vector3 orbitCenter = owner.target.position;
            // Aims at the default angles rather than the player's current orbit angles, so the
            // blend ends on the resting pose of currentSettings.
            Quaternion animationRot = Quaternion.AngleAxis(owner.defaultHorizontalAngle, owner.combatLocator.up)
                                      * Quaternion.AngleAxis(owner.defaultVerticalAngle, owner.combatLocator.right);
            Vector3 orbitTarget = animationRot * owner.backward;
            Vector3 finalPos = orbitCenter + orbitTarget * owner.currentSettings.Distance;
			
            // Set formal position
            crossFadeTransform.position = finalPos;
            crossFadeTransform.LookAt(orbitCenter);
            finalRotation = crossFadeTransform.rotation;
            // Rebuilds the rotation with yaw plus 90 degrees and the pitch placed on the z axis;
            // this is the rotation given to the camera's parent below.
            finalRotation = Quaternion.Euler(0, finalRotation.eulerAngles.y + 90, finalRotation.eulerAngles.x);

			// Go from current state to next state
			owner.cameraComponent.fieldOfView = owner.cameraComponent.fieldOfView * 0.75f;
			// timer is the Lerp factor, starting at 0; Unity clamps it at 1, so after one second
			// FOV, parent position and parent rotation land on their targets each frame. Because
			// each Lerp starts from the current value, the approach is faster than linear.
			owner.cameraComponent.fieldOfView = Mathf.Lerp(owner.cameraComponent.fieldOfView, owner.currentSettings.Fov, timer);
			// This moves the camera's current parent rather than the camera itself.
			owner.transform.parent.position = Vector3.Lerp(owner.transform.parent.position, crossFadeTransform.position, timer);
			owner.transform.parent.rotation = Quaternion.Lerp(owner.transform.parent.rotation, finalRotation, timer);
            timer += Time.deltaTime;

            // if the animation is complete, go to the combat controlled state
            if (owner.AnimationComplete())
            {
                // Reparents without resetting the local pose; RefreshCamera(false) then sets the
                // world position and look-at directly.
                owner.animatedController.Stop();
				owner.transformComponent.parent = owner.combatLocator;
                owner.RefreshCamera(false);
                throw new LWChangeStateException(LWPlayerCamera.CONTROLLED);
            }
		}

        public override void OnExit ()
        {
            // Every way out of Crossfade passes through OnExit, so each helper object made in
            // OnEnter is destroyed.
            GameObject.Destroy(crossFadeGameObject);
        }
    }

	private class RestoreControlled : LWPlayerCameraState
    {
        public RestoreControlled( LWPlayerCamera owner ) : base(owner) {}

        public override void OnEnter ()
        { }

        /// <summary>
        /// Lasts a single frame: reattaches the camera to the combat locator, refreshes with the
        /// stored smoothPositionReset, calls onAnimationFinished, then throws to Controlled.
        /// </summary>
        public override void OnLateUpdate ()
        {	
			owner.cameraComponent.fieldOfView = owner.cameraComponent.fieldOfView * 0.75f;		
			owner.animatedController.Stop();
			owner.transform.parent = owner.combatLocator;
			owner.transform.localPosition = Vector3.zero;
			owner.transform.localRotation = Quaternion.identity;
			owner.RefreshCamera(owner.smoothPositionReset);
            if (owner.onAnimationFinished != null)
            {
                owner.onAnimationFinished();
            }
            throw new LWChangeStateException(LWPlayerCamera.CONTROLLED);
        }

        public override void OnExit ()
        {
        }
    }
    #endregion

    public void SetCombatPaused(bool paused)
    {
        // Only Controlled reads this flag; the animated and crossfade states keep running while it
        // is set.
        isCombatPaused = paused;
    }

	private bool isCombatPaused;
	
	#region LWPlayerCamera Methods
    /// <summary>
    /// Rebuilds the shared states bound to this instance; combatLocator is read from the arena's
    /// combat manager, so that manager must exist before this Awake runs.
    /// </summary>
    void Awake()
    {
        INIT = new Init(this);
        CONTROLLED = new Controlled(this);
        ANIMATED = new Animated(this);
        RESTORE_CONTROLLED = new RestoreControlled(this);
        CROSSFADE = new Crossfade(this);

        cameraComponent = camera;
        transformComponent = transform;
        uiCamera = GetComponent<UICamera>();
        isCombatPaused = false;
		backwardTarget = null;
        combatLocator = LWArenaManager.combatManager.CombatLocator;
    }

    void OnDestroy()
    {
        INIT = null;
        CONTROLLED = null;
        ANIMATED = null;
        RESTORE_CONTROLLED = null;
        CROSSFADE = null;
    }

	// Use this for initialization
	protected override void Start ()
	{
		// Enters Init without any OnExit; the first Update then moves to Controlled.
		InitialTransition(INIT);
	}

	public Transform BackwardTarget
	{
		get
		{
			return backwardTarget;
		}
		set
		{
			backwardTarget = value;
		}
	}
	
	public Transform Target
	{
		get
		{
			return this.target;
		}
	}
	
    #region Update fields
    /// <summary>
    /// Copies the settings into the fields the states read; DefaultAngle.x is horizontal and .y
    /// vertical. The pose is refreshed only when asked and when Controlled is current, so settings
    /// applied during an animation take effect at the next RefreshCamera.
    /// </summary>
    public void ApplySettings(LWCameraSettings settings, bool smoothTransition, bool refresh)
	{
        currentSettings = settings;
		
		xSpeed = settings.Speed.x;
		ySpeed = settings.Speed.y;
		
		resetDelay = settings.ResetDelay;
		resetSpeed = settings.ResetSpeed;

        defaultVerticalAngle = settings.DefaultAngle.y;
		defaultHorizontalAngle = settings.DefaultAngle.x;

		minVerticalAngle = settings.MinVerticalAngle;
		maxVerticalAngle = settings.MaxVerticalAngle;
		halfHorizontalAngle = settings.HalfHorizontalAngle;

        if (refresh && GetCurrentState() == CONTROLLED)
		{
			RefreshCamera(smoothTransition);
		}
	}

    /// <summary>
    /// Entries with a detailed lineup win outright: the first whose pattern matches the spawn
    /// points ends the search, even after a size match. Other entries compete on how close
    /// PreferredBoundarySize is to the enemies' largest boundary size, and ties keep the earlier
    /// entry; e.g. sizes 4 and 6 against 5.5 give gaps of 1.5 and 0.5, so the second is chosen.
    /// </summary>
    public void ApplyBestSettings(bool smoothTransition,bool refresh)
    {
        // Select the right settings for the given lineup
        int bestMatchIndex = -1;
        float maxEnemiesBoundarySize = LWArenaManager.combatManager.GetMaxEnemiesBoundarySize();
        float distance = float.MaxValue;
        float currentDistance;
        for (int index = 0; index < settings.Length; index++)
        {
            if (settings[index].useDetailedLineup)
            {
                if (LWArenaManager.combatManager.LineUp.enemiesSpawnPoints.Count == settings[index].lineupDescription.Length)
                {
                    bool found = true;
                    for (int enemyCount = 0; enemyCount < LWArenaManager.combatManager.LineUp.enemiesSpawnPoints.Count; enemyCount++)
                    {
                        // A slot fails when the description expects an enemy where none stands, or
                        // expects an empty slot where an enemy stands.
                        if ((settings[index].lineupDescription[enemyCount] && LWArenaManager.combatManager.LineUp.enemiesSpawnPoints[enemyCount].enemy == null)
                            || (!settings[index].lineupDescription[enemyCount] && LWArenaManager.combatManager.LineUp.enemiesSpawnPoints[enemyCount].enemy != null))
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                    {
                        bestMatchIndex = index;
                        Log.LogInfo("Specific lineup found: {0}", settings[index].name);
                        break;
                    }
                }
            }
            else
            {
                currentDistance = Mathf.Abs(settings[index].PreferredBoundarySize - maxEnemiesBoundarySize);
                if (currentDistance < distance)
                {
                    distance = currentDistance;
                    bestMatchIndex = index;
                }
            }
        }

        // defaultSettings is used only when no size-based entry exists and no detailed lineup
        // matched, which includes an empty settings array.
        if (bestMatchIndex > -1)
        {
            ApplySettings(settings[bestMatchIndex], smoothTransition, refresh);
        }
        else if (defaultSettings != null)
        {
            ApplySettings(defaultSettings, smoothTransition, refresh);
        }
        else
        {
            Log.LogWarning("There are no valid settings for boundary size: {0}", maxEnemiesBoundarySize.ToString());
        }
    }

    /// <summary>
    /// Recomputes the orbit pose from currentSettings and does nothing before settings are applied.
    /// Without smoothing every blend finishes at once and the angles jump to the defaults; with
    /// smoothing the blends restart from the present values and the camera is placed at the old
    /// distance, so Controlled eases from there.
    /// </summary>
    public void RefreshCamera(bool smoothTransition)
	{
        if (currentSettings != null)
        {
            // Marks the reset delay as already elapsed, so Controlled starts easing the angles
            // back to default at once.
            ResetRotation();
            SetTargetFOV(currentSettings.Fov, smoothTransition);
            SetTargetDistance(currentSettings.Distance, smoothTransition);
            // Re-sets the same target so that targetPosition snaps to it when not smoothing.
            SetTarget(target, smoothTransition);
            ComputeTargetBackward(smoothTransition);

            if (!smoothTransition)
            {
                horizontalAngle = defaultHorizontalAngle;
                verticalAngle = defaultVerticalAngle;
            }

            Quaternion rot = Quaternion.AngleAxis(horizontalAngle, combatLocator.up) * Quaternion.AngleAxis(verticalAngle, combatLocator.right);
            Vector3 orbitTarget = rot * targetBackward;
            // startDistance was just set to the previous distance by SetTargetDistance.
            float curDistance = smoothTransition ? startDistance : distance;
            Vector3 finalPosition = targetPosition + orbitTarget * curDistance;
            transformComponent.position = finalPosition;

            transformComponent.LookAt(targetPosition);

            if (!smoothTransition)
            {
                // Clears the local z rotation only on a hard refresh.
                Quaternion finalRotation = Quaternion.Euler(transformComponent.localRotation.eulerAngles.x, transformComponent.localRotation.eulerAngles.y,  0);
                transformComponent.localRotation = finalRotation;
            }
        }
	}
	#endregion

    public void Initialize()
    {
        ApplyBestSettings(false, true);
    }

    public void ResetRotation()
    {
        elapsedResetDelayTime = resetDelay;
    }

	/// <summary>
	/// Remembers the settings in force so RestoreLastSettings can return to them; refresh is false,
	/// so the pose is not recomputed now.
	/// </summary>
	public void ApplyTelekinesisSettings(bool smoothTransition)
	{
		lastSettings = currentSettings;
		ApplySettings(telekinesisSettings, smoothTransition, false);
	}
	
	/// <summary>
	/// lastSettings is only assigned in ApplyTelekinesisSettings.
	/// </summary>
	public void RestoreLastSettings(bool smoothTransition)
	{
		ApplySettings(lastSettings, smoothTransition, true);
	}

	#region Backward direction
    /// <summary>
    /// Points from the enemies' middle, or BackwardTarget when set, to the combat locator,
    /// flattened to the horizontal plane: a locator at (0,5,0) and enemies at (0,0,10) give
    /// (0,0,-1). If both points coincide horizontally the vector stays zero.
    /// </summary>
    public void ComputeTargetBackward(bool smoothTransition)
    {
		Vector3 targetSource = backwardTarget == null ? LWArenaManager.combatManager.GetEnemiesMiddlePoint() : backwardTarget.position;
		
        targetBackward = LWArenaManager.combatManager.CombatLocator.position - targetSource;
        targetBackward.y = 0;
        targetBackward.Normalize();
        if (!smoothTransition)
        {
            backward = targetBackward;
        }
    }
	#endregion
		
	#region Private Setters
	/// <summary>
	/// Smooth mode arms Controlled's blend from the current FOV; otherwise the FOV is applied at
	/// once and the blend is marked finished.
	/// </summary>
	void SetTargetFOV(float newFOV, bool smoothTransition = true)
	{
		if (smoothTransition)
		{
			fovAmount = 0.0f;
			startFOV = cameraComponent.fieldOfView;
			endFOV = newFOV;
		}
		else
		{
			fovAmount = 1.0f;
			cameraComponent.fieldOfView = newFOV;
		}
	}
		
	void SetTargetDistance(float newDistance, bool smoothTransition = true)
	{
		if (smoothTransition)
		{
			distanceAmount = 0.0f;
			// Starts from the current distance, which may be mid-blend, so a new blend continues
			// from where the camera actually is.
			startDistance = distance;
			endDistance = newDistance;
		}
		else
		{
			distanceAmount = 1.0f;
			distance = newDistance;
		}
	}
			
	/// <summary>
	/// When smoothing, only target changes, and Controlled's per-frame lerp carries targetPosition
	/// over.
	/// </summary>
	public void SetTarget(Transform newTarget, bool smoothTransition = true)
	{
	    if (!smoothTransition)
	    {
			targetPosition = newTarget.position;
		}
		target = newTarget;
	}
	#endregion

    public void EnablePicking()
    {
        uiCamera.enabled = true;
    }

    public void DisablePicking()
    {
        uiCamera.enabled = false;
    }
    #region AnimationFields
    /// <summary>
    /// Clips go to defaultController unless a specific controller is given.
    /// </summary>
    public void AddAnimations(AnimationClip[] clips, LWAnimatedCameraController animatedCameraController = null)
    {
        if (animatedCameraController == null)
        {
            defaultController.AddAnimations(clips);
        }
        else
        {
            animatedCameraController.AddAnimations(clips);
        }
    }

    bool AnimationComplete()
    {
        return animatedController.AnimationComplete();
    }

    /// <summary>
    /// Each public entry point forwards to the current state inside a try and applies the
    /// transition that the state's throw requests.
    /// </summary>
    public void PlayAnimationOnController(LWAnimatedCameraController animatedController, bool smoothPositionReset = true, System.Action onAnimationFinished = null)
    {
        LWPlayerCameraState state = (LWPlayerCameraState)this.currentState;
        try
        {
            state.PlayAnimationOnController(animatedController, smoothPositionReset, onAnimationFinished);
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }

    public void PlayAnimation(AnimationClip[] clips, bool smoothPositionReset = true, AnimationSequence syncWithSequence = null, System.Action onAnimationFinished = null, LWAnimatedCameraController cameraController = null)
    {
        LWPlayerCameraState state = (LWPlayerCameraState)this.currentState;
        try
        {
            state.PlayAnimation(clips, smoothPositionReset, syncWithSequence, onAnimationFinished, cameraController);
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }

    /// <summary>
    /// Passes no controller, so PlayAnimation falls back to defaultController.
    /// </summary>
    public void PlayAnimationOnRoot(AnimationClip[] clips, bool smoothPositionReset = true, AnimationSequence syncWithSequence = null, System.Action onAnimationFinished = null)
    {
        LWPlayerCameraState state = (LWPlayerCameraState)this.currentState;
        try
        {
            state.PlayAnimation(clips, smoothPositionReset, syncWithSequence, onAnimationFinished);
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }

    /// <summary>
    /// Has an effect only while Animated is current; the other states keep the empty handler.
    /// </summary>
    public void StopAnimation()
    {
        LWPlayerCameraState state = (LWPlayerCameraState)this.currentState;
        try
        {
            state.StopAnimation();
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }

    /// <summary>
    /// The base handler switches to Crossfade from any state.
    /// </summary>
    public void StartCrossfade()
    {
        LWPlayerCameraState state = (LWPlayerCameraState)this.currentState;
        try
        {
            state.StartCrossfade();
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }
	#endregion
    #endregion

    #region Auto-generated Methods
	/// <summary>
	/// OnEnable runs before Start on first activation, so RefreshCamera may still see no
	/// currentSettings and return without moving the camera.
	/// </summary>
	void OnEnable()
	{
		cameraComponent.enabled = true;
		// forcing the camera to find its place in this frame
        RefreshCamera(false);
	}

    void OnDisable()
	{
		cameraComponent.enabled = false;
	}
    #endregion
}
