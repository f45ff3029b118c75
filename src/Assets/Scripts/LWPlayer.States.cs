/*
 * Holds the player's combat states. Each nested class derives from LWPlayerState and reacts to
 * enter, update, exit, input and combat callbacks. A state leaves by throwing
 * LWChangeStateException with one of the owner's state objects, which also aborts the rest of the
 * throwing method. Init wires up the player and passes to Intro, which holds combat locked while
 * the intro plays and then hands over to Idle. Idle turns button presses into techniques and Kai
 * states, and Attack, BeltAction, Stagger and Damage come back to Idle. Several states take the
 * combat manager's lock for the owner, and their paths back to Idle call Unlock(owner), so any new
 * exit path needs the same pairing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.pix.loneWolf.rest;

public partial class LWPlayer : LWFighter
{
    /// <summary>
    /// Set-up state. OnEnter binds camera, health callback, sounds, animations, equipment, tactical
    /// time, effects, GUI and telekinesis objects, and the first OnUpdate moves on to Intro, so all
    /// of this is in place before the intro plays.
    /// </summary>
    private class Init : LWPlayerState
    {
        public Init(LWPlayer owner) : base(owner)
        {
        }

        override public void OnEnter()
        {
            Log.LogInfo("PLAYER: enter INIT");

            // Lightning effects stay paused from here until Intro.OnExit resumes them, so they are
            // frozen for the whole intro.
            LightningFX.Pause();

            owner.playerCamera.SetTarget(owner.cameraTarget, false);
            // The player hierarchy must contain a child named CameraController that carries
            // LWAnimatedCameraController for this lookup to yield a controller.
            owner.playerCamera.defaultController = owner.transform.FindChild("CameraController").GetComponent<LWAnimatedCameraController>();
            // lookAtDir is a world-space point one unit in front of the player, not a direction.
            // For example, position (0,0,0) facing (0,0,1) gives (0,0,1). Idle and Attack lerp it
            // toward desiredLookAtDir and LookAt it, so starting both equal keeps the player from
            // turning on the first frame.
            owner.lookAtDir = owner.transform.position + owner.transform.forward;
            owner.desiredLookAtDir = owner.lookAtDir;
            // Routes health depletion to the owner's OnHealthFinished handler.
            owner.playerState.Health.OnFinished = owner.OnHealthFinished;

            owner.InitBaseSoundBank();

            owner.AddDefaultAnimations();
            owner.AddDefaultSoundCues();
            owner.AddDefaultGfxs();
            owner.ApplyEquipment();
            owner.InstantiateKaiTechniquesUpdaters();

            owner.tacticalTime = owner.GetComponent<LWTacticalTime>();
            // Both callbacks are attached before playerState.InitTacticalTime receives the
            // component, so they are in place whenever its countdown or cooldown finishes.
            owner.tacticalTime.onCountdownComplete = owner.OnTacticalCountdownComplete;
            owner.tacticalTime.onCooldownComplete = owner.OnTacticalCooldownComplete;
            owner.playerState.InitTacticalTime(owner.tacticalTime);

            owner.lonewolfFx.Init();

            // Init gui
            owner.InitPlayerGui();

            // FindObjectsOfType returns only the throwables loaded and active at this moment. Ones
            // spawned later are not in the array that InitTelekinesisObjects works on.
            owner.telekinesisObjects = FindObjectsOfType(typeof(LWTelekinesisThrowable)) as LWTelekinesisThrowable[];
            owner.InitTelekinesisObjects();
        }

        override public void OnUpdate()
        {
            base.OnUpdate();

            // Init lasts a single update: after the base update it always switches to INTRO.
            throw new LWChangeStateException(owner.INTRO);
        }
    }

    private partial class LWPlayerState : LWActorState
    {
        /// <summary>
        /// Starts the dodge quick-time event, but only when the recorded defense response is DODGE;
        /// any other response leaves it untouched.
        /// </summary>
        public virtual void OnDodgeNotification()
        {
			if(owner.skirmishData.defenseData.responseType == AttackResponseType.DODGE)
			{
	            LWPrecisionSwipeQTEDescriptor desc = owner.playerState.GetDodgeQTEDescriptor(owner.skirmishData.attackData.attackTechnique.DodgeDifficulty);

	            // The time available is the gap between the dodge notification and the end of the
	            // attack's QTE window, then cut to 80 percent.
	            float time = owner.skirmishData.attackData.endOfQte - owner.skirmishData.attackData.timeOfDodgeNotification;
	            time *= 0.8f; // 20% reduction of the QTE duration :D!

	            LWPrecisionSwipeQTE qte = LWArenaManager.guiManager.precisionSwipeQTE;

	            // Setup runs before the optional flip, so the flip acts on the freshly configured
	            // swipe. Only descriptors marked CanBeFlipped can be mirrored.
	            qte.Setup(desc, false);
	            if (desc.CanBeFlipped && owner.ShouldDirectionalQTEBeFlipped())
	            {
	                qte.FlipHorizontally();
	            }

	            // Passes the share of the descriptor's full duration that fits in the window,
	            // capped at 1. For example, endOfQte 2.5 and notification 1.5 give 1.0 × 0.8 =
	            // 0.8. With TotalDuration 1.6 that is 0.5; with TotalDuration 0.5 it would be 1.6
	            // and is capped to 1.0.
	            owner.ActivatePrecisionSwipeQTE(Mathf.Min(time / desc.TotalDuration(), 1.0f));
			}
        }

        /// <summary>
        /// Records a dodge as the defense and switches to a random arena camera at the attacking
        /// enemy's spawn point before showing the directional QTE tutorial.
        /// </summary>
        private void OnDodgeResponse()
        {
            owner.skirmishData.defenseData.responseType = AttackResponseType.DODGE;
            LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ARENA, LWArenaManager.combatManager.GetAttackingEnemy().SpawnPoint, false);

                // Tutorial!
            LWArenaManager.guiManager.ShowTutorialPopup("CombatPrecDirQTE");
        }

        /// <summary>
        /// Same as the dodge response, but records a parry and shows the precision QTE tutorial.
        /// </summary>
        private void OnParryResponse()
        {
            owner.skirmishData.defenseData.responseType = AttackResponseType.PARRY;
            LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ARENA, LWArenaManager.combatManager.GetAttackingEnemy().SpawnPoint, false);

                // Tutorial!
            LWArenaManager.guiManager.ShowTutorialPopup("CombatPrecisionQTE");
        }

        /// <summary>
        /// Sends the player to DEATH from whichever state is active, without running that state's
        /// own death checks.
        /// </summary>
        public void ForceDeath()
        {
			throw new LWChangeStateException(owner.DEATH);
        }

        /// <summary>
        /// Does nothing by default; Idle overrides it to cross-fade to the standard idle clip.
        /// </summary>
        public virtual void PlayStandardIdleAnimation()
        {
        }

        public override void OnExit()
        {
        }
    }

    private class Intro : LWPlayerState
	{
		/// <summary>
		/// INTRO lasts while the player's intro technique animates. POST_INTRO waits until an
		/// unlock sets exit.
		/// </summary>
		private enum IntroState
		{
			INTRO,
			POST_INTRO
		}

		private IntroState state;
		/// <summary>
		/// Set by OnCombatUnlocked and read in POST_INTRO; it is reset on every entry.
		/// </summary>
		private bool exit;

		public Intro(LWPlayer owner) : base(owner)
		{
		}

        public override void OnEnter()
        {
        	Log.LogInfo("PLAYER: enter INTRO");

            // The lock keeps enemies from acting until the player's intro releases it.
            LWArenaManager.combatManager.Lock(owner);	// block player combat until intro has been played

			// NOTE: only used for ghost demo!
            foreach (BuffId buff in owner.playerState.InitialBuffs)
            {
            	// Each initial buff is applied through ApplyDebuff, so they start as active
            	// effects on the player.
            	owner.ApplyDebuff(buff);
            }

			// In a meditation ambush, every Kai technique cooldown starts at once.
			if (owner.playerState.IntroType == IntroType.MEDITATION_AMBUSH)
            {
                foreach (LWTacticalCooldown cooldown in owner.kaiTechniquesCooldown)
                {
                    cooldown.Play(false);
                }
            }

            // During a boss intro the player skips its own intro animation and waits in
            // POST_INTRO. The player camera is not activated here, so OnCombatUnlocked sets it up
            // later.
            if (LWArenaManager.combatManager.BossIntro)
            {
                state = IntroState.POST_INTRO;
                owner.CrossFadeToIdle();
            }
            else
            {
                state = IntroState.INTRO;
    			LWItemTechnique introTechnique = owner.playerState.IntroTechnique;
    			owner.SetCurrentTechnique(introTechnique);
    			// Body and camera animations both run on owner.animationSequence, which keeps them
    			// in step.
    			owner.animationSequence.Play(introTechnique.AnimationClips, introTechnique.Crossfade);
    
    			// Play camera animation.
                owner.ActivatePlayerCamera();
    			owner.playerCamera.PlayAnimation(introTechnique.CameraAnimationClips, false, owner.animationSequence);
    
    			// Timers stay paused while the intro animation plays.
    			owner.PauseTimers();
            }

            exit        = false;

            owner.HideAllGui();
        }

        /// <summary>
        /// Lets other fighters lock combat only while the player's intro animation is still
        /// playing. An enemy asking during INTRO gets true; the owner itself, or anyone during
        /// POST_INTRO, gets false.
        /// </summary>
        public override bool AcceptLockRequest(LWFighter unlocker)
        {
            if (unlocker != owner && state == IntroState.INTRO)
                return true;

            return false;
        }

        /// <summary>
        /// An unlock by the owner always ends the intro. An unlock by another fighter counts only
        /// once the intro animation has finished. In a boss intro it also initializes and activates
        /// the player camera, which OnEnter skipped.
        /// </summary>
        public override void OnCombatUnlocked(LWFighter unlocker)
        {
            base.OnCombatUnlocked(unlocker);

            if (unlocker != owner)
            {
                if (state != IntroState.INTRO)
                {
                    if (LWArenaManager.combatManager.BossIntro)
                    {
                        owner.playerCamera.Initialize();
                        owner.ActivatePlayerCamera();
                    }
                    exit = true;
                }
            }
            else
                exit = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            switch (state)
            {
                case IntroState.INTRO:
                    if (owner.CurrentTechniqueComplete())
                    {
                        // The state moves to POST_INTRO before the camera manager is notified and
                        // the owner's lock is released, so the intro animation is not treated as
                        // still playing while that happens.
                        state = IntroState.POST_INTRO;

                        // NOTE: we're assuming that nothing interesting will happen between the intro anim end and the textpad show up

                        // Notify we are finished with the intro! (combat manager then will notify to enemies)
                        LWArenaManager.cameraManager.OnIntroAnimationFinished();

                        LWArenaManager.combatManager.Unlock(owner);
                        owner.CrossFadeToIdle();
                    }
                    break;

                // This state exists for cases when CombatManager locks player,
                // while haven't let finished Player intro animation yet.
                // In such cases, we will stay in this state until the CombatManager sends the command to Unlock playercombat.
                case IntroState.POST_INTRO:
                    // The switch to IDLE waits for the exit flag, so a lock taken by another
                    // fighter keeps the player here until that fighter unlocks.
                    if (exit)
                        throw new LWChangeStateException(owner.IDLE);
                    break;
            }
        }

        public override void OnExit()
		{
		    // Undoes the pause from Init and the GUI hiding from Intro.OnEnter.
		    LightningFX.Resume();

		    owner.InitConsumablePowers();

            owner.ShowAllGui();

            // If tactical time starts inactive, the player acts first and gets the your-turn
            // banner and sound; otherwise the enemy-turn GUI element is disabled.
            if (owner.playerState.TacticalTimeStartState == LWTacticalTime.State.INACTIVE)
            {
                owner.ShowGui("LonewolfGUI_YourTurn");
                owner.PlaySound("sfx_combat_gui_yourturn");
            }
            else
                owner.DisableGui("LonewolfGUI_EnemyTurn");


            GameState gameState = LWApplication.GetInstance().CurrentGame;
            LWCombatManager combatManager = LWArenaManager.combatManager;

            // The first available enemy becomes both the current and the selected target, so
            // Idle's later compare of selectedTarget and target starts out equal.
            owner.target = combatManager.GetFirstAvailableEnemy();
            owner.SelectedTarget = owner.Target;

            // Starts an analytics timed event whose string array alternates keys and values:
            // session, difficulty, the four weapon descriptions and the restart count.
            Flurry.BeginTimedEvent("COMBAT", new string[]{
                                         "session", combatManager.combatSession.name,
                                         "difficulty", gameState.CurrentDifficultyLevel.ToString(),
                                         "mainWeapon", owner.mainWeapon.Description(false),
                                         "secondaryWeapon", owner.secondaryWeapon.Description(false),
                                         "rangedWeapon", owner.rangedWeapon.Description(true),
                                         "swordOfTheSun", owner.swordOfTheSun.Description(false),
                                         "previousTries", gameState.GameRestartCounter.ToString()});
        }
	}

    /// <summary>
    /// Resting state between actions. It handles weapon, Kai, belt and wheel input, passes damage
    /// on to DAMAGE or DEATH, and keeps the player turned toward desiredLookAtDir.
    /// </summary>
    private class Idle : LWPlayerState
	{
        /// <summary>
        /// Wounded flag from the previous frame, used to spot the change from wounded to not
        /// wounded.
        /// </summary>
        private bool wasWounded = false;

        public Idle(LWPlayer owner) : base(owner)
        {
        }

        public override void OnEnter()
        {
        	Log.LogInfo("PLAYER: enter IDLE");
            wasWounded = owner.playerState.IsWounded();

            owner.CrossFadeToIdle();

            // Does the same work as OnCombatUnlocked for the case where combat is already unlocked
            // when Idle is entered.
            if (LWArenaManager.combatManager.IsCombatUnlocked())
            {
                owner.ShowGeneralTutorial();
                owner.ActivatePlayerCamera();

                // When the selected target differs from the current one, the selection is pushed
                // back through the Target and SelectedTarget setters so both agree.
                if (owner.selectedTarget != owner.target)
                {
                    owner.Target = owner.selectedTarget;
                    owner.SelectedTarget = owner.selectedTarget;
                }
            }

            // The breath effect depends on a global shader flag and is stopped again in OnExit.
            if (LWShaderGlobals.singleton.emitBreath)
                owner.ActivateGfx("breath_fx");

            if (owner.OnIdleEnter != null)
                owner.OnIdleEnter();
        }

        public override void OnExit()
        {
            owner.gfxManager.StopLoopingGfx("breath_fx");

            if (owner.OnIdleExit != null)
                owner.OnIdleExit();
        }

        /// <summary>
        /// Death is immediate only when the attack neither postpones death nor causes heavy damage.
        /// In the other cases the player goes to DAMAGE even if dead, and Damage checks IsDead
        /// again once its back-in-position or wake-up animation completes.
        /// </summary>
        public override void OnDamage(float damagePoints = 0)
        {
            owner.SetDamageTechnique(null);
            ApplyDamage(damagePoints);

            if (owner.IsDead() && !owner.skirmishData.attackData.attackTechnique.PostponeDeath && !owner.skirmishData.attackData.causeHeavyDamage)
                throw new LWChangeStateException(owner.DEATH);

            if (owner.OnDamageEvent != null)
                owner.OnDamageEvent();
            throw new LWChangeStateException(owner.DAMAGE);
    	}

        /// <summary>
        /// Acts on any difficulty other than Hard, and on Hard only while combat is unlocked. With
        /// the powers wheel fully open, a click releases the wheel's combat lock outside Hard,
        /// matching the lock that OnKaiButtonPressed takes only outside Hard.
        /// </summary>
        public override void OnClick()
        {
            GameState.DifficultyLevel difficulty = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;
            if (difficulty != GameState.DifficultyLevel.Hard || (difficulty == GameState.DifficultyLevel.Hard && LWArenaManager.combatManager.IsCombatUnlocked()))
            {
                if (owner.IsPowersWheelCompletelyOpened())
                {
                    if (difficulty != GameState.DifficultyLevel.Hard)
                        LWArenaManager.combatManager.Unlock(owner);

                    if (owner.tacticalTime.state == LWTacticalTime.State.INACTIVE)
                        owner.ShowGui("canceled");
                }
            }
        }

        public override void OnCombatUnlocked(LWFighter unlocker)
        {
            base.OnCombatUnlocked(unlocker);

            owner.ShowGeneralTutorial();
            owner.ActivatePlayerCamera();

            if (owner.selectedTarget != owner.target)
            {
                owner.Target = owner.selectedTarget;
                owner.SelectedTarget = owner.selectedTarget;
            }
        }

        public override void OnUpdate()
        {
            // The outro can start only from Idle, while the combat manager is playing its outro
            // and combat is unlocked.
            if (LWArenaManager.combatManager.playingOutro && LWArenaManager.combatManager.IsCombatUnlocked())
                owner.StartOutro();

            // Cross-fades again when the player stops being wounded, so the idle animation matches
            // the new condition.
            if (!owner.playerState.IsWounded() && wasWounded)
                owner.CrossFadeToIdle();

            wasWounded = owner.playerState.IsWounded();

            if (!owner.lockOrientationOnAttack && !owner.lockOrientation)
            {
                // Each frame closes 6 × deltaTime of the remaining gap. At 60 fps that is 0.1, or
                // 10 percent per frame; at 30 fps it is 0.2. Turning is skipped while either
                // orientation lock is set.
                owner.lookAtDir = Vector3.Lerp(owner.lookAtDir, owner.desiredLookAtDir, 6.0f*Time.deltaTime);

                owner.transform.LookAt(owner.lookAtDir);
            }

        }

        override public void OnBeltActionButtonPressed(LWBeltActionButton button)
        {
            // The analytics event is logged on every press, including presses ignored because
            // combat is locked.
            Flurry.LogEvent("COMBAT_BELT_ACTION", new string[]{"action", button.Technique.FriendlyName, "session", LWApplication.GetInstance().CurrentGame.CurrentCombatSessionName
});
            if (LWArenaManager.combatManager.IsCombatUnlocked())
            {
                // The chosen belt item is remembered so that BeltAction.OnExit can consume it and
                // start cooldowns for matching items.
                owner.selectedBeltItem  = button.item;
                owner.ExecuteTechnique(button.Technique);
            }
        }

        /// <summary>
        /// The selected weapon becomes the attacking weapon. With the Sword of the Sun, every other
        /// unlocked technique's cooldown is started. If the main weapon lacks the pressed
        /// technique, the attack falls back to the secondary weapon.
        /// </summary>
        override public void OnWeaponActionButtonPressed(LWTechniqueButton button)
        {

            if (LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel != GameState.DifficultyLevel.Hard)
                LWArenaManager.combatManager.HideEnemiesGui();

            owner.gui.HideBelt();
            owner.ClosePowersWheel(button.Technique.FriendlyName);
            owner.attackingWeapon = owner.selectedWeapon;

            if (owner.attackingWeapon == owner.swordOfTheSun)
            {
                if (owner.OnKaiTechniqueSelected != null)
                    owner.OnKaiTechniqueSelected();

                // Play cooldown effect in SOTS if kai technique is selected
                int numUnlockedTechniques = owner.playerState.GetNumUnlockedTechniques(owner.swordOfTheSun.weaponData);
                List<LWItemTechnique> unlockedTechniques = owner.playerState.GetTechniques(owner.swordOfTheSun.weaponData);
                // Treats the first numUnlockedTechniques entries of the technique list as the
                // unlocked ones. For example, with 4 techniques of which 2 are unlocked, pressing
                // entry 0 starts the cooldown of entry 1 only.
                for (int i = 0; i < numUnlockedTechniques; ++i)
                {
                    if (unlockedTechniques[i] != button.Technique)
                        owner.swordOfTheSun.GetTechniqueCooldown(unlockedTechniques[i]).Play(false);
                }
            }

            // Check if it has the technique
            if (owner.selectedWeapon == owner.mainWeapon && !owner.playerState.HasTechnique(owner.mainWeapon.weaponData, button.Technique))
            {
                owner.attackingWeapon = owner.secondaryWeapon;
            }

            owner.ExecuteTechnique(button.Technique);
        }

        override public void OnKaiActionButtonPressed(LWTechniqueButton button)
        {
            if (LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel != GameState.DifficultyLevel.Hard)
                LWArenaManager.combatManager.HideEnemiesGui();

            owner.gui.HideBelt();
            owner.ClosePowersWheel(button.Technique.FriendlyName);
            owner.SetCurrentTechnique(button.Technique);

            // ACHIEVEMENT: KAI TORRENT - 036
            owner.GetAchievementsInfo().numKaiTechniquesDone++;
            // The counter grows with every Kai technique. The achievement is reported only when it
            // equals 3 exactly, so later techniques do not report it again.
            if (owner.GetAchievementsInfo().numKaiTechniquesDone == 3)
            {
                Log.LogInfo("ACHIEVEMENT 16 UNLOCKED! KAI TORRENT!");

                Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.036", true);
            }


            if (owner.OnKaiTechniqueSelected != null)
                owner.OnKaiTechniqueSelected();

            // Tags are checked in this order and the first match wins. A technique with none of
            // these tags leaves the player in Idle with only the current technique changed.
            if (button.Technique.HasTag(LWItemTechniqueTags.Telekinesis))
            {
                throw new LWChangeStateException(owner.KAI_FOCUS);
            }
            else if (button.Technique.HasTag(LWItemTechniqueTags.Mind_Blast))
            {
                throw new LWChangeStateException(owner.MIND_BLAST);
            }
            else if (button.Technique.HasTag(LWItemTechniqueTags.Sixth_Sense))
            {
                throw new LWChangeStateException(owner.SIXTH_SENSE);
            }
            else if (button.Technique.HasTag(LWItemTechniqueTags.Camouflage) || button.Technique.HasTag(LWItemTechniqueTags.Survival) ||
                    button.Technique.HasTag(LWItemTechniqueTags.Weapon_Skill) || button.Technique.HasTag(LWItemTechniqueTags.Animal_Kinship))
            {
                // Based on global debuff remaining
                owner.kaiGlobalCooldown.cooldownTime = owner.GetBuffByType(owner.currentTechnique.Debuff).time;
                // The global Kai cooldown lasts as long as the debuff that this technique applies
                // still has to run. currentTechnique is the pressed technique, set just above.
                owner.kaiGlobalCooldown.Play(true);

                owner.gui.kaiActionSelector.GetComponent<LWKaiButton>().Setup(owner.kaiGlobalCooldown, owner.KaiGlobalCooldownFinished);

                throw new LWChangeStateException(owner.KAI_ACTION);
            }
            else if (button.Technique.HasTag(LWItemTechniqueTags.Healing))
            {
                throw new LWChangeStateException(owner.KAI_ACTION);
            }
        }

        /// <summary>
        /// Toggles the Kai wheel. A fully open wheel is closed, its lock released, and weapons and
        /// belt re-enabled. Otherwise the wheel opens with weapons and belt disabled. Outside Hard,
        /// opening also locks combat and sets lockedByPowersWheel; on Hard there is no lock, so
        /// enemies keep acting.
        /// </summary>
        override public void OnKaiButtonPressed()
        {
            // Only allow opening kai wheel when combat unlocked
            GameState.DifficultyLevel difficulty = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;
            if (difficulty != GameState.DifficultyLevel.Hard || (difficulty == GameState.DifficultyLevel.Hard && LWArenaManager.combatManager.IsCombatUnlocked()))
            {
                if (LWArenaManager.guiManager.powersWheel.IsCompletelyOpen())
                {
                    LWArenaManager.combatManager.Unlock(owner);
                    owner.ClosePowersWheel(null);

                    // Resume
                    owner.EnableWeapons();
                    owner.gui.EnableBelt();
                }
                else
                {
                    // In normal/hardcore mode, opening the kai wheel implies waiting until enemies are ready (only difference between both modes)
                    if (difficulty != GameState.DifficultyLevel.Hard)
                    {
                        owner.lockedByPowersWheel = true;
                        LWArenaManager.combatManager.Lock(owner);
                    }

                    owner.OpenKaiWheel();

                    LWArenaManager.combatManager.ShowEnemiesGui();

                    // Pause
                    owner.DisableWeapons();
                    owner.gui.DisableBelt();
                }

            }
        }

        public override void PlayStandardIdleAnimation()
        {
            owner.animationSequence.CrossFade(owner.playerState.StandardIdleAnimation);
        }
	}

    /// <summary>
    /// Plays a weapon technique and its combo chain. BEFORE_ATTACK lasts one frame to check for a
    /// clash, ATTACK runs each technique step, and BACK_IN_POSITION plays the return animation
    /// before Exit picks DEATH, WIN or IDLE.
    /// </summary>
    private class Attack : LWPlayerState
	{
        private enum AttackState
        {
            BEFORE_ATTACK,
            ATTACK,
            BACK_IN_POSITION
        }

        private AttackState state;
        private float attackNotificationTimer;
        private float attackNotificationTime;

        public Attack(LWPlayer owner) : base(owner)
        {
        }

        public override void OnEnter()
        {
        	Log.LogInfo("PLAYER: enter ATTACK");

            // comboHits counts technique steps: 1 for the opening step, then one more per combo
            // step. It therefore reaches 3 on the second chained step.
            owner.comboHits = 1;
            owner.GetAchievementsInfo().kaiTacticianStarted = false;

          	state = AttackState.BEFORE_ATTACK;

        	// With a postponed notification, the target's skirmish data is reset so the checks
        	// below and in OnUpdate do not read a stale defense; the notification is sent later
        	// from OnExecuteCombo.
        	if (!owner.currentTechnique.PostponeAttackNotification)
        		owner.NotifyAttack(1.0f, true);
        	else
        		owner.Target.skirmishData.Reset();

            LWArenaManager.combatManager.Lock(owner);

        	owner.ApplyTechnique(owner.currentTechnique, true);

            DefenseData targetDefenseData = owner.Target.skirmishData.defenseData;
            if (targetDefenseData != null && targetDefenseData.responseType == AttackResponseType.CLASH)
            {
                LWArenaManager.guiManager.ShowTutorialPopup("CombatChargeQTE");
            }
            else
            {
                owner.ShowQTETutorial(owner.currentTechnique);
            }

            owner.UpgradeTechnique();

            // A ranged weapon is equipped and readied here. With the Sword of the Sun, standard
            // equipment is hidden and active buffs are paused until OnExit resumes them.
            if (owner.attackingWeapon.HasTag(LWInteractiveWeapon.rangedWeaponTag))
            {
                owner.EquipRangedWeapon();
                owner.rangedWeapon.PrepareShoot();
            }
            else if (owner.attackingWeapon.HasTag(LWInteractiveWeapon.swordOfTheSunTag))
            {
                owner.HideStandardEquipment();
                owner.PauseActiveBuffs();
            }
        }

        /// <summary>
        /// Moves the attack on to the first child technique, so ChildTechniques must not be empty.
        /// OnUpdate calls it only when the list has at least one entry.
        /// </summary>
        public override void OnExecuteCombo(float successPercentage, bool qteSuccess)
        {
        	state = AttackState.ATTACK;

            // Set next step
            owner.SetCurrentTechnique((owner.currentTechnique.ChildTechniques[0]));

        	// A postponed notification is still sent once the target is dead.
        	if (!owner.currentTechnique.PostponeAttackNotification || owner.Target.IsDead())
        		owner.NotifyAttack(successPercentage, qteSuccess);

            owner.comboHits++;

            // ACHIEVEMENT: KAI TACTICIAN & KILLING BLOW - 023 & 024
            if (owner.comboHits == 3)
            {
                Achievements.IncreaseTotalCombos();

                if (owner.GetAchievementsInfo().kaiTacticianStarted && owner.Target.skirmishData.defenseData.isMortalAttack)
                {
                    Log.LogInfo("ACHIEVEMENT 03 UNLOCKED! KAI TACTICIAN!");

                    Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.023", true);
                }
            }

            if (owner.Target.skirmishData.attackData.isCritic)
            {
                LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.LW_CRITIC, owner.Target.SpawnPoint, false);
            }


            owner.ApplyTechnique(owner.currentTechnique, true);

            owner.ShowQTETutorial(owner.currentTechnique);
        }


		/// <summary>
		/// Empty on purpose: health running out during an attack changes nothing here, and Exit
		/// checks IsDead once the attack ends.
		/// </summary>
		override public void OnHealthFinished()
		{
		}

		/// <summary>
		/// Order of priority is death, then win, then Idle. The combat lock is released only on the
		/// Idle path.
		/// </summary>
		private void Exit()
		{
            if (owner.IsDead())
                throw new LWChangeStateException(owner.DEATH);
            else if (owner.win)
                throw new LWChangeStateException(owner.WIN);
            else
            {
			    LWArenaManager.combatManager.Unlock(owner);
			    throw new LWChangeStateException(owner.IDLE);
			}
		}

		override public void OnUpdate()
		{
            // The pending event runs on every frame while it is set; this method does not clear
            // it.
            if (owner.pendingEvent != null)
            {
                owner.pendingEvent();
            }

            if (!owner.lockOrientationOnAttack)
            {
                owner.lookAtDir = Vector3.Lerp(owner.lookAtDir, owner.desiredLookAtDir, 6.0f*Time.deltaTime);

                owner.transform.LookAt(owner.lookAtDir);
            }

            switch (state)
            {
                case AttackState.BEFORE_ATTACK:
                    { // NOTE HERE! CLASH!!
                        // The state advances before the clash check, so the clash test happens
                        // only on the first frame.
                        state = AttackState.ATTACK;

                        DefenseData targetDefenseData = owner.Target.skirmishData.defenseData;

                        if (!owner.currentTechnique.PostponeAttackNotification && targetDefenseData != null && targetDefenseData.responseType == AttackResponseType.CLASH)
                        {
                                throw new LWChangeStateException(owner.CLASH);
                        }
                        break;
                    }
                case AttackState.ATTACK:
                    if (owner.CurrentTechniqueComplete())
                    {
                        // Notify the weapon that hit
                        if (owner.OnAttackFinished != null)
                            owner.OnAttackFinished();

                        // Needed to set new animations and effects.
                        if (owner.currentTechnique.BackInPosition)
                        {
                            state = AttackState.BACK_IN_POSITION;

                            owner.SetBackInPositionTechnique();
                            // The second argument is true unless the target's defense is a mortal
                            // attack, and it is always true against GUNZAR. For example, a mortal
                            // attack on any other enemy passes false.
                            owner.ApplyTechnique(owner.currentTechnique, !owner.Target.skirmishData.defenseData.isMortalAttack || owner.Target.GetType() == EnemyType.GUNZAR);  // gunzar has an special BIP
                        }
                        else
                        {
                            // A technique without a back-in-position step continues the combo at
                            // full success while children remain, and otherwise ends the attack.
                            if (owner.currentTechnique.ChildTechniques.Count > 0)
                            {
                                owner.OnExecuteCombo(1.0f, true);
                            }
                            else
                            {
                                Exit();
                            }
                        }
                    }
                    break;
                case AttackState.BACK_IN_POSITION:
                    if (owner.CurrentTechniqueComplete())
                        Exit();
                    break;
            }
        }

        /// <summary>
        /// If the target dodged, it is told so, the enemy-dodge camera plays, and the miss
        /// technique is set so that Stagger applies it on entry.
        /// </summary>
        override public void NotifyDodge()
        {
			if(owner.Target.skirmishData.defenseData.responseType == AttackResponseType.DODGE)
			{
	            owner.NotifyDodgeToTarget();

	            LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ENEMY_DODGE, owner.Target.SpawnPoint, false);
	            owner.SetCurrentTechnique(owner.playerState.MissTechnique);
	            throw new LWChangeStateException(owner.STAGGER);
			}
        }

        /// <summary>
        /// Undoes the Sword of the Sun buff pause, applies any technique or weapon upgrade earned
        /// during the attack, clears the upgrade flags, and unsets the main weapon.
        /// </summary>
        override public void OnExit()
        {
            if (owner.attackingWeapon.HasTag(LWInteractiveWeapon.swordOfTheSunTag))
                owner.ResumeActiveBuffs();

            if (owner.techniqueUpgraded)
                owner.techniqueToUpgrade.ApplyUpgrade();

            if (owner.weaponUpgraded)
                owner.playerState.ApplyMainHandTechniquesUpgrade(owner.attackingWeapon.weaponData);

            owner.techniqueUpgraded = owner.weaponUpgraded = false;
            owner.techniqueToUpgrade = null;
            owner.UnsetMainWeapon();

            // SendMessage calls the method named by OnEnd on every component of the player's
            // GameObject; Unity reports an error when no component has it.
            if (!string.IsNullOrEmpty(owner.currentTechnique.OnEnd))
                owner.gameObject.SendMessage(owner.currentTechnique.OnEnd);
        }

        /// <summary>
        /// Empty: a win during an attack does not switch state here; Exit sends the player to WIN
        /// after the technique completes.
        /// </summary>
        public override void OnWin()
        {
        }
	}

    private class BeltAction : LWPlayerState
	{
        public BeltAction(LWPlayer owner) : base(owner)
        {
        }

        public override void OnEnter()
        {
            Log.LogInfo("PLAYER: enter BELT ACTION");

            // The belt technique runs with combat locked and timers paused; OnExit releases the
            // lock and restarts the timers only if combat is unlocked.
            LWArenaManager.combatManager.Lock(owner);

            owner.ApplyTechnique(owner.currentTechnique, true);

            owner.PauseTimers();

            owner.HideGui("belt");

			owner.HideMainWeapon();

			// The main weapon reappears through ShowMainWeaponAfterBeltAction when the camera
			// manager raises ActivatePlayerCameraEvent, as OnExit's ActivatePlayerCamera call may
			// do.
			LWArenaManager.cameraManager.ActivatePlayerCameraEvent += owner.ShowMainWeaponAfterBeltAction;
        }

		public override void OnUpdate()
		{
			if (owner.CurrentTechniqueComplete())
			{
                if (owner.OnAttackFinished != null)
                    owner.OnAttackFinished();

                if (owner.win)
                    throw new LWChangeStateException(owner.WIN);
                else
                    throw new LWChangeStateException(owner.IDLE);
			}
		}

		/// <summary>
		/// Consumes one use of the selected item. A stack of 3 drops to 2; a stack of 1 empties its
		/// slot and clears that slot's cooldown entry.
		/// </summary>
		public override void OnExit()
        {
            LWArenaManager.combatManager.Unlock(owner);
            owner.ActivatePlayerCamera();

            LWItemContainer belt = LWApplication.GetInstance().CurrentPlayerState.Equipment.Belt;

            // The slot is looked up before the item is decremented or removed, because removal
            // loses it.
            int slot = belt.GetSlotOf(owner.selectedBeltItem);

            if (owner.selectedBeltItem.StackCounter > 1)
            {
                owner.selectedBeltItem.StackCounter -= 1;
            }
            else
            {
                belt.RemoveItemAt(slot);
                owner.beltTechniquesCooldown[slot] = null;
            }

            LWBeltGui beltGui = owner.gui.beltGui.GetComponent<LWBeltGui>();
            beltGui.UpdateSlots();

            // Check other slots with the same item
            LWItemContainer updatedBelt = owner.playerState.Equipment.Belt;
            // Starts the cooldown on every other slot holding an item with the same MainTag. Slots
            // with a null cooldown entry, including the one just emptied, are skipped.
            // selectedBeltItem is still needed here and is cleared only afterwards.
            for (int i = 0;  i < updatedBelt.Slots; ++i)
            {
                if (owner.beltTechniquesCooldown[i] != null && updatedBelt.GetSlotContent(i).MainTag == owner.selectedBeltItem.MainTag)
                {
                    owner.beltTechniquesCooldown[i].Play(false);
                    beltGui.beltButtons[i].StartCooldown();
                }
            }

            if (LWArenaManager.combatManager.IsCombatUnlocked())
            {
                owner.RestartTimers();
                owner.ShowGui("belt");
            }

            owner.selectedBeltItem = null;
        }
	}

    /// <summary>
    /// Plays the current technique, such as the miss set by Attack.NotifyDodge, until OnStaggerEnd
    /// starts back-in-position. When that completes, it unlocks combat and returns to Idle.
    /// </summary>
    private class Stagger : LWPlayerState
    {
        enum StaggerState
        {
            STAGGER,
            BACK_IN_POSITION
        };
        private StaggerState state;

        public Stagger(LWPlayer owner) : base(owner)
        {
        }

        public override void OnEnter()
        {
            Log.LogInfo("PLAYER: enter STAGGER");

            state = StaggerState.STAGGER;
            owner.ApplyTechnique(owner.currentTechnique, true);
        }

        /// <summary>
        /// While staggered the player cannot defend: every incoming attack is recorded with a fresh
        /// defense whose response is DAMAGE.
        /// </summary>
        public override void OnAttackNotification(AttackData attackData)
        {
            owner.skirmishData.attackData.Copy(attackData);
            owner.skirmishData.defenseData = new DefenseData();
            owner.skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
        }

        public override void OnDamage(float damagePoints = 0)
        {
            LWItemTechnique damageAfterClashTechnique = null;
            // When the stagger followed a clash, the target's heavy-damage-after-clash technique
            // is used. Otherwise null is passed, as in Idle.
            if (owner.GetPreviousState() == owner.CLASH)
                damageAfterClashTechnique = owner.GetTechniqueFromTarget(LWItemTechniqueTags.Heavy_Damage_After_Clash);

            owner.SetDamageTechnique(damageAfterClashTechnique);
            ApplyDamage(damagePoints);

            if (owner.IsDead() && !owner.skirmishData.attackData.attackTechnique.PostponeDeath && !owner.skirmishData.attackData.causeHeavyDamage)
                throw new LWChangeStateException(owner.DEATH);
            if (owner.OnDamageEvent != null)
                owner.OnDamageEvent();
            throw new LWChangeStateException(owner.DAMAGE);
        }

        /// <summary>
        /// Any fighter except the player may lock combat while the player is staggered.
        /// </summary>
        public override bool AcceptLockRequest(LWFighter unlocker)
        {
            return unlocker != owner;
        }

        public override void OnStaggerEnd()
        {
            state = StaggerState.BACK_IN_POSITION;
            owner.SetBackInPositionTechnique();
            owner.ApplyTechnique(owner.currentTechnique, true);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            switch (state)
            {
            case StaggerState.STAGGER:
                break;
            case StaggerState.BACK_IN_POSITION:
                if (owner.CurrentTechniqueComplete())
                {
                    LWArenaManager.combatManager.Unlock(owner);
                    throw new LWChangeStateException(owner.IDLE);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Plays a hit reaction. DAMAGE either goes on to back-in-position or returns straight to Idle.
    /// Back-in-position and the wake-up animations finish the same way: death if the player is dead
    /// and death is not postponed, otherwise unlock and Idle.
    /// </summary>
    private class Damage : LWPlayerState
    {
        private enum DamageState
        {
            DAMAGE,
            BACK_IN_POSITION,
            WAKE_UP
        }

        private DamageState state;

        public Damage(LWPlayer owner) : base(owner)
        {
        }

        public override void OnEnter()
        {
            Log.LogInfo("PLAYER: enter DAMAGE");

            state = DamageState.DAMAGE;

            // The running animation is stopped before the damage technique applies, so the
            // reaction starts at once.
            owner.animationSequence.Stop(true);
            owner.ApplyTechnique(owner.currentTechnique, true);

            owner.PlayDamageEffect();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            switch (state)
            {
            case DamageState.DAMAGE:
                if (owner.CurrentTechniqueComplete())
                {
                    if (owner.currentTechnique.BackInPosition)
                    {
                        state = DamageState.BACK_IN_POSITION;
                        owner.SetBackInPositionTechnique();
                        owner.ApplyTechnique(owner.currentTechnique, true);
                    }
                    else
                    {
                        LWArenaManager.combatManager.Unlock(owner);
                        throw new LWChangeStateException(owner.IDLE);
                    }
                }
                break;
            case DamageState.BACK_IN_POSITION:
            case DamageState.WAKE_UP:
                if (owner.CurrentTechniqueComplete())
                {
                    // This check ignores causeHeavyDamage, so a death that Idle or Stagger
                    // deferred for heavy damage takes effect here.
                    if (owner.IsDead() && !owner.skirmishData.attackData.attackTechnique.PostponeDeath)
                        throw new LWChangeStateException(owner.DEATH);
                    LWArenaManager.combatManager.Unlock(owner);
                    throw new LWChangeStateException(owner.IDLE);
                }
                break;
            }

        }

        /// <summary>
        /// Any fighter except the player may lock combat while the player reacts to damage.
        /// </summary>
        public override bool AcceptLockRequest(LWFighter unlocker)
        {
            return unlocker != owner;
        }

        /// <summary>
        /// Re-uses the base damage handling but stays in this state. A DEATH request is passed on.
        /// A DAMAGE request restarts the reaction in place without OnEnter. Any other state request
        /// from the base handler is dropped.
        /// </summary>
        public override void OnDamage(float damagePoints = 0)
        {
            try
            {
                base.OnDamage(damagePoints);
            }
            catch (LWChangeStateException e)
            {
                if (e.GetNextState() == owner.DEATH)
                    throw new LWChangeStateException(owner.DEATH);
                else if (e.GetNextState() == owner.DAMAGE)
                {
                    owner.SetDamageTechnique(null);
                    owner.animationSequence.Stop(true);
                    owner.ApplyTechnique(owner.currentTechnique, true);

                    owner.PlayDamageEffect();

                    if (owner.OnDamageEvent != null)
                        owner.OnDamageEvent();
                }
            }
        }

        /// <summary>
        /// A successful wake-up plays the normal wake-up technique, and OnUpdate finishes it in the
        /// WAKE_UP branch.
        /// </summary>
        public override void OnWakeUpSuccess()
        {
            state = DamageState.WAKE_UP;
            owner.SetCurrentTechnique(owner.playerState.WakeUpTechnique);
            owner.ApplyTechnique(owner.currentTechnique, true);
        }

        /// <summary>
        /// A failed wake-up goes to DEATH if the player is dead; otherwise it resets the cooldown
        /// and plays the wounded wake-up technique.
        /// </summary>
        public override void OnWakeUpFailed()
        {
            if (owner.IsDead())
                throw new LWChangeStateException(owner.DEATH);
            state = DamageState.WAKE_UP;
            owner.ResetCooldown();
            owner.SetCurrentTechnique(owner.playerState.WakeUpWoundedTechnique);
            owner.ApplyTechnique(owner.currentTechnique, true);
        }

        /// <summary>
        /// Parries are not handled while taking damage; the call is only logged.
        /// </summary>
        public override void OnParry()
        {
            Log.LogWarning("Parry received by DAMAGE state");
        }
    }

    private partial class Clash : LWPlayerState
    {
        private ClashState state;

        public Clash(LWPlayer owner) : base(owner)
        {
        }
    }
}
