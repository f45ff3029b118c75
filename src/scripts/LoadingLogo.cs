/*
 * Drives the loading logo: it turns a set of transforms to follow device tilt read from the
 * accelerometer, plays two arrow animations open then closed, and then starts a blinking button
 * tween. WaitForLandscape moves the state from OPENING to WAITING_LANDSCAPE, where Update waits
 * for the logo to settle on the target orientation before closing. ContinueWhenReady skips that
 * wait and runs open and close in one coroutine. Both close paths unlock rotation and wait while
 * isLoadingLevel is true. Only then do they start the button animation and call the ready
 * callback.
 */
using UnityEngine;
using System.Collections;

public class LoadingLogo : MonoBehaviour
{
	// =========================================================================
	public Animation arrowAnimation;
	public Animation arrowAnimation2;
	public Transform[] rotatingTransforms;
	public Transform parentTransform;
	public TweenAlpha buttonTween;
	public UISprite buttonBackground;
	/// <summary>
	/// The close coroutines hold before the button animation and the ready callback until this is
	/// false; LoadingScreen clears it once its ring is nearly full.
	/// </summary>
	public bool isLoadingLevel;
	public LoadingHint hintRoot;
	public AudioSource sfxLoading;
	public AudioSource sfxLoadingBlink;
	
	private enum State
	{
		INIT = 0,
		WAITING_LANDSCAPE,
		OPENING,
		CLOSING,
		STOPPED
	}

	private State state = State.INIT;
	private float currentAngle = 0.0f;
	private float rotationSpeed = 0.0f;
	/// <summary>
	/// Orientation the logo must settle on: 0 for landscape, -90 for portrait; its opposite at +180
	/// is also accepted.
	/// </summary>
	private float goalAngle = 0.0f;

	private System.Action OnReadyDelegate;
	private System.Action OnButtonClicked;

	// =========================================================================
	void Start () {

		state = State.INIT;
		currentAngle = 0.0f;
		rotationSpeed = 0.0f;

	}

	public void WaitForLandscape(System.Action onEnded, System.Action onButtonPressed)
	{
		DeviceOrientationManager.Instance.LockRotation();
		// Landscape or autorotation-landscape picks 0 degrees; anything else picks -90.
		goalAngle = ( DeviceOrientationManager.Instance.isLandscape ||DeviceOrientationManager.Instance.isAutorotationLandscape ) ? 0.0f : -90.0f;
		OnReadyDelegate = onEnded;
		OnButtonClicked = onButtonPressed;
		state = State.OPENING;
		hintRoot.Visible = true;
		// Update does nothing in OPENING; PlayOpenAnimation moves the state to WAITING_LANDSCAPE
		// when the arrows finish.
		StartCoroutine( PlayOpenAnimation() );
	}

	public void ContinueWhenReady(System.Action onEnded, System.Action onButtonPressed)
	{			
		DeviceOrientationManager.Instance.LockRotation();
		OnReadyDelegate = onEnded;
		OnButtonClicked = onButtonPressed;
		// CLOSING keeps Update from rotating the logo, so the tilt is never checked on this path.
		state = State.CLOSING;
		hintRoot.Visible = false;
		StartCoroutine( PlayOpenAndCloseAnimation() );
	}

	public void ResetArrows()
	{
		arrowAnimation.Play("loading_arrow_reset");
		arrowAnimation2.Play("loading_arrow_reset");

		UIPanel p1 = arrowAnimation.GetComponent<UIPanel>();
		UIPanel p2 = arrowAnimation2.GetComponent<UIPanel>();

		// Panels stay hidden until an open animation sets their alpha back to 1.
		p1.alpha = 0.0f;
		p2.alpha = 0.0f;
	}

	public void ForceOpenArrows()
	{
		arrowAnimation.Play("loading_arrow_down");
		// Posing the clip at its last frame and then stopping it shows the arrows fully open at
		// once, with no animation.
		arrowAnimation["loading_arrow_down"].normalizedTime = 1.0f;
		arrowAnimation.Sample();
		arrowAnimation.Stop();

		arrowAnimation2.Play("loading_arrow_down");
		arrowAnimation2["loading_arrow_down"].normalizedTime = 1.0f;
		arrowAnimation2.Sample();
		arrowAnimation2.Stop();

		UIPanel p1 = arrowAnimation.GetComponent<UIPanel>();
		UIPanel p2 = arrowAnimation2.GetComponent<UIPanel>();

		p1.alpha = 1.0f;
		p2.alpha = 1.0f;
	}
	
	public void ForceLockLadscape()
	{
		goalAngle = 0.0f;
		// Snapping currentAngle skips smoothing, and CLOSING lets ForceOrientationToAngle take
		// over the rotation.
		currentAngle = goalAngle;
		state = State.CLOSING;
		SetLogoRotation( Quaternion.Euler(0, 0, currentAngle) );
	}

	public void ForceLockPortrait()
	{
		goalAngle = -90.0f;
		currentAngle = goalAngle;
		state = State.CLOSING;
		SetLogoRotation( Quaternion.Euler(0, 0, currentAngle) );
	}

	public void OnPress(bool isDown)
	{
		buttonBackground.alpha = isDown ? 1.0f : 0.0f;
		buttonBackground.MarkAsChanged();
	}
	
	public void OnClick()
	{
		if (OnButtonClicked != null)
			OnButtonClicked();
	}

	IEnumerator PlayOpenAnimation()
	{
		yield return null;
		yield return null;

		Vector3 acc = Input.acceleration;
		acc.Normalize();
		// When the device lies nearly flat (normalized |z| of 0.9 or more), x and y give no usable
		// heading, so the angle is left as it was.
		if ( Mathf.Abs(acc.z) < 0.9f )
		{
			acc.z = 0.0f;
			acc.Normalize();
			// 57.29578 converts radians to degrees; for example, acc (1,0) gives atan2 = 0, so the
			// angle is 90.
			currentAngle = 57.29578f * Mathf.Atan2(acc.y, acc.x) + 90.0f;
			// If the tilt already matches the goal or its opposite within 10 degrees, the logo
			// starts a quarter turn away, so it visibly rotates into place as Update smooths it.
			if ( Mathf.Abs(Mathf.DeltaAngle(goalAngle, currentAngle)) <= 10.0f )
				currentAngle = goalAngle - 90.0f;
			if ( Mathf.Abs(Mathf.DeltaAngle(goalAngle + 180.0f, currentAngle)) <= 10.0f )
				currentAngle = goalAngle + 90.0f;
		}

		SetLogoRotation( Quaternion.Euler(0, 0, currentAngle) );

		arrowAnimation.Play("loading_arrow_down");
		arrowAnimation2.Play("loading_arrow_down");

		UIPanel p1 = arrowAnimation.GetComponent<UIPanel>();
		UIPanel p2 = arrowAnimation2.GetComponent<UIPanel>();

		p1.alpha = 1.0f;
		p2.alpha = 1.0f;
		
		// Only the first arrow animation is polled; the second was started at the same moment.
		while (arrowAnimation.isPlaying)
			yield return null;

		// From here Update tracks the tilt and watches for the logo to settle.
		state = State.WAITING_LANDSCAPE;
	}

	IEnumerator PlayCloseAnimation()
	{
        if (AudioManager.instance != null)
            AudioManager.instance.PlaySound("sfx_loading");
		arrowAnimation.Play("loading_arrow_up");
		arrowAnimation2.Play("loading_arrow_up");
		while (arrowAnimation.isPlaying)
			yield return null;

		state = State.STOPPED;
		DeviceOrientationManager.Instance.UnlockRotation();

		// Polled every frame; the button and callback wait until loading has been reported done.
		while (isLoadingLevel)
			yield return null;
		
		StartButtonAnimation();
		OnReadyDelegate();
	}
	
	IEnumerator PlayOpenAndCloseAnimation()
	{
		yield return null;
		
		arrowAnimation.Play("loading_arrow_down");
		arrowAnimation2.Play("loading_arrow_down");

		UIPanel p1 = arrowAnimation.GetComponent<UIPanel>();
		UIPanel p2 = arrowAnimation2.GetComponent<UIPanel>();
		
		p1.alpha = 1.0f;
		p2.alpha = 1.0f;

		while (arrowAnimation.isPlaying)
			yield return null;

		state = State.CLOSING;
		if (AudioManager.instance != null)
			AudioManager.instance.PlaySound("sfx_loading");
		arrowAnimation.Play("loading_arrow_up");
		arrowAnimation2.Play("loading_arrow_up");
		while (arrowAnimation.isPlaying)
			yield return null;
		
		state = State.STOPPED;
		DeviceOrientationManager.Instance.UnlockRotation();
		
		while (isLoadingLevel)
			yield return null;
		
		StartButtonAnimation();
		OnReadyDelegate();
	}
	
	void Update()
	{
		// Defaults to the current angle, so a flat device leaves the logo where it is.
		float goal = currentAngle;
		Vector3 acc = Input.acceleration;
		acc.Normalize();
		if ( Mathf.Abs(acc.z) < 0.9f )
		{
			acc.z = 0.0f;
			acc.Normalize();
			goal = 57.29578f * Mathf.Atan2(acc.y, acc.x) + 90.0f;
		}
		
		if ( state == State.INIT )
		{
			currentAngle = Mathf.SmoothDampAngle( currentAngle, goal, ref rotationSpeed, 0.5f);
			SetLogoRotation( Quaternion.Euler(0, 0, currentAngle));
		}
		else if ( state == State.WAITING_LANDSCAPE )
		{
			bool hasGoal = false;
			// Tilt within 15 degrees of the goal snaps to it; with goalAngle -90 and tilt -80,
			// DeltaAngle is 10, so goal becomes -90. The second check snaps near +90 in the same
			// way.
			if ( Mathf.Abs(Mathf.DeltaAngle(goalAngle, goal)) <= 15.0f )
			{
				goal = goalAngle;
				hasGoal = true;
			}
			if ( Mathf.Abs(Mathf.DeltaAngle(goalAngle + 180.0f, goal)) <= 15.0f )
			{
				goal = goalAngle + 180.0f;
				hasGoal = true;
			}
			currentAngle = Mathf.SmoothDampAngle( currentAngle, goal, ref rotationSpeed, 0.5f);
			// hasGoal is required, so an unsnapped tilt never closes; closing starts once the
			// smoothed angle is within 0.2 degrees.
			if ( hasGoal && Mathf.Abs(Mathf.DeltaAngle(goal, currentAngle)) <= 0.2f )
			{
				currentAngle = goal;
				state = State.CLOSING;
				hintRoot.Visible = false;
				StartCoroutine( PlayCloseAnimation() );
			}
			SetLogoRotation( Quaternion.Euler(0, 0, currentAngle));
		}
	}
	
	void SetLogoRotation(Quaternion q)
	{
		foreach (Transform t in rotatingTransforms)
		{
			t.rotation = q;
		}
	}
	
	public void ForceOrientationToAngle(float forcedAngle)
	{
		// Applies only once closing has begun; in INIT and WAITING_LANDSCAPE, Update sets the
		// rotation every frame and would overwrite this.
		if ( state == State.CLOSING || state == State.STOPPED)
			SetLogoRotation( Quaternion.Euler(0, 0, forcedAngle) );
	}

	public void StartButtonAnimation()
	{
		if (AudioManager.instance != null)
			AudioManager.instance.PlaySoundOnLoadSceneBoundary("sfx_loading_blink");

		buttonTween.enabled = true;
		// Reset before Play restarts the tween from its start on every call.
		buttonTween.Reset();
		buttonTween.Play(true);
	}

	/// <summary>
	/// LoadingScreen passes 0.2 when showing with the wait sequence, so the button stays dimmed
	/// until it blinks.
	/// </summary>
	public void StopButtonAnimation(float buttonAlpha = 1.0f)
	{
		buttonTween.Reset();
		// Disabling the tween keeps it from overwriting the alpha set below.
		buttonTween.enabled = false;
		UISprite spr = buttonTween.GetComponent<UISprite>();
		spr.alpha = buttonAlpha;
		spr.MarkAsChanged();
	}
}
