/*
 * State machine for the scroll's back button. The button shows while the device is portrait, focus
 * is on the scroll but not ScrollExclusive, and ForceHide is off; otherwise it hides. States run
 * Init, Hidden, Showing, Shown, Hiding, then back to Hidden. Each OnUpdate changes state by
 * throwing LWChangeStateException. Clicking the button, or Android back while it is shown, moves
 * focus to the book. The collider is enabled only in Shown, so clicks during the animations are
 * ignored.
 */
using UnityEngine;
using System;

public class ScrollBackButton : LWActorFSMGeneric<ScrollBackButton.BackButtonState>
{
	private static ScrollBackButton instance;

	public BookGuiButton scrollBackButton;

	private BackButtonState INIT, HIDDEN, SHOWING, SHOWN, HIDING;
	private GameObject button;
	private bool forceHide;
	/// <summary>
	/// Android back handler pushed on entering Showing and popped when Hiding exits, covering the
	/// whole time the button is on screen.
	/// </summary>
	private AndroidBackManager.Token backHandler;

	public static ScrollBackButton Instance
	{
		get
		{
			return instance;
		}
	}

	public bool ForceHide
	{
		get
		{
			return forceHide;
		}
		set
		{
			forceHide = value;
		}
	}

	void Awake()
	{
		if ( instance != null )
			throw new Exception(string.Format("An object of type {0} already exists: {1}", this.GetType().ToString(), instance.name));
		instance=this;

		button = transform.FindChild("BackButtonRotation/ButtonRoot").gameObject;
		INIT = new Init(this);
		HIDDEN = new Hidden(this);
		SHOWING = new Showing(this);
		SHOWN = new Shown(this);
		HIDING = new Hiding(this);
		InitialTransition(INIT);
		scrollBackButton.OnButtonClicked = ScrollBackButtonClicked;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void ScrollBackButtonClicked(GameObject sender)
	{
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
	}

	public class BackButtonState : LWActorState
	{
		protected ScrollBackButton owner;
		public BackButtonState(ScrollBackButton owner)
		{
			this.owner = owner;
		}
	}

	#region ScrollBackButton States

	class Init : BackButtonState
	{
		public Init(ScrollBackButton owner) : base(owner) {}
		public override void OnEnter()
		{
			// Snaps the button to its hidden pose by skipping the Hide animation, then moves to
			// Hidden on the first update.
			owner.button.collider.enabled = false;
			var preMove = new ContentAnimationPlayer(owner.gameObject, "Hide");
			preMove.SkipAnimation();
		}
		public override void OnUpdate()
		{
			throw new LWChangeStateException(owner.HIDDEN);
		}
	}
	class Hidden : BackButtonState
	{
		public Hidden(ScrollBackButton owner) : base(owner) {}
		public override void OnUpdate()
		{
			if (DeviceOrientationManager.Instance.isPortrait &&
			    BookstandFsm.Instance.IsFocusedOnScroll() &&
			    BookstandFsm.Instance.CurrentFocus != BookstandFsm.FocusType.ScrollExclusive &&
				!owner.ForceHide)
			{
				// show
				throw new LWChangeStateException(owner.SHOWING);
			}
		}
	}
	class Showing : BackButtonState
	{
		ContentAnimationPlayer animPlayer;
		public Showing(ScrollBackButton owner) : base(owner) {}
		
		public override void OnEnter()
		{
			animPlayer = new ContentAnimationPlayer(owner.gameObject, "Show");
			
			// An empty handler swallows back presses while the button is on screen; Shown pushes
			// its own handler on top that moves focus to the book.
			owner.backHandler = AndroidBackManager.PushHandler(() => {}); // a back can't hide back button
		}
		public override void OnUpdate()
		{
			if (animPlayer.HasFinished())
			{
				animPlayer = null;
				throw new LWChangeStateException(owner.SHOWN);
			}
		}
	}
	class Shown : BackButtonState
	{
		private AndroidBackManager.Token backHandler;
		public Shown(ScrollBackButton owner) : base(owner) {}
		public override void OnEnter()
		{
			owner.button.collider.enabled = true;
			// Pushed on enter and popped in OnExit, so back changes focus only while the button is
			// fully shown.
			backHandler = AndroidBackManager.PushHandler(() => owner.ScrollBackButtonClicked(null));
		}
		public override void OnUpdate()
		{
			if (DeviceOrientationManager.Instance.isLandscape ||
				BookstandFsm.Instance.IsFocusedOnBook() ||
				BookstandFsm.Instance.CurrentFocus == BookstandFsm.FocusType.ScrollExclusive ||
				owner.ForceHide)
			{
				// hide
				throw new LWChangeStateException(owner.HIDING);
			}
		}
		public override void OnExit()
		{
			owner.button.collider.enabled = false;
			backHandler.Pop();
		}
	}
	class Hiding : BackButtonState
	{
		ContentAnimationPlayer animPlayer;
		
		public Hiding(ScrollBackButton owner) : base(owner) {}
		
		public override void OnEnter()
		{
			animPlayer = new ContentAnimationPlayer(owner.gameObject, "Hide");
		}
		public override void OnUpdate()
		{
			if (animPlayer.HasFinished())
			{
				animPlayer = null;
				throw new LWChangeStateException(owner.HIDDEN);
			}
		}
		public override void OnExit()
		{
			// Pops the handler pushed in Showing once the hide animation has finished.
			owner.backHandler.Pop();
		}
	}
	#endregion
}
