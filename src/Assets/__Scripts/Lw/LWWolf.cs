/*
 * Runs a wolf fighter through a state machine with the states INIT, SPAWN, IDLE, ATTACK, EXITING
 * and DISABLED, each a nested LWWolfState bound to this owner. Awake builds the states, adds an
 * AnimationSequence and loads a light or dark material. Start enters INIT, which sets up
 * animations, effects and a cooldown, then moves to DISABLED on its first update. A "Summon"
 * notification spawns the wolf: it plays its intro, attacks, then idles and attacks again when its
 * delay has elapsed and CanAttack holds. Most outside callbacks are forwarded to the current
 * state, which requests a transition by throwing LWChangeStateException; the forwarding method
 * catches the exception and passes its next state to StateTransition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LWWolf : LWFighter
{
    public WolfStatePrototype wolfPrototype;

    public Vector3 positionOffset;
    public float rotation;

    /// <summary>
    /// Multiplier that ComputeDamagePoints applies when the player configuration selects the black
    /// wolf.
    /// </summary>
    public float blackWolfFactor = 1.3f;

    /// <summary>
    /// Resources paths. Awake loads one of the two as the shared material of the first child
    /// renderer.
    /// </summary>
    public string lightWolfMaterialPath;
    public string darkWolfMaterialPath;

    private WolfState state;
    private AnimationSequence animationSequence;
	private AnimationClip currentWaitClip;
    private LWItemTechnique currentTechnique;
    private LWTacticalCooldown techniqueCooldown;

	/// <summary>
	/// Time.timeSinceLevelLoad at which the last wait clip ended. Together with waitAnimationRate,
	/// the random delay, it schedules the next wait clip in UpdateWaitAnimation.
	/// </summary>
	private float lastWaitTime;
    private float waitAnimationRate;

    /// <summary>
    /// Both are set on entering ATTACK. IDLE attacks again only after actionRate seconds have
    /// passed since lastActionTime.
    /// </summary>
    private float lastActionTime;
    private float actionRate;
    private WolfState wolfState;
    private Renderer[] renderers;

    private Vector3 idleLookAtDir;
    private Vector3 desiredLookAtDir;
    private Vector3 lookAtDir;

    /// <summary>
    /// Is 0 for the opening hit and 1 for follow-up child techniques. It indexes the Damages,
    /// DebuffProbabilities and CriticProbabilities arrays.
    /// </summary>
    private int attackIndex;

    /// <summary>
    /// OnIdleEnter is raised when IDLE is entered, and OnAttackFinished when ATTACK is exited.
    /// </summary>
    public event Action OnIdleEnter;
    public event Action OnAttackFinished;

    private Renderer wolfRenderer;
    private bool isBlackWolf;

    #region States
    /// <summary>
    /// Created once in Awake and reused, so any per-state field such as outroStarted keeps its
    /// value for the wolf's whole life.
    /// </summary>
    private LWWolfState INIT;
    private LWWolfState SPAWN;
    private LWWolfState IDLE;
    private LWWolfState ATTACK; 
    private LWWolfState EXITING;
    private LWWolfState DISABLED;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        INIT = new Init(this);
        SPAWN = new Spawn(this);
        IDLE = new Idle(this);
        ATTACK = new Attack(this);
        EXITING = new Exiting(this);
        DISABLED = new Disabled(this);

 		LWApplication lwApp = LWApplication.GetInstance();
 		
        // The sequence must exist before INIT's OnEnter calls AddAnimations.
        animationSequence = this.gameObject.AddComponent<AnimationSequence>();
        registry = lwApp.Settings;
		renderers = this.GetComponentsInChildren<Renderer>();
        wolfState = new WolfState(wolfPrototype);
        
		timers = new List<LWTimer>();
        attackIndex = 0;

        isBlackWolf = lwApp.PlayerConfiguration.blackWolf;

        string path;
        LWApplication.Act act = lwApp.GetCurrentAct();
        // The dark material is used in Act4 for any player, and in PROLOGUE only for a black wolf.
        // For example, Act4 with a light wolf still loads darkWolfMaterialPath.
        if (act == LWApplication.Act.Act4 || (act == LWApplication.Act.PROLOGUE && isBlackWolf))
        {
            path = darkWolfMaterialPath;
        }
        else
        {
            path = lightWolfMaterialPath;
        }

        wolfRenderer = this.GetComponentInChildren<Renderer>();
        wolfRenderer.sharedMaterial = Resources.Load<Material>(path);
    }

    protected override void OnDestroy()
    {
        // LWWolfState.OnCombatFinished also unsubscribes. Removing a handler that is not
        // subscribed does nothing in C#, so repeating it here has no effect in that case.
        LWCombatManager.OnCombatFinishedEvent -= OnCombatFinished;
        if (wolfRenderer.sharedMaterial != null)
        {
            wolfRenderer.sharedMaterial = null;
        }
    }
	
	/// <summary>
	/// Toggles every child renderer gathered in Awake, plus the shadow. DISABLED hides the wolf and
	/// SPAWN shows it.
	/// </summary>
	private void SetVisible(bool visible)
	{
	    foreach (Renderer r in renderers)
	    {
	        r.enabled = visible;
	    }
		
		SetShadowVisible(visible);
	}
	
	protected override void Start()
    {
        InitialTransition(INIT);
    }
	
	
    /// <summary>
    /// Called once from INIT. Idle loops, while wait clips use ClampForever so they hold their last
    /// frame and the sequence reports an end. Intro and exit technique clips are registered here
    /// too.
    /// </summary>
    protected void AddAnimations()
    {
        currentWaitClip = null;
        // Draws the first wait delay. For example, a minimum of 4 and a maximum of 8 give a delay
        // between 4 and 8 seconds.
        waitAnimationRate = UnityEngine.Random.Range(wolfState.MinWaitAnimationRate, wolfState.MaxWaitAnimationRate);
        
        // Add idle animation
        AddAnimation(wolfState.IdleAnimation, WrapMode.Loop);

        // Add wait animations
        foreach (AnimationClip wc in wolfState.WaitAnimations)
        {
            AddAnimation(wc, WrapMode.ClampForever);
        }
        
        // Add intro / exit animations
        AddTechniqueAnimations(wolfState.IntroTechnique);
        AddTechniqueAnimations(wolfState.ExitTechnique);
    }

    private void AddAnimation(AnimationClip clip, WrapMode wrapMode)
    {
        clip.wrapMode = wrapMode;
        animationSequence.AddClip(clip); 
    }

    /// <summary>
    /// Locators are looked up by name in the same order as locatorsDescs, so gfxManager receives
    /// matching arrays. Intro and exit effects are then added through the recursive helper.
    /// </summary>
    private void AddDefaultGfxs()
    {
        foreach (GfxDescriptor gfxDesc in wolfState.GfxDescs)
        {
            Transform[] locators = new Transform[gfxDesc.locatorsDescs.Count];
            for (int i=0; i<locators.Length; i++)
            {
                locators[i] = GetGfxLocator(gfxDesc.locatorsDescs[i].name);
            }
            gfxManager.AddGfx(gfxDesc.gfx, locators, gfxDesc.locatorsDescs, EnemyType.UNDEFINED);
        }
        
        AddTechniqueGfx(wolfState.IntroTechnique);
        AddTechniqueGfx(wolfState.ExitTechnique);
    }

    /// <summary>
    /// Recurses into the back-in-position technique and into every child, so a technique's whole
    /// chain of effects is registered in one call.
    /// </summary>
    private void AddTechniqueGfx(LWItemTechnique technique)
    {
        foreach (GfxDescriptor gfxDesc in technique.GfxDescs)
        {
            Transform[] locators = new Transform[gfxDesc.locatorsDescs.Count];
            for (int i=0; i<locators.Length; i++)
            {
                locators[i] = GetGfxLocator(gfxDesc.locatorsDescs[i].name);
            }
            gfxManager.AddGfx(gfxDesc.gfx, locators, gfxDesc.locatorsDescs, EnemyType.UNDEFINED);
        }
        if (technique.BackInPositionTechnique != null)
        {
            AddTechniqueGfx(technique.BackInPositionTechnique); 
        }
        
        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            AddTechniqueGfx(childTechnique);   
        }
    }

    private void AddTechniqueAnimations(LWItemTechnique technique)
    {
        Log.LogDebug("Adding technique {0} animation", technique.Name);
        // Non-looping techniques use ClampForever, which holds the last frame so the end of the
        // sequence can be detected.
        WrapMode wrapMode = technique.Loop ? WrapMode.Loop : WrapMode.ClampForever;
        
        // Set wrap mode first
        foreach (AnimationClip clip in technique.AnimationClips)
        {
            clip.wrapMode = wrapMode;
        }
        
        animationSequence.AddClips(technique.AnimationClips);
        
        foreach (AnimationClip clip in technique.CameraAnimationClips)
        {
            clip.wrapMode = wrapMode;
        }
        
        // Camera clips go to the player camera rather than to this wolf's sequence.
        LWArenaManager.cameraManager.playerCamera.AddAnimations(technique.CameraAnimationClips);

        // Children are visited before the back-in-position technique; null children are skipped.
        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            if (childTechnique != null)
            {
                AddTechniqueAnimations(childTechnique);
            }
        }
        if (technique.BackInPositionTechnique != null)
        {
            AddTechniqueAnimations(technique.BackInPositionTechnique);    
        }
    }


    /// <summary>
    /// Instantiates the cooldown prefab as a child, with no technique and the wolf's CooldownTime.
    /// CanAttack reads it, ATTACK's OnExit plays it, and PauseTimers and RestartTimers pause and
    /// restart it with the timers.
    /// </summary>
    private void CreateTechniqueCooldown()
    {
        GameObject techniqueCooldownGo = Instantiate(Resources.Load("Combat/Prefabs/TechniqueCooldown")) as GameObject;
        techniqueCooldownGo.transform.parent = this.transform;
        techniqueCooldown = techniqueCooldownGo.GetComponent<LWTacticalCooldown>();
        techniqueCooldown.technique = null;
        techniqueCooldown.cooldownTime = this.wolfState.CooldownTime;
    }

    /// <summary>
    /// Works in two phases. While a wait clip plays, the method waits for the sequence to end, then
    /// stamps the time, draws a new delay and crossfades back to idle. Otherwise it picks a wait
    /// clip once the delay has elapsed. For example, with a last wait time of 10 and a rate of 5, a
    /// clip is chosen at 15 seconds. If GetWaitAnimation returns null, lastWaitTime is unchanged
    /// and the pick is retried every frame.
    /// </summary>
    private void UpdateWaitAnimation()
    {
        if (this.currentWaitClip != null)
        {
            if (AnimationComplete(this.currentWaitClip))
            {
                lastWaitTime = Time.timeSinceLevelLoad;
                waitAnimationRate = UnityEngine.Random.Range(wolfState.MinWaitAnimationRate, wolfState.MaxWaitAnimationRate);
                PlayIdleAnimation(true);
            }
        }
        else if (Time.timeSinceLevelLoad - lastWaitTime >= waitAnimationRate)
        {
            this.currentWaitClip = wolfState.GetWaitAnimation();
            if (this.currentWaitClip != null)
            {
                animationSequence.CrossFade(this.currentWaitClip);
            }
        }
    }

    private void RestartTimers()
    {
        foreach (LWTimer timer in this.timers)
        {
            timer.Restart();
        }
        this.techniqueCooldown.Restart();
    }

    private void PauseTimers()
    {
        foreach (LWTimer timer in this.timers)
        {
            timer.Pause();
        }
        this.techniqueCooldown.Pause();
    }
    
    private void RandomizeActionRate()
    {
        this.actionRate = UnityEngine.Random.Range(wolfState.MinActionRate, wolfState.MaxActionRate);
    }

    private bool CurrentTechniqueComplete()
    {
        return animationSequence.animationEnded;
    }

    /// <summary>
    /// The clip argument is not used; the result is the sequence's end flag for whatever it last
    /// played.
    /// </summary>
    private bool AnimationComplete(AnimationClip clip)
    {
        return animationSequence.animationEnded;
    }

    /// <summary>
    /// Always plays the technique on the wolf's own sequence. With changeCamera set, PLAYER_CAMERA
    /// activates the player camera and plays any camera clips, synchronised with this sequence when
    /// SynchCamera is set. Any other type except NONE activates a random camera of that type at the
    /// target's spawn point. NONE leaves the camera unchanged.
    /// </summary>
    private void ApplyTechnique(LWItemTechnique technique, bool changeCamera=true)
    {
        animationSequence.Play(technique.AnimationClips, technique.Crossfade);

        if (changeCamera)
        {
            if (technique.CameraType == LWCameraType.PLAYER_CAMERA)
            {
                ActivatePlayerCamera();
                if (technique.CameraAnimationClips.Length > 0)
                {
                    LWArenaManager.cameraManager.playerCamera.PlayAnimation(technique.CameraAnimationClips, false, technique.SynchCamera ? animationSequence : null);
                }
            }
            else if (technique.CameraType != LWCameraType.NONE)
            {
                LWArenaManager.cameraManager.ActivateRandomCamera(technique.CameraType, Target.SpawnPoint, false);
            }
        }
    }


    private void SetCurrentTechnique(LWItemTechnique technique)
    {
        this.currentTechnique = technique;
    }

    private float ComputeDamagePoints()
    {
        // Each point of intelligence modifier adds 2.5%. For example, a base of 20 with a modifier
        // of 4 gives 20 × 1.1 = 22, and the black wolf factor of 1.3 then makes it 28.6.
        float damagePoints = wolfState.Damages[attackIndex] * (1 + LWArenaManager.combatManager.GetPlayer().GetIntelligenceMod() * 0.025f);
        if (isBlackWolf)
        {
            damagePoints *= blackWolfFactor;
        }
        return damagePoints;
    }

    private void PlayIdleAnimation(bool crossfade)
    {
        currentWaitClip = null;
        animationSequence.Play(this.wolfState.IdleAnimation, crossfade);                
    }
    
    /// <summary>
    /// Sends the hit to the player's current target with the damage computed for attackIndex. heavy
    /// damage is always off.
    /// </summary>
    private void NotifyAttack(bool isCritic)
    {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = this.currentTechnique;
        attackData.damagePoints = ComputeDamagePoints();
        attackData.isCritic = isCritic;
        attackData.causeHeavyDamage = false;
        
        // Debuffs
        float p = UnityEngine.Random.value;
        // Random.value lies in 0..1, so a probability of 0.25 adds the debuff about a quarter of
        // the time.
        if (p <= this.wolfState.DebuffProbabilities[attackIndex])
        {
            attackData.buffs.Add(this.wolfState.Debuff);
        }
        
        LWArenaManager.combatManager.NotifyAttackToFighter(LWArenaManager.combatManager.GetPlayerTarget(), attackData);
    }

    private bool CanGoToDeath()
    {
		LWItemTechnique attackTechnique = LWArenaManager.combatManager.GetPlayerTarget().skirmishData.attackData.attackTechnique;
		return !attackTechnique.PostponeDeath;
    }

    /// <summary>
    /// The chosen technique's animations and effects are registered before it is returned, so
    /// ATTACK can play it immediately.
    /// </summary>
    public override LWItemTechnique GetTechniqueFromTarget(LWItemTechniqueTags techniqueTag)
    {
        LWItemTechnique technique = LWArenaManager.combatManager.GetTechniqueFromTarget(this, techniqueTag);
        AddTechniqueAnimations(technique);
        AddTechniqueGfx(technique);
        return technique;
    }
	
	/// <summary>
	/// Every forwarding method below follows the same pattern: the current state handles the call
	/// and may throw LWChangeStateException, which is caught here and turned into a StateTransition
	/// to the exception's next state.
	/// </summary>
	public void OnCombatFinished()
	{
	    try
	    {
	        (this.currentState as LWWolfState).OnCombatFinished();
	    }
		catch (LWChangeStateException ex)
		{
	        StateTransition(ex.GetNextState());
	    }
	}
	
	public override void OnCombatLocked(LWFighter locker)
	{
	    try
	    {
	        (this.currentState as LWWolfState).OnCombatLocked(locker);
	    } 
		catch (LWChangeStateException ex)
		{
	        StateTransition(ex.GetNextState());
	    }
	}
	
	/// <summary>
	/// No state here throws from AcceptLockRequest or OnCombatUnlocked, so these two forward the
	/// call without a catch.
	/// </summary>
	public override bool AcceptLockRequest(LWFighter unlocker)
	{
	    return (this.currentState as LWWolfState).AcceptLockRequest(unlocker);
	}
	
	public override void OnCombatUnlocked(LWFighter unlocker)
	{
	    (this.currentState as LWWolfState).OnCombatUnlocked(unlocker);
	}
	
	public void OnBeginSlowMotion(float fadeTime)
	{
		try
		{
	        (this.currentState as LWWolfState).OnBeginSlowMotion(fadeTime);
	    } 
		catch (LWChangeStateException ex)
		{
	        StateTransition(ex.GetNextState());
	    }
	}

    public void OnEndSlowMotion(float fadeTime)
    {
        try
        {
            (this.currentState as LWWolfState).OnEndSlowMotion(fadeTime);
        } 
		catch (LWChangeStateException ex)
		{
            StateTransition(ex.GetNextState());
        }
    }

	public override void OnNotification(string message, LWFighter sender = null)
	{
	    try
	    {
	        (this.currentState as LWWolfState).OnNotification(message, sender);
	    }
		catch (LWChangeStateException ex)
		{
	        StateTransition(ex.GetNextState());
	    }
	}

	public void OnExiting(object sender, EventArgs args)
	{
	    try
	    {
	        (this.currentState as LWWolfState).OnExiting();
	    }
		catch (LWChangeStateException ex)
		{
	        StateTransition(ex.GetNextState());
	    }
	}
	
    /// <summary>
    /// Has the same effect as OnExiting, without the event-handler parameters. Most states move to
    /// EXITING, while DISABLED ignores the call.
    /// </summary>
    public void Exit()
    {
        try
        {
            (this.currentState as LWWolfState).OnExiting();
        } 
        catch (LWChangeStateException ex)
        {
            this.StateTransition(ex.GetNextState());
        }
    }

    private bool ComputeAttackCriticalness()
    {
        // The attack is critical when the target forces it, or when a random draw is below
        // CriticProbabilities[attackIndex]; for example, 0.2 gives about one hit in five.
        return LWArenaManager.combatManager.GetPlayerTarget().ForceCriticAttack() || (UnityEngine.Random.value < this.wolfState.CriticProbabilities[attackIndex]);
    }

    private bool CanAttack()
    {
        // All three conditions must hold: the wolf's own cooldown is over, the combat manager
        // allows the technique, and the player is either in cooldown or has the PETRIFIED
        // behaviour.
        return !techniqueCooldown.IsInCooldown() &&  LWArenaManager.combatManager.CanExecuteTechnique(this) && (LWArenaManager.combatManager.GetPlayer().IsInCooldown() || LWArenaManager.combatManager.GetPlayer().HasBehaviour(BuffId.PETRIFIED));
    }

    private void DamageEnemy()
    {
        LWFighter enemyTarget = LWArenaManager.combatManager.GetPlayerTarget();
        // Uses the damage already stored in the target's skirmish data, not ComputeDamagePoints.
        LWArenaManager.combatManager.DamageTarget(enemyTarget, enemyTarget.skirmishData.attackData.damagePoints);
    }
	
	public void PostDeathEnemy()
	{
	    LWArenaManager.combatManager.PostDeathTarget(LWArenaManager.combatManager.GetPlayerTarget());
	}
	
	public void ActivateGfx(string name)
	{
	    this.gfxManager.ExecuteGfx(name);
	}
	
	public void PlaySound(string key)
	{
	    // The current technique gets the first chance to play the key. The base sound bank is used
	    // when there is no technique or the technique returns false.
	    if (this.currentTechnique == null || ! this.currentTechnique.PlaySound(key))
	    {
	        BasePlaySound(key);
	    }
	}
	
	public void StopSound(string key)
	{
	    if (this.currentTechnique == null || ! this.currentTechnique.StopSound(key))
	    {
	        BaseStopSound(key);
	    }
	}

    private void StartOutro()
    {
        // A one-shot handler: it unsubscribes itself first, so the player receives
        // "StartOutroImmediately" once, after the attack that raised OnAttackFinished.
        OnAttackFinished -= StartOutro;
        LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetPlayer(), "StartOutroImmediately");
    }
	

	#region Wolf States
	/// <summary>
	/// Holds the default reactions every state inherits. outroStarted belongs to each state object
	/// and is never reset, so each state subscribes StartOutro at most once.
	/// </summary>
	private class LWWolfState : LWActorState
    {
        protected LWWolf owner;
        private bool outroStarted = false;

        public LWWolfState(LWWolf owner)
        {
            this.owner = owner;
        }

        public override void OnEnter()
        {
        }

        public override void OnUpdate()
        {
        }

        public virtual void OnExiting()
        {
            throw new LWChangeStateException(owner.EXITING);
        }
		
		public virtual void OnBeginSlowMotion(float fadeTime)
		{
            // Slow motion fades the time scale to 0.3, and ending it fades back to 1.0. No state
            // overrides the end, so it always restores full speed.
            TimeManager.Instance.FadeTo(0.3f, fadeTime);
        }
		
        public virtual void OnEndSlowMotion(float fadeTime)
        {
            TimeManager.Instance.FadeTo(1.0f, fadeTime);
        }

        public virtual void OnCombatFinished()
        {
            // The wolf stops listening for combat end before it is disabled.
            LWCombatManager.OnCombatFinishedEvent -= owner.OnCombatFinished;
            throw new LWChangeStateException(owner.DISABLED);
        }
		
		public virtual void OnNotification(string message, LWFighter sender=null)
		{
		    switch(message)
		    {
		        case "StartOutro":
				if (!this.outroStarted)
	            {
					outroStarted = true;
	                // The outro is deferred until ATTACK's OnExit raises OnAttackFinished, so an
	                // attack in progress finishes first.
	                owner.OnAttackFinished += owner.StartOutro;
	            }
				break;
				
		        case "Disable":
		            throw new LWChangeStateException(owner.DISABLED);
		    }
        }
		
		public virtual void OnCombatLocked(LWFighter locker)
		{
		    // Locking pauses the timers and cooldown, and unlocking restarts them. EXITING and
		    // DISABLED override these to do nothing.
		    owner.PauseTimers();
		}
		
		public virtual bool AcceptLockRequest(LWFighter unlocker)
		{
		    // Lock requests are refused by default. SPAWN and ATTACK accept any fighter other than
		    // the wolf itself.
		    return false;
		}
		
		public virtual void OnCombatUnlocked(LWFighter unlocker)
		{
		    owner.RestartTimers();
		}
		
		public override void OnExit()
		{
		}
    }
	
	private class Init : LWWolfState
	{
	    public Init(LWWolf owner) : base(owner) {}

        /// <summary>
        /// One-time setup. The cooldown exists before any attack can query it, and animations are
        /// registered into the sequence created in Awake.
        /// </summary>
        public override void OnEnter()
        {
            // Random select next action rate
            this.owner.RandomizeActionRate();

            LWCombatManager.OnCombatFinishedEvent += owner.OnCombatFinished;

            owner.CreateTechniqueCooldown();
            
            owner.InitBaseSoundBank();
            
            owner.AddAnimations();
            owner.AddDefaultGfxs();
        }


        public override void OnUpdate()
        {
            // Setup lasts a single update. The wolf then waits hidden in DISABLED until a "Summon"
            // notification arrives.
            throw new LWChangeStateException(owner.DISABLED);
        }
    }

    private class Spawn : LWWolfState
    {
        public Spawn(LWWolf owner) : base(owner) {}

        /// <summary>
        /// The wolf is placed at the player's position facing enemy spawn point 0, made visible,
        /// and plays its intro technique while holding the combat lock.
        /// </summary>
        public override void OnEnter()
        {
            Log.LogInfo("WOLF: enter SPAWN");
            {
				owner.transform.position = LWArenaManager.combatManager.GetPlayer().transform.position;
	            owner.transform.LookAt(LWArenaManager.combatManager.GetEnemySpawnPoint(0));
	            owner.SetVisible(true);
	            owner.SetCurrentTechnique(this.owner.wolfState.IntroTechnique);
	            owner.ApplyTechnique(owner.currentTechnique, true);
	            
				LWArenaManager.combatManager.Lock(owner);
			}
        }
		
        public override void OnUpdate()
        {
            base.OnUpdate();
            // When the intro ends, the player turns to its target and the wolf goes straight to
            // ATTACK without passing through IDLE.
            if (this.owner.CurrentTechniqueComplete())
            {
                LWArenaManager.combatManager.GetPlayer().RotateToTarget();
                throw new LWChangeStateException(this.owner.ATTACK);
            }
        }
		
		public override bool AcceptLockRequest(LWFighter unlocker)
		{
		    return this.owner != unlocker;
		}

        public override void OnExit()
        {
        }
    }
	
	private class Idle : LWWolfState
	{
	    public Idle(LWWolf owner) : base(owner) {}
		
		public override void OnEnter()
        {
            Log.LogInfo("WOLF: enter IDLE");
            // The wolf is offset from the player and turned from identity by rotation degrees
            // about its own Y axis; for example, 90 gives a quarter turn.
            owner.transform.localPosition = LWArenaManager.combatManager.GetPlayer().transform.localPosition + owner.positionOffset;
            owner.transform.localRotation = Quaternion.identity;
            owner.transform.Rotate(0, owner.rotation, 0, Space.Self);
            
            owner.PlayIdleAnimation(false);
            
            if (owner.OnIdleEnter != null)
            {
                owner.OnIdleEnter();
            }
        }

        public override void OnExit()
        {
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Check wait animation
            owner.UpdateWaitAnimation();
            
            // For example, with a last action at 30 seconds and a rate of 6, CanAttack is checked
            // every frame from 36 seconds on.
            if (Time.timeSinceLevelLoad - owner.lastActionTime >= owner.actionRate && owner.CanAttack())
            {
                throw new LWChangeStateException(owner.ATTACK);    
            }
        }
	}

    private class Attack : LWWolfState
	{
        public Attack(LWWolf owner) : base(owner) {}

        public override void OnEnter()
        {
            Log.LogInfo("WOLF: enter ATTACK");
            owner.transform.position = LWArenaManager.combatManager.GetPlayer().transform.position;
            owner.Target = LWArenaManager.combatManager.GetPlayerTarget();
            Vector3 targetPos = owner.Target.transform.position;
            // Flattening the height keeps LookAt to a turn around the vertical axis.
            targetPos.y = owner.transform.position.y;
            owner.transform.LookAt(targetPos);
            LWArenaManager.combatManager.GetPlayer().RotateToTarget();

            owner.PauseTimers();
            
            bool isCritic = owner.ComputeAttackCriticalness();
            
            LWArenaManager.combatManager.Lock(owner);
            
            // A new delay is drawn and the time is stamped at the start of the attack, so IDLE's
            // wait counts from here, not from the attack's end.
            owner.RandomizeActionRate();
			owner.lastActionTime = Time.timeSinceLevelLoad;
			// IDLE's UpdateWaitAnimation therefore starts in its delay phase.
			owner.currentWaitClip = null;
            
            LWItemTechnique technique = owner.GetTechniqueFromTarget(LWItemTechniqueTags.Wolf_Attack);
            owner.SetCurrentTechnique(technique);
            
            // Play selected technique
            owner.ApplyTechnique(owner.currentTechnique, true);
            
            owner.attackIndex = 0;
            owner.NotifyAttack(isCritic);
            
            LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetPlayerTarget(), "WolfStartAttack");

        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (this.owner.CurrentTechniqueComplete())
            {
                // The chain follows each technique's first child, and every hit after the opening
                // one uses attackIndex 1. A technique with no children ends the attack, releases
                // the lock and returns to IDLE.
                if (this.owner.currentTechnique.ChildTechniques.Count > 0)
                {
                    owner.SetCurrentTechnique(this.owner.currentTechnique.ChildTechniques[0]);
                    owner.ApplyTechnique(owner.currentTechnique, true); 
                    owner.attackIndex = 1;
                    bool isCritic = owner.ComputeAttackCriticalness();
                    owner.NotifyAttack(isCritic); 
                }
                else
                {                    
                    LWArenaManager.combatManager.Unlock(owner);
                    throw new LWChangeStateException(owner.IDLE);
                }
            }
        }
        
        public override bool AcceptLockRequest(LWFighter unlocker)
		{
		    return this.owner != unlocker;
		}

        public override void OnExit()
        {
            // Starts the wolf's cooldown, raises OnAttackFinished, which may trigger a pending
            // outro, and then notifies the player with an empty message.
            this.owner.techniqueCooldown.Play(false);


            if (this.owner.OnAttackFinished != null)
            {
                this.owner.OnAttackFinished();
            }
			LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetPlayer(), string.Empty);
        }
	}
	
	private class Exiting : LWWolfState
	{
	    public Exiting(LWWolf owner) : base(owner) {}
		
		public override void OnBeginSlowMotion(float fadeTime)
		{
		}
		
		/// <summary>
		/// The wolf takes the combat lock, tells the player the exit has started, then plays the
		/// exit technique with the default camera change. Unlock, combat end and slow-motion start
		/// are ignored while exiting.
		/// </summary>
		public override void OnEnter()
        {
			Log.LogInfo("WOLF: enter EXITING");
			
			LWArenaManager.combatManager.Lock(owner);
            owner.SetCurrentTechnique(this.owner.wolfState.ExitTechnique);
			LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetPlayer(), "WolfStartExit");
			
            owner.ApplyTechnique(owner.currentTechnique); 
           
        }

        public override void OnCombatUnlocked(LWFighter unlocker)
        {
        }
		
        public override void OnUpdate()
        {
            base.OnUpdate();
			
			// When the exit animation ends, the player is notified, the lock is released and the
			// wolf is disabled.
			if (this.owner.CurrentTechniqueComplete())
            {
				LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetPlayer(), "WolfEndExit");
				LWArenaManager.combatManager.Unlock(owner);
				throw new LWChangeStateException(owner.DISABLED);
            }	
        }
		
		public override void OnCombatFinished()
		{
		}
	}
	
	private class Disabled : LWWolfState
	{
	    public Disabled(LWWolf owner) : base(owner) {}
	    
		public override void OnBeginSlowMotion(float fadeTime)
		{
		}
		
		/// <summary>
		/// Hides the wolf. Lock, unlock, exit, combat end and slow-motion start are all ignored,
		/// and only "Summon" leaves this state, moving to SPAWN.
		/// </summary>
		public override void OnEnter()
        {
			Log.LogInfo("WOLF: enter DISABLED");
            owner.SetVisible(false);
        }
		
		public override void OnCombatLocked(LWFighter locker)
		{
		}
		
		public override void OnCombatUnlocked(LWFighter unlocker)
		{
		}
		
		public override void OnExiting()
		{
		}
		
		public override void OnCombatFinished()
		{
		}
		
		public override void OnNotification(string message, LWFighter sender=null)
		{
		    switch(message)
		    {
		        case "Summon":
                throw new LWChangeStateException(owner.SPAWN);
		        default:
		            break;
		    }
        }
    }
	#endregion
}
