/*
 * Runs the interactive page flip, each ProcessInput call handling one frame. The frame's input
 * comes either from the NGUI touch callbacks or from the AutoFlipManager. The flip then moves
 * through NONE, TRACKING (back page follows the touch), WAITING (window for a second tap) and
 * ENDING (animated settle) back to NONE. Starting a flip parents the current and neighbouring
 * pages under fixed root transforms; FinalizeFlip returns the current page to the front root and
 * detaches the rest. pageFlippedDelegate hears of start, completion and cancellation, and SetFlips
 * must run before input is processed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FlipManager {
	/// <summary>
	/// Smoothing time for SmoothDamp while the back page settles in the ENDING phase.
	/// </summary>
	private const float FLIP_ANIMATION_TIME = 0.2f;
	
	public struct InputData {
		public Vector3 firstTouchPosition;
		public int touchCount;
		public TouchPhase firstTouchPhase;

		public bool isTouchInWorldSpace;
		public bool ignoreFlipsEnabled;

		public static Vector3 previousMousePosition = -Vector3.one;
	};
	
	private enum FlipPhase {
		NONE,
		TRACKING,
		WAITING,
		ENDING
	}

	private PageFlippedDelegate pageFlippedDelegate;
	private Flip[] flips;
	private Camera pageCamera;
	private Transform pageCameraTransform;
	private AutoFlipManager autoFlipManager;
	private FlipPhase phase;
	private Flip currentFlip;
	private Transform page1FrontRoot;
	private Transform page1BackRoot;
	private Transform page2FrontRoot;
	private Transform page1Mask;
	private Transform page1MaskPivot;
	private Transform pageGradient;
	private DynamicGradientMask[] dynamicGradientMasks;
	private float animationSpeed;
	private float animationProgress;
	private bool completeFlip;
	private Vector2 animationTarget;
	private Vector2 animationStart;
	/// <summary>
	/// Time.time when the current flip started, compared with doubleClickTimeout to decide whether
	/// a release opens the second-tap window.
	/// </summary>
	private float flipStartTime;
	/// <summary>
	/// Release position kept during WAITING so the settle animation can start there if no second
	/// tap arrives.
	/// </summary>
	private Vector3 oldTouchPositionWorld;
	/// <summary>
	/// inputData is the snapshot ProcessInput acts on this frame; currentInputData collects
	/// callback or auto-flip input and is copied into it by UpdateInputData.
	/// </summary>
	private InputData inputData;
	private InputData currentInputData;
	private float doubleClickTimeout;
	private float doubleClickSoundFlipEndDelay;

	private float flipHintTimeoutFirstPage;
	private float flipHintTimeoutNotFirstPage;
	private float flipHintTimer;
	private bool flipHintEnabled;
	/// <summary>
	/// Nesting count: each LockFlipHint needs a matching UnlockFlipHint, and hints launch only
	/// while it is zero.
	/// </summary>
	private int flipLockCount;
	/// <summary>
	/// When true, the next flip start skips its start sound and clears the flag.
	/// </summary>
	private bool flipSoundDisabled;

	protected Transform emptyLeftPage;
	protected Transform emptyLeftPageFiller;
	/// <summary>
	/// Act each empty-left-page container was last built for; None forces a rebuild.
	/// </summary>
	private LWApplication.Act currentEmptyLeftPageAct;
	private LWApplication.Act currentEmptyLeftPageFillerAct;

	public PageFlippedDelegate PageFlippedDelegate {
		set { pageFlippedDelegate = value; }
	}

	public FlipManager(Transform pagesRoot, Camera pageCam) {
		autoFlipManager = new AutoFlipManager();
		phase = FlipPhase.NONE;
		currentFlip = null;

		// These children must exist under pagesRoot; a missing PageMask makes the next line throw.
		page1Mask = pagesRoot.FindChild("Page1MaskRoot/PageMask");
		page1MaskPivot = page1Mask.FindChild("Pivot");
		pageGradient = page1Mask.FindChild("Gradient");
		page1FrontRoot = pagesRoot.FindChild("Page1FrontRoot");
		page1BackRoot = pagesRoot.FindChild("Page1BackRoot");
		page2FrontRoot = pagesRoot.FindChild("Page2FrontRoot");

		dynamicGradientMasks = pagesRoot.FindChild("BarsRoot").GetComponentsInChildren<DynamicGradientMask>();
		pageCamera = pageCam;
		pageCameraTransform = pageCamera.transform;

		Registry settings = LWApplication.GetInstance().Settings;
		doubleClickTimeout = settings.GetFloat("Book/PageFlip/Timeout", 0f);
		doubleClickSoundFlipEndDelay = settings.GetFloat("Book/PageFlip/SoundFlipEndDelay", 0f);

		// Puts the start far enough in the past that no second-tap window is open at launch. For
		// example, a timeout of 0.3 gives -0.4, so at Time.time 0 the difference 0.4 exceeds 0.3.
		flipStartTime = -doubleClickTimeout - 0.1f;

		flipHintTimeoutFirstPage = settings.GetFloat("Book/FlipHintTimeout/FirstPage", 0f);
		flipHintTimeoutNotFirstPage = settings.GetFloat("Book/FlipHintTimeout/NotFirstPage", 0f);
		flipHintTimer = 0;
		flipHintEnabled = false;
		flipLockCount = 0;

		emptyLeftPage = GameObject.Find("EmptyLeftPageRoot").transform;
		emptyLeftPageFiller = GameObject.Find("EmptyLeftPageFillerRoot").transform;

		currentEmptyLeftPageAct = LWApplication.Act.None;
		currentEmptyLeftPageFillerAct = LWApplication.Act.None;

		// Both containers are built here, because the None acts set above force the first rebuild.
		CheckEmptyLeftPageLayout();
		CheckEmptyLeftPageFillerLayout();
	}
	
	public void SetFlips(Flip[] fs) {
		flips = fs;
		foreach (Flip flip in flips) {
			flip.SetBackPageData(page1BackRoot, page1Mask, page1MaskPivot, pageGradient);
		}
	}

	
	private void CheckEmptyLeftPageLayout(){
		LWApplication app = LWApplication.GetInstance();
		// Rebuilds when the act changed or nothing was built; if the current act itself is None,
		// every call rebuilds.
		if( ( currentEmptyLeftPageAct != app.GetCurrentAct() ) || ( currentEmptyLeftPageAct == LWApplication.Act.None ) ){
			UpdateEmptyLeftPage( emptyLeftPage );
			currentEmptyLeftPageAct = app.GetCurrentAct();
		}
	}

	private void CheckEmptyLeftPageFillerLayout(){
		LWApplication app = LWApplication.GetInstance();
		if( ( currentEmptyLeftPageFillerAct != app.GetCurrentAct() ) || ( currentEmptyLeftPageFillerAct == LWApplication.Act.None ) ){
			UpdateEmptyLeftPage( emptyLeftPageFiller );
			currentEmptyLeftPageFillerAct = app.GetCurrentAct();
		}
	}

	private void UpdateEmptyLeftPage( Transform pageParent ){
		Transform oldTransform = pageParent.FindChild ("EmptyLeftPage_Instance");
		if( oldTransform != null ){
			// Detaching first takes the old instance out from under pageParent right away, since
			// Object.Destroy only removes it at the end of the frame.
			oldTransform.parent = null;
			UnityEngine.Object.Destroy( oldTransform.gameObject );
		}
			
		GameObject pagePrefab = BookResourceManager.GetPagePrefab( PageTypeEnum.EmptyLeft );
		Transform emptyLeftPageInstance = (GameObject.Instantiate( pagePrefab ) as GameObject).transform;
		emptyLeftPageInstance.gameObject.name = "EmptyLeftPage_Instance";
		emptyLeftPageInstance.parent = pageParent;
		// The copy takes the container's layer so the same camera renders it.
		emptyLeftPageInstance.gameObject.SetLayerRecursively( pageParent.gameObject.layer );
		emptyLeftPageInstance.localPosition = Vector3.zero;
		emptyLeftPageInstance.localRotation = Quaternion.identity;
		emptyLeftPageInstance.localScale = Vector3.one;
		// Toggling the object off and on re-runs OnDisable and OnEnable on its components after
		// the reparenting.
		emptyLeftPageInstance.gameObject.SetActive( false );
		emptyLeftPageInstance.gameObject.SetActive( true );
	}

	public void SetFirstPage(Transform page) {
		SetPage(page1FrontRoot, page, "Page1Front");
	}

	/// <summary>
	/// The idle timer restarts only on an off-to-on change, so re-enabling an enabled hint keeps
	/// its progress.
	/// </summary>
	public void SetFlipHintEnabled(bool flag) {
		if (flag && !flipHintEnabled) {
			flipHintTimer = 0;
		}
		flipHintEnabled = flag;
	}

	public void LockFlipHint() {
		flipLockCount++;
	}
	
	public void UnlockFlipHint() {
		flipLockCount--;
		// Extra unlocks are clamped to 0 with a warning, so the count never goes negative.
		if (flipLockCount < 0) {
			Log.LogWarning("Trying to unlock flip hint but it was already unlocked!");
			flipLockCount = 0;
		}
	}

	public bool IsFlipHintLocked() {
		return flipLockCount > 0;
	}

	public AutoFlip GetCurrentAutoFlip() {
		return autoFlipManager.GetCurrentAutoFlip();
	}
	
	/// <summary>
	/// The phase blocks below run in sequence on the same frame. A flip can start and place its
	/// back page at once, and a second tap both enters ENDING and takes its first animation step.
	/// </summary>
	public void ProcessInput(PageManager pageManager) {
		if (pageManager == null) {
			return;
		}

		if (flipHintEnabled) {
			// The timer grows only while both a current and next page exist, no flip runs and
			// nothing is touched; any other frame resets it to 0 through the negative sentinel.
			float increment = -1.0f;
			if (pageManager.CurrentPage != null && pageManager.NextPage != null && phase == FlipPhase.NONE && inputData.touchCount == 0) {
				increment = Time.deltaTime;
			}

			flipHintTimer = (increment >= 0) ? flipHintTimer+increment : 0;

			if (flipHintTimer >= GetFlipHintTimeout(pageManager)) {
				// The timer resets even when a hint is blocked by a lock or a running auto flip.
				// For example, with a 5 s timeout a blocked hint next fires after another 5 idle
				// seconds.
				if (!autoFlipManager.IsAutoFlipActive() && flipLockCount == 0) {
					autoFlipManager.SetAutoFlip(new FlipHint(flips), null);
					// Suppresses the start sound of the hint flip on every page except the title
					// page.
					flipSoundDisabled = (pageManager.CurrentPage.tag != "TitlePage");
				}
				flipHintTimer = 0;
			}
		}

		// Must run before the phase checks so they all see this frame's input.
		UpdateInputData();

		if (phase == FlipPhase.NONE) {
			// Only a touch that begins on a flip activation area can start a flip; if
			// InitializeFlip returns false the phase stays NONE.
			if (inputData.touchCount > 0 && inputData.firstTouchPhase == TouchPhase.Began) {
				Vector3 pos = AdjustTouchPosition(inputData.firstTouchPosition, inputData.isTouchInWorldSpace);
				Transform activatedFlipArea = Raycast(pos);
				if (InitializeFlip(pageManager, activatedFlipArea, inputData.ignoreFlipsEnabled)) {
					flipStartTime = Time.time;
					phase = FlipPhase.TRACKING;
					NGUITools.Broadcast("Refresh");
					// pageFlippedDelegate has to be assigned before a flip can start, since it is
					// invoked without a null check.
					pageFlippedDelegate(Flip.FlipState.STARTED, currentFlip.type);
					if (!flipSoundDisabled) {
						AudioManager.instance.PlaySound("sfx_page_flip_start");
					} else {
						flipSoundDisabled = false;
					}
				}
			}
		}
		
		if (phase == FlipPhase.TRACKING) {
			if (inputData.firstTouchPhase != TouchPhase.Ended && inputData.firstTouchPhase != TouchPhase.Canceled) {
				Vector3 touchPositionWorld = AdjustTouchPosition(inputData.firstTouchPosition, inputData.isTouchInWorldSpace);
				PlaceBackPage(touchPositionWorld);
			}
		}
		
		if (phase == FlipPhase.TRACKING) {
			if (inputData.firstTouchPhase == TouchPhase.Ended || inputData.firstTouchPhase == TouchPhase.Canceled) {
				// Example with a 0.3 s timeout: a flip started at 10.0 and released at 10.2 goes
				// to WAITING, and a tap at 10.25 completes it. A release at 10.5 settles right
				// away by the threshold check.
				if (autoFlipManager.IsAutoFlipActive() || Time.time - flipStartTime <= doubleClickTimeout) {
					phase = FlipPhase.WAITING;
					oldTouchPositionWorld = AdjustTouchPosition(inputData.firstTouchPosition, inputData.isTouchInWorldSpace);
				} else {
					Vector3 touchPositionWorld = AdjustTouchPosition(inputData.firstTouchPosition, inputData.isTouchInWorldSpace);
					GotoEnding(touchPositionWorld);
				}
			}
		}
		
		if (phase == FlipPhase.WAITING) {
			// Auto flips wait with no time limit for their second press. A real touch waits only
			// until doubleClickTimeout after the start, then settles from the stored release
			// point.
			if (autoFlipManager.IsAutoFlipActive() || Time.time - flipStartTime <= doubleClickTimeout) {
				if (inputData.touchCount > 0 && inputData.firstTouchPhase == TouchPhase.Began) {
					Vector3 touchPositionWorld = AdjustTouchPosition(inputData.firstTouchPosition, inputData.isTouchInWorldSpace);
					GotoEnding(touchPositionWorld, true);
				}
			}
			else {
				Vector3 touchPositionWorld = oldTouchPositionWorld;
				GotoEnding(touchPositionWorld);
			}
		}
		
		if (phase == FlipPhase.ENDING) {
			// Progress eases toward 1; past 0.99 it snaps to 1 and the flip is finalized instead
			// of placed.
			animationProgress = Mathf.SmoothDamp(animationProgress, 1, ref animationSpeed, FLIP_ANIMATION_TIME);
			if (animationProgress > 0.99f) {
				animationProgress = 1;
				FinalizeFlip(pageManager, completeFlip);
			}
			else {
				// animationStart and animationTarget are Vector2, so the back page is placed with
				// z 0 during the settle.
				Vector2 position = Vector2.Lerp(animationStart, animationTarget, animationProgress);
				PlaceBackPage(position);
			}
		}
	}

	/// <summary>
	/// Auto flips start only from NONE. The onEnded callback runs from FinalizeFlip when the flip
	/// finishes, and SetAutoFlip still throws if a hint is already running.
	/// </summary>
	public void FullFlip(PageManager pageManager, Flip.FlipType flipType, Action onEnded) {
		if (phase == FlipPhase.NONE) {
			autoFlipManager.SetAutoFlip(new FullFlip(flipType, flips), onEnded);
		} else {
			throw new Exception(String.Format("Cannot start auto flip while in flip phase {0}", phase.ToString()));
		}
	}

	
	public void RefreshPage(Transform page, string layerName) {
		page.gameObject.SetLayerRecursively(LayerMask.NameToLayer(layerName));
	}
	
	/// <summary>
	/// Pages tagged TitlePage use the first-page timeout; every other page uses the other one.
	/// </summary>
	private float GetFlipHintTimeout(PageManager p){
		if (p.CurrentPage.tag == "TitlePage") {
			return flipHintTimeoutFirstPage;
		} else {
			return flipHintTimeoutNotFirstPage;
		}
	}
	
	private void PlaceBackPage(Vector3 touchPositionWorld) {
		currentFlip.PlaceBackPage(touchPositionWorld);
		// Every gradient mask bar adapts after each back-page move so it follows the new page
		// shape.
		foreach (DynamicGradientMask maskBar in dynamicGradientMasks) {
			maskBar.AdaptMask();
		}
	}

	/// <summary>
	/// Clears whatever page the root holds, then reparents with an identity local transform so the
	/// page sits exactly on the root.
	/// </summary>
	private void SetPage(Transform pageRoot, Transform page, string layerName) {
		UnsetPage(pageRoot);
		page.parent = pageRoot;
		page.gameObject.SetLayerRecursively(LayerMask.NameToLayer(layerName));
		page.localScale = Vector3.one;
		page.localPosition = Vector3.zero;
		page.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// An empty root is left alone, a single page is detached to the scene root with layer 0, and
	/// more than one page throws with all their names.
	/// </summary>
	private void UnsetPage(Transform pageRoot) {
		Page[] childrenPages = pageRoot.GetComponentsInChildren<Page>();
		if (childrenPages.Length == 1) {
			Transform page = childrenPages[0].transform;
			page.gameObject.SetLayerRecursively(0);
			page.parent = null;
		} else if (childrenPages.Length > 1) {
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0} has too many children:", pageRoot.name));
			foreach (var p in childrenPages) {
				sb.Append(" " + p.name);
			}
			throw new Exception(sb.ToString());
		}
	}

	/// <summary>
	/// World-space input keeps x and y and takes the camera's z; screen input is converted at the
	/// near clip plane. Either way the ray starts on the camera side of the pages.
	/// </summary>
	private Vector3 AdjustTouchPosition(Vector3 originalPos, bool isInWorldSpace) {
		if (isInWorldSpace) {
			return new Vector3(originalPos.x, originalPos.y, pageCamera.transform.position.z);
		} else {
			return pageCamera.ScreenToWorldPoint(new Vector3(originalPos.x, originalPos.y, pageCamera.nearClipPlane));
		}
	}

	/// <summary>
	/// Casts along the camera's forward axis against the FlipActivationArea layer only, with no
	/// distance limit. The hit collider's transform is matched against each flip's activationArea.
	/// </summary>
	private Transform Raycast(Vector3 positionWorld) {
		Vector3 fwdWorld = pageCameraTransform.forward;
		Ray ray = new Ray(positionWorld, fwdWorld);
		RaycastHit hit;
		int layerMask = 1 << LayerMask.NameToLayer("FlipActivationArea");
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask)) {
			return hit.collider.gameObject.transform;
		}
		return null;
	}


	private bool InitializeFlip(PageManager pageManager, Transform activatedFlipArea, bool ignoreFlipsEnabled) {
		CheckEmptyLeftPageLayout();

		bool pageSet = false;

		// Auto flips pass ignoreFlipsEnabled on their first press, so they bypass the bookstand's
		// FlipsEnabled switch.
		if (ignoreFlipsEnabled || BookstandFsm.Instance.FlipsEnabled) {
			if (activatedFlipArea != null) {
				currentFlip = null;
				foreach (Flip flip in flips) {
					if (flip.activationArea == activatedFlipArea) {
						currentFlip = flip;
						break;
					}
				}
				if (currentFlip == null) {
					throw new Exception("Unknown flip area: " + activatedFlipArea.name);
				}

				// Backward flips show previous over current and animate the previous page; forward
				// flips show current over next and animate the next page. With no page in that
				// direction nothing is set and false is returned.
				switch (currentFlip.type) {
				case Flip.FlipType.BACKWARD_BOTTOM:
				case Flip.FlipType.BACKWARD_CENTER:
				case Flip.FlipType.BACKWARD_TOP:
					if ( pageManager.PreviousPage != null ) {
						BookstandFsm.Instance.OnEvent( s => s.OnFocusChange(BookstandFsm.FocusType.Book) );
						SetPage(page1FrontRoot, pageManager.PreviousPage, "Page1Front");
						SetPage(page2FrontRoot, pageManager.CurrentPage, "Page2");
						StartFullPageImageAnimation(page1FrontRoot.GetComponentInChildren<Page>());
						pageSet = true;
					}
					break;
				case Flip.FlipType.FORWARD_BOTTOM:
				case Flip.FlipType.FORWARD_CENTER:
				case Flip.FlipType.FORWARD_TOP:
					if ( pageManager.NextPage != null ) {
						BookstandFsm.Instance.OnEvent( s => s.OnFocusChange(BookstandFsm.FocusType.Book) );
						SetPage(page1FrontRoot, pageManager.CurrentPage, "Page1Front");
						SetPage(page2FrontRoot, pageManager.NextPage, "Page2");
						StartFullPageImageAnimation(page2FrontRoot.GetComponentInChildren<Page>());
						pageSet = true;
					}
					break;
				default:
					throw new Exception("Unknown flip type: " + currentFlip.type);
				}
			}
		}

		if (pageSet) {
			// The back of the turning page always shows pageManager.EmptyLeftPage, and the mask
			// that clips it is switched on.
			SetPage(page1BackRoot, pageManager.EmptyLeftPage, "Page1Back");
			page1Mask.gameObject.SetActive(true);
		}

		return pageSet;
	}

	/// <summary>
	/// Completed flips settle on target, cancelled ones on start. Center flips use the pivots' mid
	/// height: near y 2 and far y -2 give y 0.
	/// </summary>
	private Vector2 GetAnimationTarget(bool flipCompleted) {
		Vector2 target;
		if (flipCompleted) {
			target = currentFlip.target.position;
		} else {
			target = currentFlip.start.position;
		}
		if (currentFlip.type == Flip.FlipType.FORWARD_CENTER || currentFlip.type == Flip.FlipType.BACKWARD_CENTER) {
			float y = (currentFlip.nearPivot.position.y + currentFlip.farPivot.position.y) * 0.5f;
			target.y = y;
		}
		return target;
	}

	private void FinalizeFlip(PageManager pageManager, bool flipCompleted) {
		CheckEmptyLeftPageFillerLayout();

		// The phase returns to NONE before the delegate runs, so the delegate can already start
		// another flip.
		phase = FlipPhase.NONE;
		if (flipCompleted) {
			pageFlippedDelegate(Flip.FlipState.COMPLETED, currentFlip.type );
		} else {
			pageFlippedDelegate(Flip.FlipState.CANCELLED, currentFlip.type );
		}

		// Resets the full-page animation on the page that left view. A completed backward flip
		// resets the old current page on page2 and a cancelled one the previous page on page1;
		// forward flips reverse this.
		switch (currentFlip.type) {
		case Flip.FlipType.BACKWARD_BOTTOM:
		case Flip.FlipType.BACKWARD_CENTER:
		case Flip.FlipType.BACKWARD_TOP:
			if (flipCompleted) {
				ResetFullPageImageAnimation(page2FrontRoot.GetComponentInChildren<Page>());
			} else {
				ResetFullPageImageAnimation(page1FrontRoot.GetComponentInChildren<Page>());
			}
			break;
		case Flip.FlipType.FORWARD_BOTTOM:
		case Flip.FlipType.FORWARD_CENTER:
		case Flip.FlipType.FORWARD_TOP:
			if (flipCompleted) {
				ResetFullPageImageAnimation(page1FrontRoot.GetComponentInChildren<Page>());
			} else {
				ResetFullPageImageAnimation(page2FrontRoot.GetComponentInChildren<Page>());
			}
			break;
		}
		// Uses pageManager.CurrentPage as it stands after the delegate above has run.
		SetPage(page1FrontRoot, pageManager.CurrentPage, "Page1Front");
		UnsetPage(page2FrontRoot);
		UnsetPage(page1BackRoot);
		page1Mask.gameObject.SetActive(false);

		// The auto flip's callback runs last, once all page roots are restored.
		autoFlipManager.CallEndDelegate();
	}
	
	/// <summary>
	/// While true, OnFullPageSingleAnimationEnded returns without restarting any animation.
	/// </summary>
	private bool stopFullPageIdleAnimation = false;

	/// <summary>
	/// For each ContentAnimation under contents tagged FullPageImage, the current animation stops.
	/// FullPageIdle is played with a completion callback where it exists, otherwise FullPage.
	/// </summary>
	private void StartFullPageImageAnimation( Page page ) {
		List < Transform > FullPageImageContents = page.GetContentsWithTag( "FullPageImage" );
		foreach(var FullPageImageContent in FullPageImageContents) {
			ContentAnimation[] animations = FullPageImageContent.GetComponentsInChildren<ContentAnimation>();
			
			foreach( var animation in animations ) {
				animation.StopCurrentAnimation();
				if (animation.HasAnimation("FullPageIdle")) {
					animation.PlayAnimation("FullPageIdle", OnFullPageSingleAnimationEnded);
				} else {
					animation.PlayAnimation("FullPage");
				}
			}
		}
	}
	
	/// <summary>
	/// Only idle completions are handled. The owning Page is found by walking up from the caller
	/// itself, and the method throws if no ancestor has one.
	/// </summary>
	private void OnFullPageSingleAnimationEnded(ContentAnimation caller) {
		if (caller.LastPlayedAnimationKey == "FullPageIdle") {
			Page callerPage = null;
			Transform currentTransform = caller.transform;
			while (callerPage == null) {
				callerPage = currentTransform.GetComponent<Page>();
				currentTransform = currentTransform.parent;
				if (callerPage == null && currentTransform == null) {
					throw new Exception("A full page image ContentAnimation has no parent page!");
				}
			}
			if (stopFullPageIdleAnimation) {
				return;
			}
			FullPageImageContent fullpageImageContent = 
				page1FrontRoot.GetComponentInChildren<FullPageImageContent>();
			// The intro sequence FullPageNonLoop then FullPageLoop plays only for the page on
			// page1FrontRoot while no flip runs, and only if the image content is not playing or
			// must start before the blot. In every other case the idle loops again.
			if (callerPage == page1FrontRoot.GetComponentInChildren<Page>()) {
				if (phase == FlipPhase.NONE) {
					if (fullpageImageContent.IsPlaying() == false ||
						fullpageImageContent.introShouldStartBeforeBlot == true) {
						caller.PlayAnimation(new string[]{"FullPageNonLoop", "FullPageLoop"});
					} else {
						caller.PlayAnimation("FullPageIdle", OnFullPageSingleAnimationEnded);
					}
				} else {
					caller.PlayAnimation("FullPageIdle", OnFullPageSingleAnimationEnded);
				}
			} else {
				caller.PlayAnimation("FullPageIdle", OnFullPageSingleAnimationEnded);
			}
		}
	}
	
	private void ResetFullPageImageAnimation( Page page ) {
		// The flag stays raised across the stop and play calls below so idle callbacks do not
		// restart the loop.
		stopFullPageIdleAnimation = true;
		List < Transform > FullPageImageContents = page.GetContentsWithTag( "FullPageImage" );
		foreach(var FullPageImageContent in FullPageImageContents) {
			ContentAnimation[] animations = FullPageImageContent.GetComponentsInChildren<ContentAnimation>();
			
			foreach( var animation in animations ) {
				animation.StopCurrentAnimation();
				animation.PlayAnimation("FullPage");
				animation.StopCurrentAnimation(0f);
			}
		}
		stopFullPageIdleAnimation = false;
	}


	/// <summary>
	/// Speed and progress restart at 0 so each settle eases in from the release point.
	/// </summary>
	private void GotoEnding(Vector3 touchPositionWorld, bool doubleClick = false) {
		phase = FlipPhase.ENDING;
		animationSpeed = 0.0f;
		animationStart = touchPositionWorld;
		animationProgress = 0;
		// A double click always completes and plays the end sound after the configured delay;
		// otherwise the flip's threshold decides, and the end sound plays only on completion.
		if (doubleClick) {
			completeFlip = true;
			AudioManager.instance.PlaySound("sfx_page_flip_end", doubleClickSoundFlipEndDelay);
		} else {
			completeFlip = currentFlip.CheckFlipThreshold(animationStart);
			if (completeFlip) {
				AudioManager.instance.PlaySound("sfx_page_flip_end");
			}
		}
		animationTarget = GetAnimationTarget(completeFlip);
	}

	private void UpdateInputData() {
		// An active auto flip overwrites the collected touch input every frame.
		if (autoFlipManager.IsAutoFlipActive()) {
			currentInputData = autoFlipManager.GetNextInputData();
		}
		
		inputData = currentInputData;
		
		if (currentInputData.firstTouchPhase == TouchPhase.Ended || currentInputData.firstTouchPhase == TouchPhase.Canceled) {
			// if a flip has already been started, do not pass Ended or Canceled events to the FlipManager
			// this fixes multi-touch flips that have the second finger removed before the first
			currentInputData = new InputData();
		}
	}

	/// <summary>
	/// UICamera.lastTouchPosition is in screen space, since isTouchInWorldSpace stays false for
	/// callback input. Only the first touch sets Began and the position.
	/// </summary>
	public void OnFlipTouchBegin() {
		currentInputData.touchCount++;
		if (currentInputData.touchCount == 1) {
			currentInputData.firstTouchPhase = TouchPhase.Began;
			currentInputData.firstTouchPosition = UICamera.lastTouchPosition;
		}
	}

	public void OnFlipDrag(Vector2 delta) {
		// Every drag event increments touchCount, so any drag keeps it above zero until the next
		// reset.
		currentInputData.touchCount++;
		currentInputData.firstTouchPhase = TouchPhase.Moved;
		currentInputData.firstTouchPosition = UICamera.lastTouchPosition;
	}
	
	public void OnFlipTouchEnd() {
		// Ensures an Ended touch counts as a touch; UpdateInputData delivers it for one frame and
		// then clears the input.
		if (currentInputData.touchCount == 0) {
			currentInputData.touchCount++;
		}
		currentInputData.firstTouchPhase = TouchPhase.Ended;
		currentInputData.firstTouchPosition = UICamera.lastTouchPosition;
	}
}
