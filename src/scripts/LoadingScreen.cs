/*
 * Provides a single loading overlay that persists across scene loads: two panels slide from their
 * scene positions to y = 0 to cover the screen, a ring fills toward a completion value, and the
 * child LoadingLogo runs the arrow and button sequence. Awake keeps the first instance, destroys
 * duplicates and leaves the component disabled, so Update runs only after a show call. Once the
 * ring is nearly full, Update clears the logo's isLoadingLevel, which lets the logo finish and
 * call its ready callback. Each show or hide stores one pending callback in
 * AnimationEndedDelegate, so a later call replaces a callback that has not yet fired. Panel
 * rotation and scale follow the device orientation.
 */
using UnityEngine;
using System.Collections;

public class LoadingScreen : MonoBehaviour
{
	// =========================================================================
	public Transform panel;
	/// <summary>
	/// Length handed to TimeManager.AnimateValueRealTime for both the slide-in and the slide-out.
	/// </summary>
	public float animationDuration = 5.0f;

	public float AnimationDuration {
		get { return this.animationDuration; }
	}

	public Transform topPanel;
	public Transform bottomPanel;
	public GameObject SoftLoadingRoot;
	public GameObject quickLoadingRoot;	
	/// <summary>
	/// Captured in Awake from the panels' scene positions; the panels move between these values and
	/// 0.
	/// </summary>
	private float topOpenY = 0.0f;
	private float bottomOpenY = 0.0f;
	/// <summary>
	/// One-shot callback: AnimationEnded clears it after calling it.
	/// </summary>
	private System.Action AnimationEndedDelegate = null;
	public Animation InnerGearAnimation;
	public Collider inputMask;
	
	private static LoadingScreen singleton = null;
	private LoadingLogo loadingLogo;
	private RingFilled loadingRing;
	private float targetCompletion;
	private float fillSpeed;
	/// <summary>
	/// Gates both hide methods. The full show sets it only after its slide finishes, while the
	/// quick show sets it at once.
	/// </summary>
	private bool loadingScreenVisible;
	
	// =========================================================================
	void Awake()
	{
		if ( singleton == null )
		{
			singleton = this;
			DontDestroyOnLoad( gameObject );
			loadingScreenVisible = false;
			topOpenY = topPanel.localPosition.y;
			bottomOpenY = bottomPanel.localPosition.y;
			loadingLogo =this.GetComponentInChildren<LoadingLogo>();
			loadingLogo.isLoadingLevel = true;
			foreach(RingFilled r in this.GetComponentsInChildren<RingFilled>())
			{
				// The ring at local z 0 becomes the fill indicator; if several match, the last one
				// found wins.
				if ( r.transform.localPosition.z == 0 ) loadingRing = r;
			}
			targetCompletion = 0.0f;
			DeviceOrientationManager.Instance.OrientationChangedEventHandler += this.OnOrientationChanged;
			// Applies the current orientation right away, passing it as both source and target.
			OnOrientationChanged(DeviceOrientationManager.Instance.orientation, DeviceOrientationManager.Instance.orientation, false);
			inputMask.enabled = false;
			// Disabled so Update does not drive the ring until a show call enables it.
			enabled = false;
		}
		else if ( singleton != this)
		{
			// A second instance, for example from a reloaded scene, removes itself so only the
			// first survives.
			Destroy(gameObject);
		}
	}
	
	void Update()
	{
		// Eases toward the target with a 0.5 s smooth time; with a target of 1.0, fill reaching
		// 0.995 releases the logo's close sequence.
		loadingRing.fill = Mathf.SmoothDamp(loadingRing.fill, targetCompletion, ref fillSpeed, 0.5f);
		if ( loadingRing.fill >= 0.995f )
			loadingLogo.isLoadingLevel = false;
		loadingRing.UpdateMaterial();
	}

	void OnDestroy()
	{
		DeviceOrientationManager.Instance.OrientationChangedEventHandler -= this.OnOrientationChanged;
	}
	
	protected void AnimationEnded()
	{
		if ( AnimationEndedDelegate != null)
		{
			AnimationEndedDelegate();
			// Cleared after the call so the callback fires only once.
			AnimationEndedDelegate = null;
		}
	}
	
	public static LoadingScreen Instance()
	{
		return singleton;
	}

	public void ShowLoadingForLandscape(System.Action onEnded = null)
	{
		enabled = true;
		inputMask.enabled = true;
		loadingLogo.isLoadingLevel = true;
		SetCompletion(0.0f);
		switch ( DeviceOrientationManager.Instance.LastSupportedScreenOrientation )
		{
			case ScreenOrientation.LandscapeLeft:
			case ScreenOrientation.LandscapeRight:
				panel.localRotation =	Quaternion.Euler(0, 0, 90 );
				this.panel.localScale = Vector3.one;
				break;
			case ScreenOrientation.Portrait:
			case ScreenOrientation.PortraitUpsideDown:
				panel.localRotation =	Quaternion.identity;
				// Portrait shrinks the panel by the aspect ratio; an AspectRatio of 1.5 gives a
				// scale of about 0.667.
				this.panel.localScale = Vector3.one / DeviceOrientationManager.Instance.AspectRatio;		
				break;
		}
		// Without a Book instance, the landscape layout is forced regardless of the orientation
		// chosen above.
		if ( Book.Instance == null )
		{
			panel.localRotation =	Quaternion.Euler(0, 0, 90 );
			this.panel.localScale = Vector3.one;			
		}
		AnimationEndedDelegate = onEnded;
		StartCoroutine( PerformShowAnimation() );
	}

	public void ShowLoadingNoWait(System.Action onEnded = null)
	{
		enabled = true;
		inputMask.enabled = true;
		loadingLogo.isLoadingLevel = true;
		SetCompletion(0.0f);
		switch ( DeviceOrientationManager.Instance.LastSupportedScreenOrientation )
		{
			case ScreenOrientation.LandscapeLeft:
			case ScreenOrientation.LandscapeRight:
				// Unlike ShowLoadingForLandscape, this snaps the logo to the final orientation now
				// rather than waiting for the device to tilt.
				loadingLogo.ForceLockLadscape();
				panel.localRotation =	Quaternion.Euler(0, 0, 90 );
				this.panel.localScale = Vector3.one;
				break;
			case ScreenOrientation.Portrait:
			case ScreenOrientation.PortraitUpsideDown:
				loadingLogo.ForceLockPortrait();
				panel.localRotation =	Quaternion.identity;
				this.panel.localScale = Vector3.one / DeviceOrientationManager.Instance.AspectRatio;		
				break;
		}

		if ( Book.Instance == null )
		{
			panel.localRotation =	Quaternion.Euler(0, 0, 90 );
			this.panel.localScale = Vector3.one;			
		}
		AnimationEndedDelegate = onEnded;
		StartCoroutine( PerformShowAnimationNoWait() );
	}

	IEnumerator PerformShowAnimation()
	{
		loadingLogo.ResetArrows();
		loadingLogo.StopButtonAnimation(0.2f);
		SetCompletion(0.0f);
		loadingRing.fill = 0.0f;
		loadingRing.UpdateMaterial();	

		Vector3 topPos = topPanel.localPosition;
		Vector3 bottomPos = bottomPanel.localPosition;
		// Wait until animation is done
		yield return TimeManager.AnimateValueRealTime( this, this.AnimationDuration, 0.03f, false, delegate(float alpha)
		{
			// Y is openY*(1 - alpha): with topOpenY 400, alpha 0.25 gives 300 and alpha 1 gives 0.
			topPos.y = topOpenY*(1.0f-alpha);
			topPanel.localPosition = topPos;
			
			bottomPos.y = bottomOpenY*(1.0f-alpha);
			bottomPanel.localPosition = bottomPos;
		}, null );

		// Snaps to exactly 0 whatever value the last animation step left.
		topPos.y = 0.0f;
		topPanel.localPosition = topPos;

		bottomPos.y = 0.0f;
		bottomPanel.localPosition = bottomPos;

		AnimationEnded();
		// Set after the callback runs, so a HideLoading call made inside onEnded does nothing.
		loadingScreenVisible = true;
	}

	IEnumerator PerformShowAnimationNoWait()
	{
		loadingLogo.ResetArrows();
		loadingLogo.StopButtonAnimation();
		SetCompletion(0.0f);
		loadingRing.fill = 0.0f;
		loadingRing.UpdateMaterial();	

		Vector3 topPos = topPanel.localPosition;
		Vector3 bottomPos = bottomPanel.localPosition;
		float animationSpeedMultiplier = 1.0f;
		// Wait until animation is done
		yield return TimeManager.AnimateValueRealTime( this, this.animationDuration * animationSpeedMultiplier, 0.03f, false, delegate(float alpha)
		{
			topPos.y = topOpenY*(1.0f-alpha);
			topPanel.localPosition = topPos;
			
			bottomPos.y = bottomOpenY*(1.0f-alpha);
			bottomPanel.localPosition = bottomPos;
		}, null );

		topPos.y = 0.0f;
		topPanel.localPosition = topPos;
		
		bottomPos.y = 0.0f;
		bottomPanel.localPosition = bottomPos;

		AnimationEnded();
		loadingScreenVisible = true;
	}

	public void WaitForLandscape(System.Action onReady, System.Action onButtonPressed = null)
	{
		loadingLogo.WaitForLandscape(onReady, onButtonPressed);
	}
	
	public void ContinueWhenReady(System.Action onReady, System.Action onButtonPressed = null)
	{	
		loadingLogo.ContinueWhenReady(onReady, onButtonPressed);
	}
	
	public void HideLoading(System.Action onEnded = null)
	{
		// Does nothing while the screen is not visible, and onEnded is then never called.
		if ( loadingScreenVisible )
		{
			AnimationEndedDelegate = onEnded;
			StartCoroutine( PerformHideAnimation() );
		}
	}

	public void ShowQuickLoading(System.Action onEnded = null)
	{
		inputMask.enabled = true;
		loadingScreenVisible = true;
		enabled = true;
		AnimationEndedDelegate = onEnded;
		// With no quickLoadingRoot, the screen is marked visible but onEnded is never called.
		if ( quickLoadingRoot != null)
		{
			ContentAnimation ca = quickLoadingRoot.GetComponent<ContentAnimation>();
			ca.PlayAnimation("FadeIn",delegate(ContentAnimation cont){
				// Reads the field when the fade ends, so a later show or hide replaces this
				// callback; it is not cleared afterwards.
				if ( AnimationEndedDelegate != null) AnimationEndedDelegate();
			}, 0.0f, 1.0f);
		}
	}

	public void HideQuickLoading(System.Action onEnded = null)
	{
		if ( loadingScreenVisible )
		{
			AnimationEndedDelegate = onEnded;
			if ( quickLoadingRoot != null)
			{
				ContentAnimation ca = quickLoadingRoot.GetComponent<ContentAnimation>();
				ca.PlayAnimation("FadeOut",delegate(ContentAnimation cont){
					// The quick screen counts as hidden only when the fade-out completes.
					loadingScreenVisible = false;
					inputMask.enabled = false;
					enabled = false;
					if ( AnimationEndedDelegate != null) AnimationEndedDelegate();
				}, 0.0f, 1.0f);
			}
		}
	}

	IEnumerator PerformHideAnimation()
	{
		yield return null;
		loadingLogo.StopButtonAnimation();
		Vector3 topPos = topPanel.localPosition;
		Vector3 bottomPos = bottomPanel.localPosition;
		float animationSpeedMultiplier = 1.0f;
		yield return TimeManager.AnimateValueRealTime( this, this.animationDuration * animationSpeedMultiplier, 0.03f, false, delegate(float alpha)
		{
			// The reverse of the show slide: Y = openY*alpha, so the panels return to their scene
			// positions.
			topPos.y = topOpenY*alpha;
			topPanel.localPosition = topPos;

			bottomPos.y = bottomOpenY*alpha;
			bottomPanel.localPosition = bottomPos;
		}, null );
		
		topPos.y = topOpenY;
		topPanel.localPosition = topPos;

		bottomPos.y = bottomOpenY;
		bottomPanel.localPosition = bottomPos;
		// Visibility and the component are turned off before the callback, so the callback can
		// start a new show.
		loadingScreenVisible = false;
		enabled = false;
		AnimationEnded();
		inputMask.enabled = false;
	}
	
	public void SetCompletion(float completion)
	{
		// Only the target changes here; Update eases the ring toward it.
		this.targetCompletion = completion;
	}
	
	public void OnOrientationChanged( ScreenOrientation source, ScreenOrientation target, bool animated )
	{
		// Landscape rotates the panel 90 degrees at full scale with the logo at 0; portrait keeps
		// the panel unrotated, scales it by the aspect ratio and sets the logo to -90. The logo
		// applies these only while closing or stopped.
		if ( target.IsLandscape() )
		{
			panel.localRotation =	Quaternion.Euler(0, 0, 90 );
			this.panel.localScale = Vector3.one;
			loadingLogo.ForceOrientationToAngle(0.0f);
		}
		else
		{
			panel.localRotation =	Quaternion.identity;
			this.panel.localScale = Vector3.one / DeviceOrientationManager.Instance.AspectRatio;
			loadingLogo.ForceOrientationToAngle(-90.0f);
		}
	}
}
