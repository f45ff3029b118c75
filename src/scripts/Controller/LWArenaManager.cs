/*
 * Runs the arena's top-level state machine with three states: a startup state that waits on the
 * loading screen, an in-game state and a pause state. Awake builds the states and finds the
 * combat, camera and GUI managers, storing all of them in static fields that the nested states
 * read. Start then enters the startup state. Input and app lifecycle callbacks forward pause
 * requests to the current state, which answers by throwing LWChangeStateException with the next
 * state; the catch blocks turn that into a transition. Pause shows the pause menu and freezes time
 * on entry, and undoes both on exit.
 */
using UnityEngine;

public class LWArenaManager : LWActorFSM
{
	public static LWCombatCameraManager cameraManager;
	public static LWCombatManager 		combatManager = null;
	public static LWGuiManager 			guiManager;
	
	/// <summary>
	/// Static so the nested state classes can name one another as transition targets; set in Awake
	/// and cleared in OnDestroy.
	/// </summary>
	private static LWActorState INIT	= null;
	private static LWActorState INGAME	= null;
	private static LWActorState PAUSE	= null;
	
	#region singleton
	/// <summary>
	/// Only the first instance to run Awake claims this slot.
	/// </summary>
	private static LWArenaManager instance = null;
	#endregion
	/// <summary>
	/// Set by the startup state when the loading screen starts hiding; while it is true, losing
	/// focus freezes time without opening the pause menu.
	/// </summary>
	public bool isFading;
	/// <summary>
	/// True while time is frozen because focus was lost during a fade; cleared when focus returns.
	/// </summary>
	public bool pauseFade = false;
	/// <summary>
	/// While true, app pause and focus changes never open the pause menu.
	/// </summary>
	public bool isGameOver = false;
	
	#region Unity methods
	private void Awake()
	{
		// The states must exist before Start, because Start hands INIT to InitialTransition.
		PAUSE	= new Pause(this);
		INIT	= new Init(this);
		INGAME 	= new InGame(this);
		
		// These are found by a scene search and kept static so the states can reach them without
		// going through an owner.
		combatManager 	= (LWCombatManager) FindObjectOfType(typeof(LWCombatManager)) as LWCombatManager;
		cameraManager 	= (LWCombatCameraManager) FindObjectOfType(typeof(LWCombatCameraManager)) as LWCombatCameraManager;
		guiManager 		= (LWGuiManager) FindObjectOfType( typeof(LWGuiManager)) as LWGuiManager;
		
		if( instance == null )
		{
			instance = this;
		}
	}
	
	private void OnDestroy()
	{
		instance = null;
		combatManager = null;
		cameraManager = null;
		guiManager = null;
		PAUSE	= null;
		INIT	= null;
		INGAME 	= null;
	}
	
	#endregion
	public static LWArenaManager Instance{
		get{
			return instance;
		}
	}
	
	protected override void Start()
	{   
		base.Start();
		InitialTransition(INIT);
	}
	
	/// <summary>
	/// Pausing freezes time at once, while unpausing goes through the ordinary SetPause(false)
	/// call.
	/// </summary>
	public void SetCombatPaused(bool paused)
	{
		cameraManager.playerCamera.SetCombatPaused( paused );
		if( paused )
		{
			TimeManager.Instance.SetPauseImmediately();
		}
		else
		{
			TimeManager.Instance.SetPause( false );
		}
	}
	
	void OnApplicationPause( bool pause )
	{
		// Fires when the app resumes (pause is false), so the player comes back to the pause menu
		// unless a fade or game over is in progress.
		if ( !pause && !isFading && !isGameOver)
		{
			OnPause();
		}
	}
	
	void OnApplicationFocus( bool focus )
	{
		if( focus ){
			// Regaining focus only undoes the freeze applied below during a fade; a pause menu
			// opened through OnPause stays open.
			if( isFading && TimeManager.Instance.IsPaused() )
			{
				pauseFade = false;
				TimeManager.Instance.SetPause( false );
			}
		}
		else if (!isGameOver){
			// During a fade, time is frozen without the menu; otherwise the request goes to the
			// current state like a player pause.
			if( isFading )
			{
				pauseFade = true;
				TimeManager.Instance.SetPauseImmediately();
			}else{
				OnPause ();
			}
		}
	}
	
	#region Help Gui Input
	public void OnPause()
	{
		try 
		{
			// A null current state is skipped, so a lifecycle callback that arrives before any
			// state is active does nothing.
			if (currentState != null) {
				(currentState as LWArenaManagerState).OnPause();
			}
		}
		catch ( LWChangeStateException e ) 
		{ 
			// The exception carries the state that should follow, and the base machine switches to
			// it.
			base.StateTransition( e.GetNextState()  );
		}
	}
	
	public void OnUnpause() 
	{
		try 
		{
			(currentState as LWArenaManagerState).OnUnpause();
		}
		catch ( LWChangeStateException e ) 
		{ 
			base.StateTransition( e.GetNextState()  );
		}
	}
	
	public void OnPauseToggle() 
	{
		try 
		{
			(currentState as LWArenaManagerState).OnPauseToggle();
		}
		catch ( LWChangeStateException e ) 
		{ 
			base.StateTransition( e.GetNextState()  );
		}
	}
	#endregion
	
	/// <summary>
	/// Gives empty defaults, so each state overrides only the requests it reacts to; for example,
	/// Init ignores pause requests.
	/// </summary>
	private class LWArenaManagerState : LWActorState
	{
		protected LWArenaManager owner = null;
		public LWArenaManagerState( LWArenaManager owner ) : base()
		{
			this.owner = owner;
		}
		public override void OnUpdate()
		{}
		public virtual void OnPause() {}
		public virtual void OnUnpause() {}
		public virtual void OnPauseToggle() {}
	}
	
	#region Init
	private class Init : LWArenaManagerState
	{
		public Init( LWArenaManager owner ): base( owner )
		{
		}
		
		public override void OnEnter()
		{
			// The camera manager is enabled on entry because the update below reads its warm-up
			// flag.
			LWArenaManager.cameraManager.gameObject.SetActive( true );
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate ();
		 	LoadingScreen loadingScreen = LoadingScreen.Instance();
			// With no loading screen, the camera is told at once and the game starts on this
			// frame.
			if( loadingScreen == null )
			{
				// LoadingScreen doesn't exist
				LWArenaManager.cameraManager.OnLoadingScreenHidden();
				throw new LWChangeStateException( INGAME );
			}
			else if( LWArenaManager.cameraManager.IsWarmedUp )
			{
				// Loading screen exists
				owner.isFading = true;
				// Waits in this state until the camera is warmed up, then marks the fade and
				// defers the camera notice until the hide callback runs.
				loadingScreen.HideLoading( delegate { LWArenaManager.cameraManager.OnLoadingScreenHidden();} );
				throw new LWChangeStateException( INGAME );
			}
		}
	}
	#endregion
	#region InGame
	private class InGame : LWArenaManagerState
	{
		public InGame( LWArenaManager owner ): base( owner )
		{
		}
		
		public override void OnEnter()
		{
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
		}
		
		public override void OnPause()
		{
			// A direct pause and a toggle both lead to the same pause state.
			throw new LWChangeStateException( PAUSE );
		}
		
		public override void OnPauseToggle()
		{
			throw new LWChangeStateException( PAUSE );
		}
	}
	#endregion
	#region Pause
	private class Pause : LWArenaManagerState
	{
		public Pause( LWArenaManager owner ): base( owner )
		{
		}
		
		public override void OnEnter()
		{
			LWArenaManager.guiManager.playerGui.pauseMenu.Show( PausePopup.StartedFrom.Combat, null );
			owner.SetCombatPaused(true);
		}
		
		public override void OnUnpause()
		{
			// Goes back to whichever state was active before the pause instead of naming INGAME.
			throw new LWChangeStateException( owner.GetPreviousState() );
		}
		
		public override void OnPauseToggle()
		{
			throw new LWChangeStateException( owner.GetPreviousState() );
		}
		
		public override void OnExit()
		{
			// Reverses both steps of OnEnter: hides the menu and lets time run again.
			LWArenaManager.guiManager.playerGui.pauseMenu.Hide();
			owner.SetCombatPaused(false);
		}
	}
	#endregion
}
