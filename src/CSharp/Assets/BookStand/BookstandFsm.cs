/*
 * Runs the bookstand screen as a state machine that decides which input layers are live, where the
 * camera sits, and how the GUI is laid out for book or scroll focus, portrait or landscape, and
 * fullscreen GUI, popups or book loading. Each state is one shared instance, built in Awake, that
 * reads and writes fields on its owner. States move by throwing LWChangeStateException, and
 * ChangeStateBasedOnFocus maps the current orientation and focus to the matching steady state.
 * Orientation changes and camera-animation ends come in from outside and are forwarded to the
 * current state through OnEvent. The same object also loads and positions popups, posts to
 * Facebook, and hands off to the combat or minigame scenes.
 */
using UnityEngine;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;

public class BookstandFsm : LWActorFSMGeneric<BookstandFsm.BookstandState>
{
	/// <summary>
	/// What the stand is focused on; Book counts as book focus, the three Scroll values count as
	/// scroll focus, and Unknown counts as neither.
	/// </summary>
	public enum FocusType
	{
		Unknown,
		Book,
		Scroll,
		ScrollModal,
		ScrollExclusive
	}

	/// <summary>
	/// Base state that handles focus bookkeeping and gives every other event a default response;
	/// most defaults do nothing, so a state only reacts to the events it overrides.
	/// </summary>
	public class BookstandState : LWActorState
	{
		protected BookstandFsm owner;

		public BookstandState(BookstandFsm owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Records the new focus and runs the side effects of crossing between book and scroll. For
		/// example, Book to ScrollModal disables the flip hint, calls Scroll.FocusGained and points
		/// the portrait target at the scroll page. Scroll to ScrollModal crosses nothing, so only
		/// the focus and portrait target are set. Any focus that is not Book, Unknown included,
		/// selects the scroll page target.
		/// </summary>
		public virtual void OnFocusChange(FocusType targetFocus)
		{
			// Setting the same focus again returns before any side effect, so overriding states
			// see their own checks run against an unchanged focus.
			if (owner.currentFocus == targetFocus)
			{
				return;
			}

			FocusType oldFocus = owner.currentFocus;
			owner.currentFocus = targetFocus;

			if (IsBookFocus(targetFocus) && IsScrollFocus(oldFocus))
			{
				Book.Instance.SetFlipHintEnabled(true);
				Scroll.Instance.FocusLost();
			}

			if (IsScrollFocus(targetFocus) && IsBookFocus(oldFocus))
			{
				Book.Instance.SetFlipHintEnabled(false);
				Scroll.Instance.FocusGained();
			}

			// Subclasses call this base first and only then decide their transition, so by the
			// time FocusChangeAnimation.OnEnter runs, currentPortraitTarget already names the page
			// to animate to.
			if (IsBookFocus(targetFocus))
			{
				owner.currentPortraitTarget = owner.bookPageTarget;
			}
			else
			{
				owner.currentPortraitTarget = owner.scrollPageTarget;
			}
		}

		public virtual void OnCameraControllerEndedAnimation()
		{
		}

		public virtual void OnGuiShown()
		{
		}

		public virtual void OnGuiHidden()
		{
		}

		/// <summary>
		/// States that do not handle popups only log here, which covers transient states such as
		/// FocusChangeAnimation and AdaptOrientation, and a second popup arriving while ModalPopup
		/// is current.
		/// </summary>
		public virtual void OnPopupShown()
		{
			Log.LogWarning("BookstandFsm.OnPopupShown() was called, but the current state ({0}) cannot deal with it.", this);
		}

		public virtual void OnPopupHidden()
		{
		}

		public virtual void OnBookLoadingShown()
		{
		}

		public virtual void OnBookLoadingHidden()
		{
		}

		public virtual void OnOrientationChanged()
		{
		}
	}

	/// <summary>
	/// Initializing state of the state machine.
	/// </summary>
	public class Init : BookstandState
	{
		public Init(BookstandFsm owner) : base(owner)
		{
		}
	}

	/// <summary>
	/// Base of the steady states: reacts to fullscreen GUI, popups and book loading,
	/// and runs the action queued to be called when stable.
	/// </summary>
	public class StableState : BookstandState
	{
		/// <summary>
		/// Only states derived from this class react to fullscreen GUI, popups and book loading, so
		/// these events are ignored while the camera is animating between focuses or orientations.
		/// </summary>
		public StableState(BookstandFsm owner) : base(owner)
		{
		}

		public override void OnGuiShown()
		{
			throw new LWChangeStateException(FULLSCREEN_GUI);
		}

		public override void OnPopupShown()
		{
			throw new LWChangeStateException(MODAL_POPUP);
		}

		public override void OnBookLoadingShown()
		{
			throw new LWChangeStateException(BOOK_LOADING);
		}

		/// <summary>
		/// Runs the pending action from CallWhenStable once, on the first update spent in any
		/// stable state.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();

			if (owner.actionToCallWhenStable != null)
			{
				Action action = owner.actionToCallWhenStable;
				// The field is cleared before the call, so the action may queue another action
				// through CallWhenStable without tripping its overwrite check, and an action that
				// throws is not run again.
				owner.actionToCallWhenStable = null;
				action();
			}
		}
	}

	/// <summary>
	/// State used whilst focusing on the book page, in portrait mode.
	/// </summary>
	public class BookPortrait : StableState
	{
		public BookPortrait(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Portrait book view: page flips and the book page take input, and the scroll camera is
		/// switched off.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = true;
			owner.BookGuiEnabled = true;
			owner.BookPageGuiEnabled = true;
			owner.ScrollPageGuiEnabled = false;
		}

		/// <summary>
		/// Leaving the book for any scroll focus goes through the camera animation. Book to Book
		/// returns early in the base, so no transition happens.
		/// </summary>
		public override void OnFocusChange(FocusType targetFocus)
		{
			base.OnFocusChange(targetFocus);

			// switch to another state since we changed front
			if (owner.IsFocusedOnScroll())
			{
				throw new LWChangeStateException(FOCUS_CHANGE_ANIMATION);
			}
		}
	}

	/// <summary>
	/// State used whilst focusing on the scroll page, in portrait mode.
	/// </summary>
	public class ScrollPortrait : StableState
	{
		public ScrollPortrait(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Portrait scroll view: flips and book page input are off, and the scroll camera and main
		/// GUI are on.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = false;
			owner.BookGuiEnabled = true;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = true;
		}

		/// <summary>
		/// Mirrors BookPortrait: only a move back to Book focus starts the animation, while changes
		/// among the scroll focuses stay in this state.
		/// </summary>
		public override void OnFocusChange(FocusType targetFocus)
		{
			base.OnFocusChange(targetFocus);

			// switch to another state since we changed front
			if (owner.IsFocusedOnBook())
			{
				throw new LWChangeStateException(FOCUS_CHANGE_ANIMATION);
			}
		}
	}

	/// <summary>
	/// Intermediate state used while switching between focus on the book or the scroll portrait.
	/// Used to address behavior for input.
	/// </summary>
	public class FocusChangeAnimation : BookstandState
	{
		public FocusChangeAnimation(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Turns every input path off for the length of the camera move, so nothing can be touched
		/// until OnCameraControllerEndedAnimation picks the next state.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = false;
			owner.BookGuiEnabled = false;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = false;

			BookCameraController cameraController = BookCameraController.Instance;
			// Starting a second camera animation on top of a running one is treated as an error
			// rather than queued.
			if (cameraController.IsAnimating)
				throw new Exception("BookCameraController is already animating!");

			// The one-second zoom coroutine matches the one-second AnimationDuration set below, so
			// the zoom and the pan run together.
			owner.StartCoroutine(ZoomCameraDuringFocusChange(1.0f));
			BookGuiManager.Instance.Hide();

			// Reads the target that the base OnFocusChange set just before the transition was
			// thrown.
			Vector2 targetPosition = (Vector2)owner.currentPortraitTarget.transform.position;
			cameraController.AnimatePosition(targetPosition);
			cameraController.AnimationDuration = 1.0f;
			cameraController.StartAnimation(owner.OnCameraControllerEndedAnimation);
		}

		/// <summary>
		/// Called when the camera reaches the new page. It re-lays the GUI for the new center, then
		/// throws the transition to the steady state for the current focus.
		/// </summary>
		public override void OnCameraControllerEndedAnimation()
		{
			owner.PlaceBookGui();

			// When the portrait view has come back to the book, the scroll's pending animations
			// are skipped, since the scroll is no longer on screen.
			if (DeviceOrientationManager.Instance.isPortrait && owner.CurrentFocus == FocusType.Book)
			{
				Scroll.Instance.SkipAnimations();
			}

			owner.ChangeStateBasedOnFocus();
		}

		/// <summary>
		/// Scales the camera size from its value at the start by 1 plus 0.2 times the curve value
		/// divided by animationTime. With animationTime 1 and a curve value of 0.5, the factor is
		/// 1.1. The loop ends once the elapsed deltaTime adds up to animationTime and leaves Size
		/// at the last factor it applied; the coroutine does not set Size back itself.
		/// </summary>
		IEnumerator ZoomCameraDuringFocusChange(float animationTime)
		{
			BookCameraController cameraController = BookCameraController.Instance;
			float baseSize = cameraController.Size;
			float remainingTime = animationTime;
			while (remainingTime > 0)
			{
				remainingTime -= Time.deltaTime;
				float zoomFactor = 1.0f + 0.20f * (owner.zoomAnimationCurve.Evaluate(animationTime - remainingTime) / animationTime);
				cameraController.Size = baseSize * zoomFactor;
				yield return null;
			}
		}
	}

	/// <summary>
	/// State used while in landscape mode and no modal popups, normal mode.
	/// </summary>
	public class LandscapeNormal : StableState
	{
		public LandscapeNormal(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Landscape normal mode shows both pages, so flips, the book page and the scroll page all
		/// take input together.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = true;
			owner.BookGuiEnabled = true;
			owner.BookPageGuiEnabled = true;
			owner.ScrollPageGuiEnabled = true;
		}

		/// <summary>
		/// In landscape there is no camera move between focuses, so the new steady state is picked
		/// straight away; for example, Book to Scroll maps back to LANDSCAPE_NORMAL.
		/// </summary>
		public override void OnFocusChange(FocusType targetFocus)
		{
			base.OnFocusChange(targetFocus);

			owner.ChangeStateBasedOnFocus();
		}
	}

	/// <summary>
	/// State used while in landscape mode and no modal popups, scroll in modal.
	/// </summary>
	public class LandscapeScrollModal : StableState
	{
		public LandscapeScrollModal(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Scroll-modal landscape keeps flips and the main GUI but blocks taps on the book page, so
		/// only the scroll takes page input.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = true;
			owner.BookGuiEnabled = true;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = true;
		}

		public override void OnFocusChange(FocusType targetFocus)
		{
			base.OnFocusChange(targetFocus);

			owner.ChangeStateBasedOnFocus();
		}
	}

	/// <summary>
	/// State used while in landscape mode and no modal popups, scroll exclusive mode.
	/// </summary>
	public class LandscapeScrollExclusive : StableState
	{
		public LandscapeScrollExclusive(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Scroll-exclusive landscape turns off the book's flips and the main GUI, leaving the
		/// scroll page as the only input target.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = false;
			owner.BookGuiEnabled = false;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = true;
		}

		public override void OnFocusChange(FocusType targetFocus)
		{
			base.OnFocusChange(targetFocus);

			owner.ChangeStateBasedOnFocus();
		}
	}

	/// <summary>
	/// State used whilst changing the orientation of the device.
	/// </summary>
	public class AdaptOrientation : BookstandState
	{
		public AdaptOrientation(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Uses sourceOrientation and targetOrientation, which OnOrientationChanged stores before
		/// the transition; all input stays off until the animation ends.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = false;
			owner.BookGuiEnabled = false;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = false;

			//
			// Landscape <--> Landscape; Portrait <--> Portrait
			//
			if (owner.targetOrientation.IsLandscape() == owner.sourceOrientation.IsLandscape())
			{
				BookGuiManager.Instance.Hide();
				owner.OnCameraControllerEndedAnimation();
				return;
			}

			// The camera is reset before any new values are set, so the values below start from
			// the controller's reset state.
			BookCameraController cameraController = BookCameraController.Instance;
			cameraController.Reset();

			//
			// Portrait <--> Landscape
			//
			if (owner.targetOrientation.IsLandscape())
			{
				// Portrait => Landscape
				Vector2 targetPosition = (Vector2)owner.bothPagesTarget.position;
				float desiredSize = owner.GetDesiredCameraSize(true);
				// Dividing Size by the aspect ratio before animating gives the animation a start
				// value in the new frame. For example, a size of 6 with an aspect ratio of 1.5
				// starts at 4 and animates to the landscape size.
				if (owner.sourceOrientation.IsPortrait())
				{
					cameraController.AnimatePosition(targetPosition);
					cameraController.Size /= DeviceOrientationManager.Instance.AspectRatio;
					cameraController.AnimateSize(desiredSize);
				}
				// Source not portrait: place directly
				else
				{
					cameraController.Position = targetPosition;
					cameraController.Size = desiredSize;
				}
			}
			else
			{
				// Portrait <= Landscape
				Vector2 targetPosition = (Vector2)owner.currentPortraitTarget.position;
				float desiredSize = owner.GetDesiredCameraSize(false);
				if (owner.sourceOrientation.IsLandscape())
				{
					cameraController.AnimatePosition(targetPosition);
					// Mirror of the landscape case: multiplying by the aspect ratio sets the start
					// value, and the camera then animates to the portrait size.
					cameraController.Size *= DeviceOrientationManager.Instance.AspectRatio;
					cameraController.AnimateSize(desiredSize);
				}
				// Source not landscape: place directly
				else
				{
					cameraController.Position = targetPosition;
					cameraController.Size = desiredSize;
				}
			}

			// Mathf.DeltaAngle gives the shortest signed difference between the two angles, in the
			// range -180 to 180. The camera starts rotated by that amount and animates back to 0,
			// so the turn follows the shortest way around. For example, angles 0 and 270 give -90.
			cameraController.ZRotation = Mathf.DeltaAngle(
				owner.sourceOrientation.Angle(),
				owner.targetOrientation.Angle());
			cameraController.AnimateRotation(0);

			// The end callback routes through the owner to the current state, which is this one;
			// its handler re-lays the GUI and moves to the focus-based state.
			cameraController.StartAnimation(owner.OnCameraControllerEndedAnimation);
			BookGuiManager.Instance.Hide();
		}

		public override void OnCameraControllerEndedAnimation()
		{
			owner.PlaceBookGui();
			owner.ChangeStateBasedOnFocus();
		}
	}

	/// <summary>
	/// State used whilst showing some fullscreen GUI (ex: main menu).
	/// </summary>
	public class FullscreenGui : BookstandState
	{
		public FullscreenGui(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// The main GUI stays enabled because the fullscreen menu lives on it, while both pages and
		/// flips are blocked underneath; PlaceBookGui centers the panels for the current
		/// orientation.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = false;
			owner.BookGuiEnabled = true;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = false;

			owner.PlaceBookGui();
		}

		public override void OnExit()
		{
		}

		/// <summary>
		/// Only hides the book GUI here; the camera adaptation itself follows through the
		/// ADAPT_ORIENTATION transition that OnOrientationChanged makes next.
		/// </summary>
		public override void OnOrientationChanged()
		{
			// Manages DPad visibility
			BookGuiManager.Instance.Hide();
		}

		/// <summary>
		/// Closing the fullscreen GUI returns to the steady state for the current orientation and
		/// focus.
		/// </summary>
		public override void OnGuiHidden()
		{
			owner.ChangeStateBasedOnFocus();
		}

		public override void OnPopupShown()
		{
			throw new LWChangeStateException(MODAL_POPUP);
		}

		/// <summary>
		/// Checks book focus and portrait orientation before the base changes the focus, so the
		/// check sees the focus as it was. A move from book to scroll in portrait then needs the
		/// camera animation, while any other change stays in this state.
		/// </summary>
		public override void OnFocusChange(FocusType targetFocus)
		{
			// If transitioning from a landscape GUI to a portrait GUI, focused on the book
			// then we shouldn't do any references to the scroll since it might've not been
			// placed so far.
			bool isLandscapeToPortrait = owner.IsFocusedOnBook() && DeviceOrientationManager.Instance.isPortrait;
			base.OnFocusChange(targetFocus);

			// switch to another state since we changed front
			if (isLandscapeToPortrait && owner.IsFocusedOnScroll())
			{
				throw new LWChangeStateException(FOCUS_CHANGE_ANIMATION);
			}
		}
	}

	/// <summary>
	/// State used whilst showing a modal popup.
	/// </summary>
	public class ModalPopup : BookstandState
	{
		public ModalPopup(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// Only the main GUI stays live, so the popup can take input while the pages and flips are
		/// blocked.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = false;
			owner.BookGuiEnabled = true;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = false;

			// LockFlipHint here pairs with UnlockFlipHint in OnExit, so the hint is released by
			// whichever transition leaves this state.
			Book.Instance.LockFlipHint();
		}

		public override void OnExit()
		{
			Book.Instance.UnlockFlipHint();
		}

		/// <summary>
		/// Returns to the steady state that matches the current orientation and focus; the focus
		/// was left unchanged while the popup was up.
		/// </summary>
		public override void OnPopupHidden()
		{
			owner.ChangeStateBasedOnFocus();
		}
	}

	/// <summary>
	/// State used whilst showing the loading screen for a book.
	/// </summary>
	public class BookLoading : BookstandState
	{
		public BookLoading(BookstandFsm owner) : base(owner)
		{
		}

		/// <summary>
		/// All input is off while the loading screen is shown, and this state waits only for
		/// OnBookLoadingHidden.
		/// </summary>
		public override void OnEnter()
		{
			owner.FlipsEnabled = false;
			owner.BookGuiEnabled = false;
			owner.BookPageGuiEnabled = false;
			owner.ScrollPageGuiEnabled = false;
		}

		public override void OnBookLoadingHidden()
		{
			owner.ChangeStateBasedOnFocus();
		}
	}

	/// <summary>
	/// Custom delegate class. Overrides PopupControllerDismissed to support onYes, onNo and onBack.
	/// </summary>
	private class SimplePopupDelegate : IPopupControllerDelegate
	{
		/// <summary>
		/// Any of the three actions may be null; a null action means that button does nothing when
		/// the popup is dismissed.
		/// </summary>
		private System.Action yesAction;
		private System.Action noAction;
		private System.Action backAction;

		public SimplePopupDelegate(System.Action onYes, System.Action onNo, System.Action onBack)
		{
			this.yesAction = onYes;
			this.noAction = onNo;
			this.backAction = onBack;
		}

		public void PopupControllerWillAppear(PopupController controller)
		{}

		public void PopupControllerDidAppear(PopupController controller)
		{}

		// ReSharper disable once RedundantNameQualifier - Yikes, can't do without it...
		public bool PopupControllerButtonPressed(PopupController popupController, PopupController.StandardButton button)
		{
			return true;
		}

		public void PopupControllerWillDisappear(PopupController popupController)
		{}

		// ReSharper disable once RedundantNameQualifier - Yikes, can't do without it...
		public void PopupControllerDismissed(PopupController popupController, PopupController.StandardButton button, object extraInfo)
		{
			if (button == PopupController.StandardButton.Yes)
			{
				if (this.yesAction != null)
					this.yesAction();
			}
			else if (button == PopupController.StandardButton.No)
			{
				if (this.noAction != null)
					this.noAction();
			}
			else if (button == PopupController.StandardButton.Back)
			{
				if (this.backAction != null)
					this.backAction();
			}
			else
			{
				throw new System.Exception(string.Format("Unknown button type: {0}", button.ToString()));
			}
		}
	}

	// Singleton support
	private static BookstandState INIT = null;
	/// <summary>
	/// Shared state instances, built in Awake with this object as their owner; identity checks such
	/// as IsPopupOpen compare against these references.
	/// </summary>
	private static BookstandState BOOK_PORTRAIT = null;
	private static BookstandState SCROLL_PORTRAIT = null;
	private static BookstandState FOCUS_CHANGE_ANIMATION = null;
	private static BookstandState LANDSCAPE_NORMAL = null;
	private static BookstandState LANDSCAPE_SCROLL_MODAL = null;
	private static BookstandState LANDSCAPE_SCROLL_EXCLUSIVE = null;
	private static BookstandState ADAPT_ORIENTATION = null;
	private static BookstandState FULLSCREEN_GUI = null;
	private static BookstandState MODAL_POPUP = null;
	private static BookstandState BOOK_LOADING = null;

	private static BookstandFsm instance = null;
	public static BookstandFsm Instance
	{
		get { return instance; }
	}

	public Camera GuiCamera
	{
		get { return guiCamera; }
	}

	/// <summary>
	/// World anchors for the camera: the book page and scroll page frame the portrait view, and
	/// bothPagesTarget frames landscape.
	/// </summary>
	public Transform bookPageTarget;
	public Transform scrollPageTarget;
	public Transform bothPagesTarget;

	/// <summary>
	/// The curve to use during zoom in focus change transitions.
	/// </summary>
	public AnimationCurve zoomAnimationCurve;

	private int disableInputCount = 0;
	/// <summary>
	/// The page that portrait mode frames; kept in step with currentFocus by
	/// BookstandState.OnFocusChange.
	/// </summary>
	private Transform currentPortraitTarget;
	private FocusType currentFocus = FocusType.Book;
	private Camera guiCamera;
	private UICamera guiUiCamera;
	private UICamera page1UiCamera;
	private UICamera page2UiCamera;
	/// <summary>
	/// Saved by OnOrientationChanged for AdaptOrientation.OnEnter to read, so they only hold
	/// meaning during an animated orientation change.
	/// </summary>
	private ScreenOrientation sourceOrientation;
	private ScreenOrientation targetOrientation;
	/// <summary>
	/// Camera sizes worked out once in Start from the aspect ratio and returned by
	/// GetDesiredCameraSize.
	/// </summary>
	private float portraitCameraSize;
	private float landscapeCameraSize;
	/// <summary>
	/// At most one pending action; set by CallWhenStable and cleared by StableState.OnUpdate before
	/// it runs.
	/// </summary>
	protected Action actionToCallWhenStable;

	/// <summary>
	/// Enforces a single live instance: a second one throws here, and OnDestroy clears the static
	/// so a later scene can create another.
	/// </summary>
	void Awake()
	{
		if (instance != null)
		{
			throw new Exception(
				string.Format(
					"An object of type {0} already exists: {1}",
					GetType().ToString(),
					instance.name));
		}

		instance = this;

		// just in case it wasn't hidden... (has happened before...)
		if (LoadingScreen.Instance() != null)
			LoadingScreen.Instance().HideLoading();

		// Every state is created with this object as its owner, so each field it reads or writes
		// belongs to this instance.
		INIT = new Init(this);
		BOOK_PORTRAIT = new BookPortrait(this);
		SCROLL_PORTRAIT = new ScrollPortrait(this);
		FOCUS_CHANGE_ANIMATION = new FocusChangeAnimation(this);
		LANDSCAPE_NORMAL = new LandscapeNormal(this);
		LANDSCAPE_SCROLL_MODAL = new LandscapeScrollModal(this);
		LANDSCAPE_SCROLL_EXCLUSIVE = new LandscapeScrollExclusive(this);
		ADAPT_ORIENTATION = new AdaptOrientation(this);
		FULLSCREEN_GUI = new FullscreenGui(this);
		MODAL_POPUP = new ModalPopup(this);
		BOOK_LOADING = new BookLoading(this);

		// The camera child objects are found by name, so the CamerasRoot, GuiCamera, Page1Camera
		// and Page2Camera children must be present in the hierarchy.
		Transform cameras = transform.FindChild("CamerasRoot");
		guiCamera = cameras.FindChild("GuiCamera").camera;
		guiUiCamera = guiCamera.GetComponent<UICamera>();
		page1UiCamera = cameras.FindChild("Page1Camera").GetComponent<UICamera>();
		page2UiCamera = cameras.FindChild("Page2Camera").GetComponent<UICamera>();

		currentPortraitTarget = bookPageTarget;
		currentFocus = FocusType.Book;
	}

	/// <summary>
	/// Order matters here: camera sizes must be set before SetOrientationAndAspect reads them, and
	/// the state machine must have a state before PlaceBookGui and any later event.
	/// </summary>
	void Start()
	{
		float aspectRatio = DeviceOrientationManager.Instance.AspectRatio;

		// Fits the configured landscape area inside the screen: start from its height, and if the
		// width that gives is too narrow, size from its width instead. For example, an area of 20
		// by 10 with an aspect ratio of 1.5 gives a width of 15, below 20, so size becomes 13.33
		// and the stored camera size is half of that, 6.67.
		float size = this.LandscapeSize.y;
		float width = size * aspectRatio; // N / aspectRatio = height, size = height
		if (width < this.LandscapeSize.x)
		{
			size = this.LandscapeSize.x / aspectRatio;
		}
		this.landscapeCameraSize = size * 0.5f;

		// Same fit for one page in portrait, with the aspect ratio applied the other way round. A
		// page of 8 by 12 at 1.5 gives a width of 8, not below 8, so the size stays 12 and is
		// stored as 6; at ratio 2 the width is 6, so size becomes 16 and is stored as 8.
		size = Page.LocalPageSize.y;
		width = size / aspectRatio; // N / aspectRatio = height, size = height
		if (width < Page.LocalPageSize.x)
		{
			size = Page.LocalPageSize.x * aspectRatio;
		}
		this.portraitCameraSize = size * 0.5f;

		SetOrientationAndAspect(DeviceOrientationManager.Instance.orientation);

		// ChangeStateBasedOnFocus signals by throwing and no event dispatch is running here, so
		// the exception is caught and applied with StateTransition.
		InitialTransition(INIT);
		try
		{
			ChangeStateBasedOnFocus();
		}
		catch (LWChangeStateException e)
		{
			StateTransition(e.GetNextState());
		}
		this.PlaceBookGui();

		Achievements.LoginAndSynchronize(!AndroidPlayServicesManager.IsFirstTimeLaunched());

		// Achievements are updated from saved movie flags, so players who watched those movies
		// before the achievements existed still get them.
		Registry prefs = LWApplication.GetInstance().UserPrefs;
		if (prefs.GetBool("SeenMovie/mv_outro_act_01", false))
		{
			Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.003", false);
		}

		if (prefs.GetBool("SeenMovie/mv_outro_act_04", false))
		{
			Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.067", false);
		}

		LWApplication app = LWApplication.GetInstance();

		if (!app.HasUnlockedCodexEntry("BorderRangers"))
			app.UnlockCodexEntry("BorderRangers");

		if (!app.HasUnlockedCodexEntry("GeneralHistory"))
			app.UnlockCodexEntry("GeneralHistory");

		if (!app.HasUnlockedCodexEntry("RecentHistory"))
			app.UnlockCodexEntry("RecentHistory");

		if (!app.HasUnlockedCodexEntry("GodKai"))
			app.UnlockCodexEntry("GodKai");

		if (!app.HasUnlockedCodexEntry("Sommerswerd"))
			app.UnlockCodexEntry("Sommerswerd");

		// Facebook
		FacebookCombo.init();

		// Will listen for EventHandler OnFacebookLoginFailed only
		FacebookManager.loginFailedEvent += this.OnFacebookLoginFailed;
		FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.SSOWithFallback);

		// Listen to orientation changes
		DeviceOrientationManager.Instance.OrientationChangedEventHandler += this.OnOrientationChanged;
		// The direction is normalized before it is sent to shaders, so only its angle matters: 0.2
		// across to 1 up.
		Vector4 axis = new Vector4(0.2f, 1.0f, 0, 0);
		Shader.SetGlobalVector("TEXT_APPEAR_DIRECTION", axis.normalized);
	}

	/// <summary>
	/// Posting is deferred until the player taps the bookmark's Facebook button, and the lambda
	/// keeps msgId for that later call.
	/// </summary>
	public void PostFacebookMessage(int msgId)
	{
		BookmarkController.Instance.ShowFacebookButton(() => DoPostFacebookMessage(msgId));
	}

	private void OnFacebookLoginFailed(P31Error error)
	{
		// Analytics events pass key/value pairs as one flat array, here msgId "login" and the
		// error message.
		Flurry.LogEvent("FACEBOOK_POST_FAILED", new[] { "msgId", "login", "error", error.message });

		// [LocalizationTag("FACEBOOK_ERROR_MESSAGE", @{
		//		en = #""The operation could not be completed. Error message is \"{0}\"."#;
		//  })]
		string localized = GUILocalization.Instance.Localize(
			"FACEBOOK_ERROR_MESSAGE",
			"The operation could not be completed. Error message is \"{0}\".");
		this.ShowSimplePopup(
			PopupType.InfoPopup,
			"Facebook",
			string.Format(localized, error.message));
	}

	/// <summary>
	/// Builds the localization keys from msgId padded to three digits, so 7 reads
	/// FACEBOOK_MSG007_TITLE. A missing key falls back to an empty string.
	/// </summary>
	public void DoPostFacebookMessage(int msgId)
	{
		// [LocalizationTag("FACEBOOK_COMMON_LINKNAME", @{
		//		en = #""Write Your Story: Jan Example's Lone Wolf"#;
		//  })]
		string linkName = GUILocalization.Instance.Localize("FACEBOOK_COMMON_LINKNAME", "Write Your Story: Jan Example's Lone Wolf");

		// [LocalizationTag("FACEBOOK_MSG0xx_TITLE", @{
		//		en = #""Share story message ID: xx""#;
		//  })]
		string title = GUILocalization.Instance.Localize(string.Format("FACEBOOK_MSG{0:D3}_TITLE", msgId), string.Empty);

		// [LocalizationTag("FACEBOOK_MSG0xx_TEXT", @{
		//		en = #""When you sit down and eat, pay heed to what is before you.""#;
		//  })]
		string text = GUILocalization.Instance.Localize(string.Format("FACEBOOK_MSG{0:D3}_TEXT", msgId), string.Empty);

		// The Back action stays null, so backing out closes the popup without posting or logging.
		ShowSimplePopup(
			PopupType.FacebookPopup,
			title,
			text,
			// Yes : does the job
			() =>
			{
				// The post waits until the button has been hidden. The callback's msg is empty on
				// success and holds the error text on failure.
				Action doPostAction = () => Facebook.instance.postMessageWithLink(
					title + "\n" + text,
					"http://www.facebook.com/appcenter/YOUR_FACEBOOK_APP_ID",
					linkName,
					(msg, data) =>
					{
						if (string.IsNullOrEmpty(msg))
						{
							Flurry.LogEvent("FACEBOOK_POST_SUCCESS", new[] { "msgId", msgId.ToString() });
						}
						else
						{
							Flurry.LogEvent("FACEBOOK_POST_FAILED", new[] { "msgId", msgId.ToString(), "error", msg });

							// [LocalizationTag("FACEBOOK_ERROR_MESSAGE", @{
							//		en = #""The operation could not be completed. Error message is \"{0}\"."#;
							//  })]
							string localized = GUILocalization.Instance.Localize(
								"FACEBOOK_ERROR_MESSAGE",
								"The operation could not be completed. Error message is \"{0}\".");
							this.ShowSimplePopup(
								PopupType.InfoPopup,
								"Facebook",
								string.Format(localized, msg));
						}
					});

				BookmarkController.Instance.HideFacebookButton();
				doPostAction();
			},
			// No : log the cancellation
			() =>
			{
				Flurry.LogEvent("FACEBOOK_POST_CANCELED", new[] { "msgId", msgId.ToString() });
			});
	}

	/// <summary>
	/// Unsubscribing matters because both event sources outlive this object; clearing instance lets
	/// a later Awake pass its duplicate check.
	/// </summary>
	void OnDestroy()
	{
		FacebookManager.loginFailedEvent -= this.OnFacebookLoginFailed;

		// Stop listening to orientation changes
		DeviceOrientationManager.Instance.OrientationChangedEventHandler -= this.OnOrientationChanged;
		instance = null;
	}

	/// <summary>
	/// The point views and popups center on: the focused page in portrait, and the middle of both
	/// pages in landscape.
	/// </summary>
	public Vector3 CurrentCenterPosition
	{
		get
		{
			return DeviceOrientationManager.Instance.isPortrait
				? currentPortraitTarget.position
				: bothPagesTarget.position;
		}
	}

	/// <summary>
	/// Places the camera at once, with no animation, for the given orientation, using the sizes
	/// from Start.
	/// </summary>
	private void SetOrientationAndAspect(ScreenOrientation orientation)
	{
		BookCameraController bookCameraController = BookCameraController.Instance;
		bookCameraController.Reset();

		// fix orientation
		if (orientation.IsPortrait())
		{
			bookCameraController.Position = (Vector2)currentPortraitTarget.position;
			bookCameraController.Size = GetDesiredCameraSize(false);
		}
		else
		{
			bookCameraController.Position = (Vector2)bothPagesTarget.position;
			bookCameraController.Size = GetDesiredCameraSize(true);
		}
	}

	/// <summary>
	/// For an animated change, the orientations are stored and the current state is told first, so
	/// FullscreenGui can hide its GUI. The transition to AdaptOrientation then reads them in its
	/// OnEnter. A change without animation only re-places the camera and keeps the state.
	/// </summary>
	public void OnOrientationChanged(ScreenOrientation fromOrientation, ScreenOrientation toOrientation, bool animated)
	{
		if (animated)
		{
			// fix orientation
			this.sourceOrientation = fromOrientation;
			this.targetOrientation = toOrientation;

			OnEvent((BookstandState state) => state.OnOrientationChanged());
			StateTransition(ADAPT_ORIENTATION);
		}
		else
		{
			SetOrientationAndAspect(toOrientation);
		}
	}

	private static bool IsBookFocus(FocusType focus)
	{
		return focus.Equals(FocusType.Book);
	}

	private static bool IsScrollFocus(FocusType focus)
	{
		return focus.Equals(FocusType.Scroll)
			|| focus.Equals(FocusType.ScrollModal)
			|| focus.Equals(FocusType.ScrollExclusive);
	}

	public bool IsFocusedOnBook()
	{
		return IsBookFocus(this.CurrentFocus);
	}

	public bool IsFocusedOnScroll()
	{
		return IsScrollFocus(this.CurrentFocus);
	}

	/// <summary>
	/// True only while the shared MODAL_POPUP instance is the current state.
	/// </summary>
	public bool IsPopupOpen()
	{
		return currentState == MODAL_POPUP;
	}

	/// <summary>
	/// Saves a temporary checkpoint unless play started from the cheats page, then loads the combat
	/// scene named in settings; an empty name is used when the setting is missing.
	/// </summary>
	private void TransitionToCombat()
	{
		LWApplication app = LWApplication.GetInstance();
		if (!app.FromCheatsPage)
		{
			app.CurrentGame.SaveTempCheckpoint();
		}
		Application.LoadLevelAsync(LWApplication.GetInstance().Settings.GetString("Book/BookToCombatScene", string.Empty));
	}

	/// <summary>
	/// The story state is updated before the scene switch. Only the ShiantiCube minigame writes a
	/// temporary checkpoint, so the player comes back to its start.
	/// </summary>
	private void TransitionToMinigame()
	{
		LWApplication app = LWApplication.GetInstance();
		if (!app.FromCheatsPage)
		{
			Book.Instance.UpdateStoryState();

			// Once it's over, this shouldn't be a temp save since the player will be forced to replay the minigame
			if (app.CurrentGame.CurrentMinigameSession.type == StorySchema.MinigameType.ShiantiCube)
			{
				app.CurrentGame.SaveTempCheckpoint();
			}
		}

		Application.LoadLevelAsync(LWApplication.GetInstance().Settings.GetString("Book/BookToMinigameScene", string.Empty));
	}

	private void ScrollInputEnabled(bool _value)
	{
		this.ScrollPageGuiEnabled = _value;
	}

	private void BookInputEnabled(bool _value)
	{
		this.BookPageGuiEnabled = _value;
		this.BookGuiEnabled = _value;
		this.FlipsEnabled = _value;
	}

	/// <summary>
	/// Read from settings each time it is used; a missing setting gives a zero vector, which makes
	/// the landscape camera size zero in Start.
	/// </summary>
	private Vector2 LandscapeSize
	{
		get
		{
			string key = string.Format("Bookstand/LandscapeSize");
			return LWApplication.GetInstance().Settings.GetVector2(key, default(Vector2));
		}
	}

	public FocusType CurrentFocus
	{
		get { return currentFocus; }
	}

	/// <summary>
	/// Flips are one layer bit in the page-1 camera's event mask, so turning them on or off leaves
	/// the book page bits on that same camera alone.
	/// </summary>
	public bool FlipsEnabled
	{
		get
		{
			int mask = 1 << LayerMask.NameToLayer("FlipActivationArea");
			return (page1UiCamera.eventReceiverMask & mask) != 0;
		}

		set
		{
			int mask = 1 << LayerMask.NameToLayer("FlipActivationArea");
			if (value)
			{
				page1UiCamera.eventReceiverMask |= (LayerMask)mask;
			}
			else
			{
				page1UiCamera.eventReceiverMask &= ~(LayerMask)mask;
			}
		}
	}

	public bool BookGuiEnabled
	{
		// Turns the whole GUI camera's UI input on or off rather than a layer.
		get { return guiUiCamera.enabled; }
		set { guiUiCamera.enabled = value; }
	}

	/// <summary>
	/// Controls both page-1 layers together. The getter is true when either layer bit is set, so it
	/// reads true even when only one bit is set.
	/// </summary>
	public bool BookPageGuiEnabled
	{
		get
		{
			int mask = 1 << LayerMask.NameToLayer("Page1Front");
			mask |= 1 << LayerMask.NameToLayer("Page1Back");
			return (page1UiCamera.eventReceiverMask & mask) != 0;
		}

		set
		{
			int mask = 1 << LayerMask.NameToLayer("Page1Front");
			mask |= 1 << LayerMask.NameToLayer("Page1Back");
			if (value)
			{
				page1UiCamera.eventReceiverMask |= (LayerMask)mask;
			}
			else
			{
				page1UiCamera.eventReceiverMask &= ~(LayerMask)mask;
			}
		}
	}

	protected bool ScrollPageGuiEnabled
	{
		// The scroll page has its own camera, so its input is switched by enabling the whole
		// camera.
		get { return page2UiCamera.enabled; }
		set { page2UiCamera.enabled = value; }
	}

	public void EnableMultiTouchOnScrollCamera(bool enable = true)
	{
		page2UiCamera.allowMultiTouch = enable;
	}

	/// <summary>
	/// Never returns normally for a known focus: it throws the steady state for the orientation.
	/// Unknown matches no case, so the call returns and the state stays as it is.
	/// </summary>
	private void ChangeStateBasedOnFocus()
	{
		// In landscape both pages are visible, so Book and Scroll share the normal state and only
		// the modal and exclusive scroll focuses get their own states.
		if (DeviceOrientationManager.Instance.isLandscape)
		{
			switch (this.CurrentFocus)
			{
				case FocusType.Book:
				case FocusType.Scroll:
					throw new LWChangeStateException(LANDSCAPE_NORMAL);

				case FocusType.ScrollModal:
					throw new LWChangeStateException(LANDSCAPE_SCROLL_MODAL);

				case FocusType.ScrollExclusive:
					throw new LWChangeStateException(LANDSCAPE_SCROLL_EXCLUSIVE);
			}
		}
		else
		{
			switch (this.CurrentFocus)
			{
				case FocusType.Book:
					throw new LWChangeStateException(BOOK_PORTRAIT);

				case FocusType.Scroll:
				case FocusType.ScrollModal:
				case FocusType.ScrollExclusive:
					throw new LWChangeStateException(SCROLL_PORTRAIT);
			}
		}
	}

	/// <summary>
	/// Centers the GUI panels on the current view's x, then puts the top and bottom locators at
	/// plus and minus the GUI camera's orthographic size in world y. With a size of 5 they sit at y
	/// 5 and y -5.
	/// </summary>
	protected void PlaceBookGui()
	{
		Transform panelsRoot = BookGuiManager.Instance.panelsRoot;
		Vector3 position = panelsRoot.position;
		position.x = this.CurrentCenterPosition.x;
		panelsRoot.position = position;

		Transform top = panelsRoot.FindChild("TopVisibleLocator");
		Transform bottom = panelsRoot.FindChild("BottomVisibleLocator");
		float orthoSize = guiCamera.orthographicSize;
		position = top.position;
		position.y = orthoSize;
		top.position = position;
		position = bottom.position;
		position.y = -orthoSize;
		bottom.position = position;
	}

	public void StartCombat()
	{
		// Two guests are handed out, one per call below, to match the count given to the
		// Rendezvous, which also gets the scene transition as its action.
		Rendezvous rendezvous = new Rendezvous(2, this.TransitionToCombat);

		AudioManager.instance.StopMusic(rendezvous.Guest("StopMusic"));
		LoadingScreen.Instance().ShowLoadingForLandscape(rendezvous.Guest("ShowLoadingForLandscape"));
	}

	public void StartMinigame()
	{
		Rendezvous rendezvous = new Rendezvous(2, this.TransitionToMinigame);

		AudioManager.instance.StopMusic(rendezvous.Guest("StopMusic"));
		LoadingScreen.Instance().ShowLoadingForLandscape(rendezvous.Guest("ShowLoadingForLandscape"));
	}

	public float GetDesiredCameraSize(bool isLandscape)
	{
		return isLandscape ? landscapeCameraSize : portraitCameraSize;
	}

	/// <summary>
	/// Only one action can be pending; a second call before the first has run throws rather than
	/// replacing it.
	/// </summary>
	public void CallWhenStable(Action a)
	{
		if (actionToCallWhenStable != null)
		{
			throw new Exception("Cannot overwrite action to call when stable!");
		}

		actionToCallWhenStable = a;
	}

	/// <summary>
	/// Passed to BookCameraController.StartAnimation as its completion callback. Only
	/// FocusChangeAnimation and AdaptOrientation override the state handler, so other states ignore
	/// it.
	/// </summary>
	public void OnCameraControllerEndedAnimation()
	{
		OnEvent((BookstandState state) => state.OnCameraControllerEndedAnimation());
	}

	// --------------------------------------------------------------------------

	public PopupControllerType LoadPopup<PopupControllerType>(PopupType popupType) where PopupControllerType : PopupController
	{
		// Every popup is created at the current view center with z set to 0. The returned
		// component is null if the prefab has no component of the requested type.
		GameObject prefab = BookResourceManager.GetPopupPrefab(popupType);
		GameObject popup = UnityEngine.Object.Instantiate(prefab) as GameObject;
		Vector3 pos = this.CurrentCenterPosition;
		pos.z = 0;
		popup.transform.position = pos;
		return popup.GetComponent<PopupControllerType>();
	}

	/// <summary>
	/// Loads the game object of the specified type and show it using "SimplePopupDelegate"
	/// adding "onBack" support, unlike PopupController standard.
	/// </summary>
	/// <param name="popupType">Type of popup (enum).</param>
	/// <param name="title">Title.</param>
	/// <param name="message">Message.</param>
	/// <param name="onYes">Callback for "Yes" button</param>
	/// <param name="onNo">Callback for "No" button</param>
	/// <param name="onBack">Callback for "Back" button</param>
	/// <param name="deltaPosition">World position translation relative to the center of the current pages position.</param>
	public void ShowSimplePopup(PopupType popupType, string title, string message, Action onYes = null, Action onNo = null, Action onBack = null, Vector3 deltaPosition = default(Vector3))
	{
		PopupController popupController = LoadPopup<PopupController>(popupType);
		popupController.SetTitle(title, false);
		popupController.SetMessage(message);
		popupController.Show(new SimplePopupDelegate(onYes, onNo, onBack));
		// The offset is added after Show, on top of the position set in LoadPopup.
		popupController.transform.localPosition += deltaPosition;
	}

	public void ShowHintsPopup(Action onBack = null)
	{
		HintsPopupController hintsPopup = LoadPopup<HintsPopupController>(PopupType.HintsPopup);
		hintsPopup.SetHintsSection(HintsPopupController.HintsSection.Book);
		hintsPopup.SetAllHints();
		hintsPopup.Show(new SimplePopupDelegate(null, null, onBack));
	}

	public void ShowCountdownPopup(PopupType popupType, string title, string message, float countdownTime, System.Action onYes = null, System.Action onNo = null)
	{
		CountdownPopupController countdownPopup = LoadPopup<CountdownPopupController>(popupType);
		countdownPopup.SetTitle(title, false);
		countdownPopup.unmodifiedString = message;
		countdownPopup.countdown = countdownTime;
		countdownPopup.Show(new SimplePopupDelegate(onYes, onNo, null));
	}

	public bool ShowTutorialPopup(params string[] tutorialNames)
	{
		// The cast picks the overload that takes an Action, with no back callback.
		return ShowTutorialPopup((Action)null, tutorialNames);
	}

	public bool ShowTutorialPopup(Action onBack, params string[] tutorialNames)
	{
		// Debug builds can turn tutorials off through a setting, which makes every call report
		// that nothing was shown.
		if (UnityEngine.Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Common/Debug/SkipTutorial", false))
		{
			return false;
		}

		List<string> canBeShown = new List<string>();
		GameState game = LWApplication.GetInstance().CurrentGame;
		// With no game loaded every requested tutorial is shown and nothing is recorded; otherwise
		// each allowed one is marked as shown as soon as it is picked.
		if (game == null)
		{
			canBeShown.AddRange(tutorialNames);
		}
		else
		{
			foreach (string theTutorialName in tutorialNames)
			{
				if (game.CanShowTutorialBook(theTutorialName))
				{
					canBeShown.Add(theTutorialName);
					game.SetTutorialShown(theTutorialName);
				}
			}
		}

		// Returns false without loading a popup when every tutorial has already been seen.
		if (canBeShown.Count == 0)
		{
			return false;
		}

		HintsPopupController hintsPopup = LoadPopup<HintsPopupController>(PopupType.HintsPopup);
		hintsPopup.SetHintsSection(HintsPopupController.HintsSection.Book);
		hintsPopup.SetSpecificHints(canBeShown);
		hintsPopup.Show(new SimplePopupDelegate(null, null, onBack));
		return true;
	}

	public void ShowStatsInfoPopup(Action onBack)
	{
		StatsInfoPopupController statsInfoPopup = LoadPopup<StatsInfoPopupController>(PopupType.StatsInfoPopup);
		statsInfoPopup.Show(new SimplePopupDelegate(null, null, onBack));
	}

	public void ShowChangeDifficultyPopup(bool mandatory, Action onYes = null, Action onBack = null)
	{
		ChangeDifficultyPopupController popup = LoadPopup<ChangeDifficultyPopupController>(PopupType.ChangeDifficultyPopup);
		popup.mandatory = mandatory;
		popup.Show(new SimplePopupDelegate(onYes, null, onBack));
	}

	public void ShowChangeLanguagePopup(Action onYes = null, Action onNo = null, Action onBack = null)
	{
		ChangeLanguagePopupController popup = LoadPopup<ChangeLanguagePopupController>(PopupType.ChangeLanguagePopup);
		popup.Show(new SimplePopupDelegate(onYes, onNo, onBack));
	}

	public void ShowOptionsControlsPopup(Action onBack = null)
	{
		OptionsControlsPopupController popup = LoadPopup<OptionsControlsPopupController>(PopupType.OptionsControlsPopup);
		popup.Show(new SimplePopupDelegate(null, null, onBack));
	}

	public void ShowChangeFontPopup(bool fromMainMenu, Action onYes = null, Action onNo = null, Action onBack = null)
	{
		ChangeFontPopupController popup = LoadPopup<ChangeFontPopupController>(PopupType.ChangeFontPopup);
		popup.fromMainMenu = fromMainMenu;
		popup.Show(new SimplePopupDelegate(onYes, onNo, onBack));
	}

	public void ShowRestPopup(Merchant merchant, System.Action popupAction, bool beforeRest)
	{
		RestPopupController popup = LoadPopup<RestPopupController>(PopupType.RestPopup);
		// Before resting, the action is tied to Yes; after resting it is tied to Back, the only
		// way that popup is closed here.
		if (beforeRest)
		{
			popup.SetBeforeRest(merchant);
			popup.Show(new SimplePopupDelegate(popupAction, null, null));
		}
		else
		{
			popup.SetAfterRest();
			popup.Show(new SimplePopupDelegate(null, null, popupAction));
		}
	}

	public void ShowBuyItemPopup(ShopItemBuy item, System.Action onValidPurchase, System.Action onInventory)
	{
		BuyItemPopupController popup = LoadPopup<BuyItemPopupController>(PopupType.BuyItemPopup);
		popup.SetItem(item);
		popup.Show(new BuyItemPopupDelegate(onValidPurchase, onInventory));
	}

	public void ShowSellItemPopup(ShopItemSell item, System.Action<int> onItemSold)
	{
		SellItemPopupController popup = LoadPopup<SellItemPopupController>(PopupType.SellItemPopup);
		popup.SetItem(item);
		// Selling has no inventory callback, so only the sold-count callback is passed.
		popup.Show(new SellItemPopupDelegate(onItemSold, null));
	}

	public void ShowBuyBackItemPopup(ShopItemBuyBack item, Action<int> onValidPurchase, Action onInventory)
	{
		BuyBackItemPopupController popup = LoadPopup<BuyBackItemPopupController>(PopupType.BuyBackItemPopup);
		popup.SetItem(item);
		popup.Show(new BuyBackItemPopupDelegate(onValidPurchase, onInventory));
	}

	public void ShowUpgradeItemPopup(Merchant currentMerchant, LWItem item, LWItemUpgrade upgradeData, System.Action onUpgrade, System.Action onBack)
	{
		UpgradeRepairItemPopupController popup = LoadPopup<UpgradeRepairItemPopupController>(PopupType.UpgradeRepairItemPopup);
		popup.SetMerchant(currentMerchant);
		popup.SetItem(item, UpgradeRepairItemPopupController.ActionType.Upgrade, upgradeData);
		popup.Show(new SimplePopupDelegate(onUpgrade, null, onBack));
	}

	public void ShowRepairItemPopup(Merchant currentMerchant, LWItem item, System.Action onRepair, System.Action onBack)
	{
		UpgradeRepairItemPopupController popup = LoadPopup<UpgradeRepairItemPopupController>(PopupType.UpgradeRepairItemPopup);
		popup.SetMerchant(currentMerchant);
		popup.SetItem(item, UpgradeRepairItemPopupController.ActionType.Repair);
		popup.Show(new SimplePopupDelegate(onRepair, null, onBack));
	}

	public void ShowMiniBookshelfPopup(BookshelfProduct.SKU sku, Action onPurchase = null, Action onCancel = null)
	{
		MiniBookshelfPopupController popup = LoadPopup<MiniBookshelfPopupController>(PopupType.MiniBookshelfPopup);
		popup.requiredSKU = sku;
		popup.ShowWithBackSupport(new SimplePopupDelegate(onPurchase, onCancel, null));
	}

	public void ShowItemTechniqueInfoPopup(string title, string message, string buffMessage, string costMessage, Action onBack = null)
	{
		ItemTechniqueInfoPopupController popup = LoadPopup<ItemTechniqueInfoPopupController>(PopupType.ItemTechniqueInfoPopup);
		popup.SetTitle(title, false);
		popup.SetMessage(message);
		popup.SetBuffMessage(buffMessage);
		popup.SetCostMessage(costMessage);
		popup.Show(new SimplePopupDelegate(null, null, onBack));
	}

	/// <summary>
	/// Locked variant: shows a heading and the locked icon, and has no callbacks.
	/// </summary>
	public void ShowWeaponBuffInfoPopup(string title, string message, string heading)
	{
		WeaponBuffInfoPopupController popup = LoadPopup<WeaponBuffInfoPopupController>(PopupType.WeaponBuffInfoPopup);
		popup.SetTitle(title, false);
		popup.SetMessage(message);
		popup.SetHeading(heading);
		popup.SetLockedIcon();
		popup.Show(new SimplePopupDelegate(null, null, null));
	}

	/// <summary>
	/// Unlocked variant: the heading is cleared and the given atlas sprite is shown as the icon.
	/// </summary>
	public void ShowWeaponBuffInfoPopup(string title, string message, UIAtlas atlas, string sprite, System.Action onBack = null)
	{
		WeaponBuffInfoPopupController popup = LoadPopup<WeaponBuffInfoPopupController>(PopupType.WeaponBuffInfoPopup);
		popup.SetTitle(title, false);
		popup.SetMessage(message);
		popup.SetHeading(string.Empty);
		popup.SetUnlockedIcon(atlas, sprite);
		popup.Show(new SimplePopupDelegate(null, null, onBack));
	}

	public void ShowKaiTechniqueInfoPopup(string title, string[] descriptions, string[] costMessages)
	{
		KaiTechniqueInfoPopupController popup = LoadPopup<KaiTechniqueInfoPopupController>(PopupType.KaiTechniqueInfoPopup);
		popup.SetTitle(title, false);
		// Starts the descriptions at index 0.
		popup.SetDescriptions(descriptions, 0, costMessages);
		popup.Show(new SimplePopupDelegate(null, null, null));
	}

	public void ShowUpgradeAppPopup(string title, string message, System.Action onYes = null, System.Action onNo = null, System.Action onBack = null)
	{
		PopupController popup = LoadPopup<PopupController>(PopupType.UpgradeAppPopup);
		popup.SetTitle(title, false);
		popup.SetMessage(message);

		// The app store label is looked up by its path inside the popup prefab, so that child must
		// exist in it.
		UniTextBox label = popup.transform.Find("Contents/AppStore/Label").GetComponent<UniTextBox>();
		label.text = BookshelfManager.LaunchAppStoreLabel();
		label.FormatText(null, false);

		popup.Show(new SimplePopupDelegate(onYes, onNo, onBack));
	}

	public void ShowDebugSavegamesPopup(System.Action<string> onButtonClickedDelegate, System.Action onBack)
	{
		DebugSavegamesPopupController popup = LoadPopup<DebugSavegamesPopupController>(PopupType.DebugSavegamesPopup);
		popup.Show(new DebugSavegamesPopupDelegate(onButtonClickedDelegate, onBack));
	}

	public void ShowSommersackPopup(Action onYes = null, Action onNo = null, Action onBack = null)
	{
		PopupController popup = LoadPopup<PopupController>(PopupType.SommersackPopup);
		popup.Show(new SimplePopupDelegate(onYes, onNo, onBack));
	}

	public void ShowCloudPopup(CloudPopupController.Mode mode)
	{
		CloudPopupController popup = LoadPopup<CloudPopupController>(PopupType.CloudPopup);
		popup.Show(new CloudPopupControllerDelegate(), mode);
	}
}
