/*
 * Runs one arena enemy as a state machine. Nested state objects are created in Awake and share
 * this component's fields, and they decide how the enemy reacts to frame updates, incoming
 * attacks, damage, string notifications and combat-lock changes. A state asks for a new state by
 * throwing LWChangeStateException. The public wrappers near the end catch it and call
 * StateTransition, so outside events reach the current state through them. Start registers
 * animations, sounds, effects and per-technique cooldowns, then enters an intro, spawn or idle
 * state. From idle, the action-rate timer picks special techniques that lead to attack, cure,
 * defense or scripted actions, and each incoming attack is resolved into dodge, parry, clash or
 * damage before its damage arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LWEnemy : LWFighter {

	[HideInInspector] 
	public LWEnemyGui gui;

	/// <summary>
	/// World-space shift applied once in Start, before the enemy turns to face the player.
	/// </summary>
	public Vector3 offset;

	/// <summary>
	/// Crossfade flag passed to PlayIdleAnimation when an idle state is entered from a state other
	/// than the other idle state.
	/// </summary>
	public bool crossfadeToIdle = true;

	/// <summary>
	/// Its collider becomes skeletonCollider and its click is routed to OnClick. The collider stays
	/// off until the intro or spawn ends and is switched off again on death.
	/// </summary>
	public GameObject skeletonMaster;
	
	/// <summary>
	/// Parents for the weapon and shield instances created in Awake. EquipSecondaryHand and
	/// EquipMainHand move the main weapon between the two hand slots.
	/// </summary>
	public Transform mainHandSlot;
	public Transform secondaryHandSlot;
	public Transform shieldSlot;
	/// <summary>
	/// Children of this slot are the outfit variants. Awake destroys every child whose name differs
	/// from the enemy state's Outfit.
	/// </summary>
	public Transform outfitSlot;

	[HideInInspector] 
	public Transform mainWeapon;

	[HideInInspector] 
	public Transform secondaryWeapon;
		
	/// <summary>
	/// Passed to the GUI as HeadYOffset in Awake.
	/// </summary>
	public float damageCounterYOffset;

	/// <summary>
	/// Looping breath effect. It starts on idle entry when the shader globals ask for breath, and
	/// stops on idle exit or when a wait clip starts.
	/// </summary>
	public string breathGfx;	
	/// <summary>
	/// bloodGfx plays on normal damage and on death, and bloodSplatGfx on heavy damage. Both go
	/// through ShowDamageFx, which skips them when the attack technique turns damage effects off.
	/// </summary>
	public string bloodGfx;	
	public string bloodSplatGfx;	
	
	/// <summary>
	/// One cooldown per special technique, at the same index as enemyState.SpecialTechniques.
	/// CreateTechniquesCooldown fills it in Start.
	/// </summary>
	protected LWTacticalCooldown[] techniquesCooldown;

	protected Transform transformComponent;
	
	[HideInInspector] public AnimationSequence animationSequence;

	/// <summary>
	/// Wait clip now playing in idle, or null. Paths that leave idle for an action clear it, so
	/// UpdateWaitAnimation does not treat a later animation end as the end of a wait clip.
	/// </summary>
	protected AnimationClip currentWaitClip;
			
	[HideInInspector] 
	public Collider skeletonCollider;

	[HideInInspector] 
	public LWItemTechnique currentTechnique;

	[HideInInspector] 
	public LWTacticalTime tacticalTime;
	
	protected float healProbability;

	/// <summary>
	/// A wait clip plays when Time.timeSinceLevelLoad minus lastWaitTime reaches waitAnimationRate,
	/// a random interval drawn from the enemy state's wait range.
	/// </summary>
	protected float lastWaitTime;
	protected float waitAnimationRate;
	protected float lastActionTime;

	/// <summary>
	/// Seconds the action-rate timer must reach before idle countdown tries special techniques.
	/// RandomizeActionRate redraws it after each pick.
	/// </summary>
	[HideInInspector] public float actionRate;
	
	[HideInInspector] 
	public EnemyState enemyState;

	protected List<Renderer> renderers;
	
	public EnemyItem[] items;
	
	public DissolveAnimator dissolveAnimator;

	/// <summary>
	/// Mirrors the sunder armor state kept by the enemy state. ApplySunderArmor and
	/// RemoveSunderArmor set it, and HasSunderArmor reports it.
	/// </summary>
	protected bool hasSunderArmor = false;

	[HideInInspector]
	public bool forceCriticAttack = false;
	
	[HideInInspector]
	public bool forceDodge = false;
	
	/// <summary>
	/// Scratch answer for TechniquePreCondition. It is reset to false before a technique's
	/// condition handler is sent by name, so that handler must set it to true for the technique to
	/// pass.
	/// </summary>
	[HideInInspector]
	public bool canExecuteSpecialTechnique = false;
	
	/// <summary>
	/// Returned by CanFighterExecuteForcedAttack. canBeSixthSenseTarget below is returned by
	/// CanFighterBeSixthSenseTarget and cleared by CurseWarningEnd.
	/// </summary>
	[HideInInspector]
	public bool canExecuteForcedAttack = true;
	
	[HideInInspector]
	public bool canBeSixthSenseTarget = true;
	
	/// <summary>
	/// Set when health runs out through OnHealthFinished rather than through a hit. It selects the
	/// generic death technique, forces the death camera and is passed to OnEnemyDeathEvent.
	/// </summary>
	protected bool debuffDeath = false;
	
	protected bool playCrippleSound = false;
	
	/// <summary>
	/// While set, the enemy does not clash, parry or counter-attack from a dodge, and attacks
	/// tagged Weapon_Attack fail their precondition.
	/// </summary>
	[HideInInspector]
	public bool disarmed = false;

	/// <summary>
	/// Grows only while combat is unlocked in idle countdown. CurseWarningEnd sets it to actionRate
	/// so the next check runs at once.
	/// </summary>
	[HideInInspector]
	public float actionRateTimer = 0f;
	
	private LWAnimatedCameraController cameraController;
	
	[HideInInspector]
	public bool skipIntro = false;
	
	/// <summary>
	/// Random number from 0 to 99 drawn in Awake and used here to tag log lines, so two enemies can
	/// share it.
	/// </summary>
	[HideInInspector]
	public int id;

	/// <summary>
	/// Default reactions shared by every enemy state. Subclasses override only the events they
	/// treat differently. Any handler that wants a new state throws LWChangeStateException instead
	/// of switching directly.
	/// </summary>
	private class LWEnemyState : LWActorState
	{
		protected LWEnemy owner;

		public LWEnemyState(LWEnemy owner)
		{
			this.owner = owner;
		}

		public override void OnEnter() {}

		public override void OnUpdate() {}
		
		/// <summary>
		/// Slows game time to a scale of 0.3 over fadeTime. OnEndSlowMotion fades back to 1.
		/// </summary>
		public virtual void OnBeginSlowMotion(float fadeTime)
		{	
			TimeManager.Instance.FadeTo(0.3f, fadeTime, 0);
		}
		
		public virtual void OnEndSlowMotion(float fadeTime)
		{	
			TimeManager.Instance.FadeTo(1f, fadeTime, 0);
		}

		/// <summary>
		/// Buffs and debuffs are removed before the switch to DISABLED, whose OnEnter then
		/// unsubscribes from the combat-finished event.
		/// </summary>
		public virtual void OnCombatFinished()
		{
			owner.DeactivateActiveBuffsDebuffs();
			throw new LWChangeStateException(owner.DISABLED);	
		}
		
		/// <summary>
		/// Reached through the public OnHealthFinished wrapper, and does nothing while combat is
		/// locked. Otherwise the death is marked as a debuff death. A Gunzar enemy does not change
		/// state: it flashes the screen, stops the music unless a boss intro is running, and asks
		/// its target to start the outro at once.
		/// </summary>
		public virtual void OnHealthFinished()
		{
			if (LWArenaManager.combatManager.IsCombatUnlocked())
			{
				owner.debuffDeath = true;
				if(owner.GetType() != EnemyType.GUNZAR)
				{
					throw new LWChangeStateException(owner.DEATH);
				}
				else
				{
					LightningFX.Pause();
					owner.PlaySound("sfx_gunzar_white_flash");
					owner.TurnFullScreenFlashOn();
					if(!LWArenaManager.combatManager.BossIntro)
					{
						AudioManager.instance.StopMusic(0.3f);
					}
					LWArenaManager.combatManager.NotifyTarget(owner, "StartOutroImmediately");
				}
			}
		}
		
		/// <summary>
		/// Default damage reaction: it keeps the technique already set and applies the stored
		/// defense data. The idle, stagger, defense and action states first choose a damage or
		/// heavy damage technique through SetDamageTechnique.
		/// </summary>
		public virtual void OnDamage(float damagePoints = 0)
		{
			ApplyDamage(damagePoints);
		}
		
		/// <summary>
		/// Applies the damage that OnAttackNotification computed earlier, and always ends by
		/// throwing: DEATH when the enemy is dead and may die now, DAMAGE otherwise. The
		/// damagePoints argument only decides whether OnApplyDamageEvent fires; the amount taken
		/// comes from defenseData.damagePointsTaken.
		/// </summary>
		protected void ApplyDamage(float damagePoints = 0)
		{
			if(damagePoints != 0 && owner.OnApplyDamageEvent != null)
			{
				owner.OnApplyDamageEvent();
			}
			
			float damage = owner.skirmishData.defenseData.damagePointsTaken;
			// Debuffs carried by the attack land only on a plain hit that is not mortal. An enemy
			// immune to debuffs shows each buff with the immune flag instead.
			if(!owner.skirmishData.defenseData.isMortalAttack &&
			   owner.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE)
			{
				foreach(BuffId buffId in owner.skirmishData.attackData.buffs)
				{
					if(!owner.invulnerableToDebuffs)
					{
						owner.ApplyDebuff(buffId, true);
					}
					else
					{
						owner.ShowBuff(buffId, true);
					}
				}
			}
			// With three or more active debuffs an achievement is reported. The check runs on
			// every call, whatever the response type.
			if (owner.ActiveDebuffs.Count >= 3)
			{
				Log.LogInfo("ACHIEVEMENT 05 UNLOCKED! YOU'RE GONNA DIE IN 3.. 2.. 1..!");
				Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.025", true);
			}
		
			// A negative amount heals. Damage of -40 raises health by 40 and shows a cure counter
			// of 40 instead of a damage number; zero shows nothing.
			owner.enemyState.Health.Increase(-damage);
			
			if(damage > 0)
			{
				owner.gui.ShowDamagePoints(Mathf.RoundToInt(damage), owner.skirmishData.attackData.isCritic);
			}
			else if(damage < 0)
			{
				LWArenaManager.guiManager.playerGui.ShowEnemyCurePoints(owner.headTransform, 
				                                                        owner.headTransform.position.y, 
				                                                        Mathf.RoundToInt(-damage));
			}
		
			// When the enemy is dead but death is postponed or a finishing move is possible, it
			// still goes to DAMAGE, and the Damage state later moves it to WAITING_FOR_DEATH.
			// Gunzar starts the white flash and outro here and then also goes to DAMAGE.
			if(owner.IsDead())
			{
				if(owner.CanGoToDeath())
				{
					throw new LWChangeStateException(owner.DEATH);
				}
				else if(owner.GetType() == EnemyType.GUNZAR)
				{
					LightningFX.Pause();
					owner.PlaySound("sfx_gunzar_white_flash");
					owner.TurnFullScreenFlashOn();
					if(!LWArenaManager.combatManager.BossIntro)
					{
						AudioManager.instance.StopMusic(0.3f);
					}
					LWArenaManager.combatManager.NotifyTarget(owner, "StartOutro");
				}
			}
			
			throw new LWChangeStateException(owner.DAMAGE);
		}
		
		/// <summary>
		/// Chance that the second random roll fails: EASY never fails, MEDIUM fails 25% of the time
		/// and DIFFICULT 50%.
		/// </summary>
		private float GetDodgeDifficultyThreshold(LWDodgeDifficulty dodgeDifficulty)
		{
			switch(dodgeDifficulty)
			{
				case LWDodgeDifficulty.EASY:
					return 0f;
				case LWDodgeDifficulty.MEDIUM:
					return 0.25f;
				case LWDodgeDifficulty.DIFFICULT:
					return 0.5f;
				default:
					return 0;
			}
		}
	
		/// <summary>
		/// Called before the hit lands, to decide the response. The attack is copied into
		/// skirmishData and the response is stored in defenseData, which the later dodge, parry and
		/// damage handlers read. A registered OnAttackNotificationHandler that returns true takes
		/// over and leaves defenseData at its fresh default.
		/// </summary>
		public virtual void OnAttackNotification(AttackData attackData)
		{
			owner.skirmishData.attackData.Copy(attackData);
			owner.skirmishData.defenseData = new DefenseData();

			if(owner.OnAttackNotificationHandler != null && owner.OnAttackNotificationHandler(attackData))
			{
				return;
			}
		
			// Forced damage, a zero dodge modifier or an attack with no technique skips every
			// defense roll. With probability 0.4 and MEDIUM difficulty, a dodge needs one roll
			// under 0.4 and a second roll over 0.25, about 30% of attacks. A modifier of 1 or more
			// always dodges when dodging is allowed.
			if(!attackData.forceDamage && 
				owner.enemyState.DodgeProbabilityMod > 0 && 
				attackData.attackTechnique != null)
			{
				float dodgeProbability = owner.enemyState.DodgeProbabilityMod;
				if(attackData.attackTechnique.AllowDodge && 
				   owner.enemyState.DodgeTechnique != null)
				{
					if(owner.enemyState.DodgeProbabilityMod >= 1 || 
					   (UnityEngine.Random.value < dodgeProbability && 
					 	UnityEngine.Random.value > GetDodgeDifficultyThreshold(attackData.attackTechnique.DodgeDifficulty)))
						
					{
						owner.skirmishData.defenseData.responseType = AttackResponseType.DODGE;
						return;
					}
				}
				// Reached when dodging is not allowed or its roll failed. After a roll under the
				// probability, a passed difficulty roll clashes when both the attack and this
				// enemy support a clash, and otherwise falls through to plain damage. The parry
				// branch runs only when the difficulty roll fails. A disarmed enemy takes damage.
				if(attackData.attackTechnique.AllowParry && 
				   owner.enemyState.ParryTechnique != null)	
				{
					if(UnityEngine.Random.value < dodgeProbability )
					{
						if(!owner.disarmed && 
							UnityEngine.Random.value > GetDodgeDifficultyThreshold(attackData.attackTechnique.DodgeDifficulty) )
						{
							if(attackData.attackTechnique.AllowClash && 
							   owner.enemyState.IdleToClashTechnique != null)
							{
								owner.skirmishData.defenseData.responseType = AttackResponseType.CLASH;
								owner.SetCurrentTechnique(owner.enemyState.IdleToClashTechnique);
								return;
							}
						}
						else if(!owner.disarmed &&
						   		attackData.attackTechnique.AllowParry && 
						  		owner.enemyState.ParryTechnique != null)
						{
							// A parried hit loses its critical flag and counts parry armor, so a
							// parry can still cost health and can still be mortal.
							attackData.isCritic = false;
							owner.skirmishData.defenseData.damagePointsTaken = owner.ComputeDamageTaken(attackData, true);
							owner.skirmishData.defenseData.isMortalAttack = owner.enemyState.Health.Value - 
								owner.skirmishData.defenseData.damagePointsTaken <= 0;
							owner.skirmishData.defenseData.responseType = AttackResponseType.PARRY;
							return;
						}
					}
				}
			}
			
			// Fallback is full damage with outfit armor. isMortalAttack is true when the hit would
			// take health to zero or below, for example 35 damage against 30 health.
			owner.skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
			owner.skirmishData.defenseData.damagePointsTaken = owner.ComputeDamageTaken(attackData, false);
			owner.skirmishData.defenseData.isMortalAttack = owner.enemyState.Health.Value - 
				owner.skirmishData.defenseData.damagePointsTaken <= 0;
		}
		
		/// <summary>
		/// Mind blasts are never dodged or parried. ComputeMindBlastDamageTaken gives the damage a
		/// floor of 1.
		/// </summary>
		public virtual void OnMindBlastNotification(AttackData attackData)
		{
			owner.skirmishData.defenseData = new DefenseData();
			
			owner.skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
			owner.skirmishData.defenseData.damagePointsTaken = owner.ComputeMindBlastDamageTaken(attackData);
			owner.skirmishData.defenseData.isMortalAttack = owner.enemyState.Health.Value - 
				owner.skirmishData.defenseData.damagePointsTaken <= 0;
		}

		/// <summary>
		/// Handles string messages from the combat manager and other fighters. The Attack, Stagger,
		/// Clash and MindShield states replace this switch with their own, so these messages do
		/// nothing in those states. Most cases jump straight to a state; the technique cases
		/// restart an action through StartTechnique, which throws EXECUTE_ACTION except while
		/// already in ExecuteAction.
		/// </summary>
		public virtual void OnNotification(string message, LWFighter sender = null)
		{
			switch(message)
			{
				case "GoToClash":
					throw new LWChangeStateException(owner.CLASH);
				
				case "MindBlastStart":
					throw new LWChangeStateException(owner.MIND_SHIELD);

				case "TelekinesisTouch":
				{
					// Resets the tactical cooldown and plays damage with the telekinesis touch
					// technique.
					owner.tacticalTime.ResetCooldown(true);
					owner.SetCurrentTechnique(owner.enemyState.TelekinesisTouchTechnique);
					throw new LWChangeStateException(owner.DAMAGE);
				}

				case "ArrowMiss":
				{
					if(!owner.IsDead())
					{
						owner.gui.ShowMiss();
					}
				}
				break;
				
				case "FinishingFailed":
				{
					throw new LWChangeStateException(owner.DEATH);
				}

				case "StartFinishing":
				{					
					throw new LWChangeStateException(owner.DEATH_FINISHING);
				}

				case "WolfStartAttack":
				{		
					owner.animationSequence.Play(owner.enemyState.BeforeWolfDamage, true);
				}
				break;
				
				case "ForceAttack":
				{
					// Uses the Quick_Attack special technique without checking its count, cooldown
					// or costs. The wait clip is dropped so idle does not resume it.
					owner.SetCurrentTechnique(owner.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Quick_Attack)
														.technique);
					owner.currentWaitClip = null;
					throw new LWChangeStateException(owner.ATTACK);
				}

				case "WaitForAttack":
				{	
					throw new LWChangeStateException(owner.WAITING_FOR_ATTACK);
				}

				case "EndMindBlastDefense":
				{
					owner.StopLoopingGfx("Vordak_Mindblast_Idle");
					owner.SetBackInPositionTechnique();
					owner.ApplyTechnique(owner.currentTechnique, true);
				}
				break;

				// A successful drain continues with the current technique's first child. A failed
				// drain defense plays that technique's back-in-position technique.
				case "DrainDefenseSucceeded":
				case "DrainBreakSucceeded":
				{
					owner.StartTechnique(owner.currentTechnique.ChildTechniques[0], true, true);	
				}
				break;

				case "DrainDefenseFailed":
				{
					owner.StartTechnique(owner.currentTechnique.BackInPositionTechnique, true, true);	
				}
				break;

				case "DrainBreakFailed":
				{
					// A failed drain break restarts from the first child of the GoTo_Drain special
					// technique, without a camera change.
					owner.StartTechnique(owner.enemyState.GetSpecialTechnique(LWItemTechniqueTags.GoTo_Drain).technique.ChildTechniques[0], false, true);
				}
				break;

				// Sent by another enemy's EndRefill. This enemy gains the refill buff, then spends
				// 2 seconds in WAITING, which locks combat, shows the drink camera and then
				// returns to the previous state.
				case "ApplyRefill":
				{
					owner.ApplyBuff(BuffId.REFILL, true);
					((LWEnemy.Waiting)owner.WAITING).seconds = 2f;
					throw new LWChangeStateException(owner.WAITING);
				}

				case "GetPushedAfterStrangleHold":
				{
					owner.StartTechnique(owner.enemyState.StrangleHoldGetPushedTechnique, false, true);
				}
				break;

				case "PushAfterStrangleHold":
				{
					owner.StartTechnique(owner.enemyState.GetSpecialTechnique(
						LWItemTechniqueTags.Stranglehold_Attack).technique.ChildTechniques[0].ChildTechniques[0], 
						false, true);

				}
				break;

				case "ImpaleWin":
				{
					owner.StartTechnique(owner.currentTechnique.ChildTechniques[0], false, true);
				}
				break;

				// An enemy at spawn index 1 moves with the right-hand protect technique; any other
				// index uses the left-hand one.
				case "Protect":
				{
					if(LWArenaManager.combatManager.GetEnemySpawnPointIndex(owner) == 1)
					{
						owner.StartTechnique(owner.enemyState.GetSpecialTechnique(
							LWItemTechniqueTags.DoomWolf_Protect_GoTo_Right).technique, false, false);		
					}
					else
					{
						owner.StartTechnique(owner.enemyState.GetSpecialTechnique(
							LWItemTechniqueTags.DoomWolf_Protect_GoTo_Left).technique, false, false);		
					}
				}
				break;

				case "StartProtectBackInPosition":
				{
					owner.StartTechnique(owner.enemyState.GetSpecialTechnique(
						LWItemTechniqueTags.Gunzar_Protect_Dodge).technique.ChildTechniques[0].ChildTechniques[0], 
						false);
				}
				break;
				
				// Every ally is told to disable itself before the flash fades and this enemy plays
				// its finishing death.
				case "StartOutro":
				{
					List<LWFighter> allAllies = LWArenaManager.combatManager.GetEnemyAllies(owner);
					foreach(LWFighter enemy in allAllies)
					{
						LWArenaManager.combatManager.NotifyFighter(enemy, "ForceDisable");
					}
					
					owner.TurnFullScreenFlashOff();
					throw new LWChangeStateException(owner.DEATH_FINISHING);
				}

				case "ForceDisable":
				{
					throw new LWChangeStateException(owner.DISABLED);
				}
			}
		}
		
		/// <summary>
		/// Starts a scripted technique and enters EXECUTE_ACTION; with lockingTechnique false the
		/// combat lock is left alone. The technique's OnStart name is sent to this GameObject, so a
		/// method of that name runs its setup.
		/// </summary>
		public virtual void StartTechnique(LWItemTechnique technique, bool changeCamera = false, bool lockingTechnique = true)
		{
			if(lockingTechnique)
			{
				LWArenaManager.combatManager.Lock(owner);
			}
			
			owner.SetCurrentTechnique(technique);

			owner.ApplyTechnique(technique, changeCamera);

			if(!string.IsNullOrEmpty(owner.currentTechnique.OnStart))
			{
				owner.gameObject.SendMessage(owner.currentTechnique.OnStart);
			}
			
			throw new LWChangeStateException(owner.EXECUTE_ACTION);
		}
		
		/// <summary>
		/// Only ExecuteAction overrides this; in other states ending a scripted technique does
		/// nothing.
		/// </summary>
		public virtual void FinishTechnique()
		{
		}
		
		/// <summary>
		/// Switches to DODGE and plays the enemy's dodge technique.
		/// </summary>
		public virtual void OnDodgeNotification()
		{
			owner.SetCurrentTechnique(owner.enemyState.DodgeTechnique);
			throw new LWChangeStateException(owner.DODGE);
		}

		/// <summary>
		/// Runs after a postponed death. Without an available finishing, a non-Gunzar enemy dies
		/// now. Otherwise damage plays again, and passing false lets a heavy hit use heavy damage
		/// even when the attack postpones death.
		/// </summary>
		public virtual void OnPostDamage()
		{
			if (owner.IsDead() && 
				!LWArenaManager.combatManager.CanFinishingBeExecuted(owner.GetType()) &&
				owner.GetType() != EnemyType.GUNZAR)
			{
				throw new LWChangeStateException(owner.DEATH);
			}
			owner.SetDamageTechnique(false);
			throw new LWChangeStateException(owner.DAMAGE);
		}
		
		/// <summary>
		/// Same death check as OnPostDamage, without replaying damage when it fails.
		/// </summary>
		public virtual void OnPostDeath()
		{
			if (owner.IsDead() && 
				!LWArenaManager.combatManager.CanFinishingBeExecuted(owner.GetType()) &&
				owner.GetType() != EnemyType.GUNZAR)
			{
				throw new LWChangeStateException(owner.DEATH);
			}
		}

		/// <summary>
		/// Switches to PARRY only when OnAttackNotification chose a parry. A ranged attack keeps
		/// the current camera.
		/// </summary>
		public virtual void OnParryNotification()
		{
			if(owner.skirmishData.defenseData.responseType == AttackResponseType.PARRY)
			{		
				if(!owner.skirmishData.attackData.attackTechnique.HasTag(LWItemTechniqueTags.Ranged_Attack))
				{
					LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ENEMY_PARRY, owner.SpawnPoint);		
				}
				throw new LWChangeStateException(owner.PARRY);
			}
		}

		/// <summary>
		/// Another fighter's lock hides the bars and pauses tactical time, cooldowns, timers and
		/// the health, endurance and kai updaters. OnCombatUnlocked shows the bars and restarts
		/// them.
		/// </summary>
		public virtual void OnCombatLocked(LWFighter locker)
		{
			owner.HideGui();
			owner.PauseTimers();
		}

		public virtual void ForceDefenseExit()
		{
		}		
		
		public virtual void BeginStrangleHold()
		{
			if(owner.Target.skirmishData.defenseData.responseType != AttackResponseType.DODGE)
			{
				StartTechnique(owner.currentTechnique.ChildTechniques[0], false, true);
			}
		}

		public virtual void BeginCry()
		{
			LWArenaManager.combatManager.NotifyTarget(owner, "BeginCryDefense");
		}

		/// <summary>
		/// Base answer to lock requests. Overrides returning unlocker != owner accept every fighter
		/// but this one.
		/// </summary>
		public virtual bool AcceptLockRequest(LWFighter unlocker)
		{
			return false;
		}

		public virtual void OnCombatUnlocked(LWFighter unlocker)
		{
			owner.ShowGui();
			owner.RestartTimers();
		}
		
		/// <summary>
		/// Defense overrides this to false.
		/// </summary>
		public virtual bool CanFighterDefence()
		{
			return true;
		}

		/// <summary>
		/// The idle state follows the tactical time phase: COUNTDOWN goes to IDLE_COUNTDOWN, any
		/// other phase to IDLE_COOLDOWN.
		/// </summary>
		protected void GoToIdle()
		{
			if(owner.tacticalTime.state == LWTacticalTime.State.COUNTDOWN)
			{
				throw new LWChangeStateException(owner.IDLE_COUNTDOWN);
			}
			else
			{
				throw new LWChangeStateException(owner.IDLE_COOLDOWN);
			}
		}

		/// <summary>
		/// Restores the current technique's LifeRefillPts, scaled by the CureFactor difficulty
		/// value outside Easy: 200 points with a factor of 0.75 heal 150. It also plays the potion
		/// item's use effect when the enemy carries one. The public Heal does not catch
		/// transitions, and this method throws none.
		/// </summary>
		public virtual void Heal()
		{
			float refill = owner.currentTechnique.LifeRefillPts;
			if(LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel != GameState.DifficultyLevel.Easy)
			{
				refill *= owner.GetDifficultyBasedValue("CureFactor");
			}
			
			owner.enemyState.Health.Increase(refill);
			LWArenaManager.guiManager.playerGui.ShowEnemyCurePoints(owner.headTransform,
																	owner.headTransform.position.y,
																	Mathf.RoundToInt(refill));
			
			EnemyItem potion = owner.GetEnemyItem("potion");
			if(potion != null)
			{
				BeltItemFX potionFx = potion.item.GetComponent<BeltItemFX>();
				if(potionFx != null) potionFx.OnUse();
			}
		}

		/// <summary>
		/// The base dissolve also switches to DEAD. Death and DeathFinishing override it without
		/// the switch because they switch themselves, and Dead ignores it.
		/// </summary>
		public virtual void StartDissolve()
		{	
			owner.dissolveAnimator.FadeOut();
			owner.SetShadowVisible(false, owner.dissolveAnimator.fadeOutTime);
			owner.ActivateGfx("DeathPaperBurn_Fx");
			throw new LWChangeStateException(owner.DEAD);
		}

		public virtual void OnStagger() {}

		public virtual void OnClash() {}

		public virtual void OnClashEnd() {}

		public virtual void OnPushAfterClash() {}
		
		public virtual void OnCounterAttackFailed() {}
		
		public virtual void OnApplyCurse() 
		{
			LWArenaManager.combatManager.ApplyDebuffToTarget(owner, BuffId.CURSED);
		}
		
		/// <summary>
		/// Raises OnTacticalCooldownCompleteEvent. IdleCooldown and Defense then also go to
		/// IDLE_COUNTDOWN.
		/// </summary>
		public virtual void OnTacticalCooldownComplete()
		{
			if(owner.OnTacticalCooldownCompleteEvent != null)
			{
				owner.OnTacticalCooldownCompleteEvent();
			}
		}

		public virtual void OnTacticalCountdownComplete() {}

		public virtual void PlayStandardIdleAnimation() {}

		public override void OnExit() {}
	}

	/// <summary>
	/// First-wave entry. The enemy at spawn index 0 appears at once and plays its spawn technique;
	/// every other enemy waits IntroDelay seconds. In a boss intro, the first enemy reports its
	/// spawn and unlocks one update later through the UNLOCK step.
	/// </summary>
	private class Intro : LWEnemyState
	{
		public enum IntroState
		{
			WAITING_FOR_INTRO,
			INTRO,
			UNLOCK,
			IDLE_INTRO
		}
		
		private float timer = 0;
		private IntroState state;
	
		public Intro(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter ()
		{
			Log.LogInfo("ENEMY {0}: enter INTRO", owner.id.ToString());

			// Outside a boss intro, a positive IntroDelay makes even the first enemy wait.
			if(!LWArenaManager.combatManager.BossIntro && owner.IntroDelay > 0 )
			{
				state = IntroState.WAITING_FOR_INTRO;
				timer = 0;
			}
			else
			{
				// Only this immediate path raises OnEnemySpawnEvent; the delayed path does not.
				if(LWArenaManager.combatManager.GetEnemySpawnPointIndex(owner) == 0)
				{
					state = IntroState.INTRO;
					
					if(LWEnemy.OnEnemySpawnEvent != null)
					{
						LWEnemy.OnEnemySpawnEvent(owner);
					}
					
					foreach(BuffId buffId in owner.enemyState.InitialBuffs)
					{
						owner.ApplyDebuff(buffId, false);
					}
					
					owner.SetVisible(true);
					owner.SetCurrentTechnique(owner.enemyState.SpawnTechnique);
					// The camera follows the spawn technique only during a boss intro.
					owner.ApplyTechnique(owner.currentTechnique, LWArenaManager.combatManager.BossIntro);
					LWArenaManager.combatManager.Lock(owner);
				}	
				else
				{
					state = IntroState.WAITING_FOR_INTRO;
					timer = 0;
				}
			}
		}
		
		public override void OnUpdate ()
		{
			switch(state)
			{
				case IntroState.WAITING_FOR_INTRO:
				{
					// IntroDelay is counted in frame time from entry. When it elapses, initial
					// buffs are applied and combat is locked.
					timer += Time.deltaTime;
					if(timer >= owner.IntroDelay)
					{
						foreach(BuffId buffId in owner.enemyState.InitialBuffs)
						{
							owner.ApplyDebuff(buffId, false);
						}
						
						LWArenaManager.combatManager.Lock(owner);
						
						// An enemy with a combat behaviour skips the spawn animation and goes
						// straight to idle.
						if(owner.Behaviour == null)
						{
							state = IntroState.INTRO;	
							owner.SetCurrentTechnique(owner.enemyState.SpawnTechnique);
							owner.ApplyTechnique(owner.currentTechnique);
						}
						else
						{
							owner.SetVisible(true);
							GoToIdle();
						}
					}
					owner.SetVisible(true);
				}
				break;
				case IntroState.INTRO:
				{
					if(owner.CurrentTechniqueComplete())
					{
						// In a boss intro the first enemy reports its spawn and unlocks on the
						// next update; otherwise it unlocks and idles now.
						if(LWArenaManager.combatManager.BossIntro && 
						   LWArenaManager.combatManager.GetEnemySpawnPointIndex(owner) == 0)
						{
							state = IntroState.UNLOCK;
							LWArenaManager.combatManager.OnEnemySpawned(owner);
						}
						else
						{
							LWArenaManager.combatManager.Unlock(owner);
							GoToIdle();
						}
					}
				}
				break;
				case IntroState.UNLOCK:
				{			
					LWArenaManager.combatManager.Unlock(owner);
					GoToIdle();
				}
				break;
			}
		}

		/// <summary>
		/// Left empty, so a lock during the intro neither hides the GUI nor pauses timers.
		/// </summary>
		public override void OnCombatLocked (LWFighter locker)
		{}

		/// <summary>
		/// With no combat behaviour the intro accepts requests from every fighter but itself; with
		/// a behaviour it refuses them all.
		/// </summary>
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			if(owner.Behaviour == null)
			{
				return unlocker != owner;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The collider and the health, endurance and kai updaters are enabled only when the intro
		/// ends. Spawn does the same.
		/// </summary>
		public override void OnExit ()
		{
			owner.skeletonCollider.enabled = true;
			owner.InitConsumablePowers();
		}
	}
	
	/// <summary>
	/// Entry for later waves. It waits a random 0.5 to 1 second from LWRandomDelayGenerator under
	/// the EnemySpawn key, plays the spawn technique with the camera, reports the spawn and unlocks
	/// one update later.
	/// </summary>
	private class Spawn : LWEnemyState
	{
		private enum SpawnState
		{
			BEFORE_ANIMATION,
			ANIMATION,
			UNLOCK,
		}

		private SpawnState state;
		private float timer = 0;
		private float spawnTime = 0;
		
		public Spawn(LWEnemy owner) : base(owner)
		{}

		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter SPAWN", owner.id.ToString());
			
			state = SpawnState.BEFORE_ANIMATION;
			timer = 0;
			LWArenaManager.combatManager.Lock(owner);
			spawnTime = LWRandomDelayGenerator.Generate("EnemySpawn", 0.5f, 1f);
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			switch(state)
			{
				case SpawnState.BEFORE_ANIMATION:
				{
					timer += Time.deltaTime;
					if(timer >= spawnTime)
					{
						state = SpawnState.ANIMATION;
						owner.gui.Disable();
						
						foreach(BuffId buffId in owner.enemyState.InitialBuffs)
						{
							owner.ApplyDebuff(buffId, false);
						}
				
						if(LWEnemy.OnEnemySpawnEvent != null)
						{
							LWEnemy.OnEnemySpawnEvent(owner);
						}
						
						owner.SetVisible(true);
						owner.SetCurrentTechnique(owner.enemyState.SpawnTechnique);
						// With a player-camera spawn the player first turns to face this enemy,
						// then turns back to its own target when the animation ends.
						if(owner.currentTechnique.CameraType == LWCameraType.PLAYER_CAMERA)
						{
							LWArenaManager.combatManager.GetPlayer().ForceLookAtFighter(owner);
						}
						owner.ApplyTechnique(owner.currentTechnique, true, true);
					}
					break;
				}
				case SpawnState.ANIMATION:
				{
					if(owner.CurrentTechniqueComplete())
					{
						LWArenaManager.combatManager.GetPlayer().ForceLookAtTarget();
						LWArenaManager.combatManager.OnEnemySpawned(owner);
						state = SpawnState.UNLOCK;
					}
					break;
				}
				case SpawnState.UNLOCK:
				{
					LWArenaManager.combatManager.Unlock(owner);
					GoToIdle();
					break;
				}
			}
		}
		
		public override void OnExit ()
		{
			owner.skeletonCollider.enabled = true;
			owner.InitConsumablePowers();
		}
		
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}
	}
	
	/// <summary>
	/// Idle phase in which the enemy may act. Each frame it runs wait animations, and once
	/// actionRateTimer reaches actionRate it offers the special techniques, in list order, to
	/// TechniquePreCondition.
	/// </summary>
	private class IdleCountdown : LWEnemyState
	{
		public IdleCountdown(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter IDLE COUNTDOWN", owner.id.ToString());
			
			// Moving between the two idle states keeps the running idle clip. It also skips
			// OnIdleEnter, and on exit OnIdleExit and OnIdleAnimationEnd.
			if(owner.GetPreviousState() != owner.IDLE_COOLDOWN)			
			{
				owner.PlayIdleAnimation(owner.crossfadeToIdle);
				if(owner.OnIdleEnter != null)
				{
					owner.OnIdleEnter();
				}
			}
			
			if(LWShaderGlobals.singleton.emitBreath)
			{
				owner.ActivateGfx(owner.breathGfx);
			}
		}

		public override void OnExit()
		{
			if(owner.GetCurrentState() != owner.IDLE_COOLDOWN) 
			{
				if(owner.OnIdleExit != null)
				{
					owner.OnIdleExit();
				}
				if(owner.OnIdleAnimationEnd != null)
				{
					owner.OnIdleAnimationEnd();
				}
			}
			
			owner.gfxManager.StopLoopingGfx(owner.breathGfx);
		}
		
		/// <summary>
		/// A hit in idle first chooses the damage or heavy damage technique. Heavy damage is
		/// skipped when the attack postpones death.
		/// </summary>
		public override void OnDamage(float damagePoints = 0)
		{
			owner.SetDamageTechnique(true);
			ApplyDamage(damagePoints);
		}

		/// <summary>
		/// When the player takes the lock with this enemy as its target, and not through the powers
		/// wheel, the idle clip restarts without crossfade and any wait clip is dropped.
		/// </summary>
		public override void OnCombatLocked(LWFighter locker)
		{
			base.OnCombatLocked(locker);
			LWPlayer player = LWArenaManager.combatManager.GetPlayer() as LWPlayer;
			if(locker == player && LWArenaManager.combatManager.IsPlayerTarget(owner) && !player.lockedByPowersWheel)
			{
				owner.PlayIdleAnimation(false);	
			}
		}

		public override void OnUpdate ()
		{
			base.OnUpdate ();
			
			owner.UpdateWaitAnimation();

			// If no technique passes, the timer stays at or above actionRate and the check repeats
			// every frame. When one passes, the timer restarts at 0 with a new random actionRate.
			if(owner.actionRateTimer >= owner.actionRate)
			{
				foreach (LWEnemySpecialTechnique specialTechnique in owner.enemyState.SpecialTechniques)
				{
					LWItemTechnique technique = specialTechnique.technique;
				
					// Cure, attack, defense and special techniques leave the loop by throwing. A
					// background technique only sends its OnStart message, and the loop goes on
					// checking the later techniques.
					if(owner.TechniquePreCondition(specialTechnique))
					{
						owner.actionRateTimer = 0;
						owner.RandomizeActionRate();
					
						owner.lastActionTime = Time.timeSinceLevelLoad;
						
						owner.SetCurrentTechnique(technique);
	
						// A positive count is a limited number of uses and a count of 0 fails the
						// precondition. A negative count is never decremented, so it allows
						// unlimited uses.
						if(specialTechnique.count > 0)
						{
							specialTechnique.count--;
						}
						
						// Starts this technique's own cooldown; CanExecuteTechnique refuses the
						// technique until the cooldown ends.
						owner.GetTechniqueCooldown(technique).Play();
						owner.currentWaitClip = null;
						#region EXECUTING TECHNIQUE

						if(technique.HasTag(LWItemTechniqueTags.Cure))
						{
							throw new LWChangeStateException(owner.CURE);
						}

						if(technique.HasTag(LWItemTechniqueTags.Attack))
						{
							throw new LWChangeStateException(owner.ATTACK);
						}

						if(technique.HasTag(LWItemTechniqueTags.Defense))
						{
							throw new LWChangeStateException(owner.DEFENSE);
						}

						// A special technique pauses timers, hides the GUI when this enemy is the
						// player's target and locks combat. When the camera stays with the player,
						// it tells the player to lock on to this enemy before entering
						// EXECUTE_ACTION.
						if(technique.HasTag(LWItemTechniqueTags.Special_Technique))
						{
							owner.PauseTimers();
							if(LWArenaManager.combatManager.IsPlayerTarget(owner))
							{
								owner.gui.Disable();
							}
							LWArenaManager.combatManager.Lock(owner);

							if((owner.currentTechnique.CameraType == LWCameraType.PLAYER_CAMERA ||
							   owner.currentTechnique.CameraType == LWCameraType.NONE))
							{
								owner.NotifyTarget("LockTarget");
							}
							
							owner.ApplyTechnique(owner.currentTechnique, true);
							if(!string.IsNullOrEmpty(owner.currentTechnique.OnStart))
							{
								owner.gameObject.SendMessage(owner.currentTechnique.OnStart);
							}
							
							throw new LWChangeStateException(owner.EXECUTE_ACTION);
						}
						
						if(technique.HasTag(LWItemTechniqueTags.Background_Technique))
						{
							if(!string.IsNullOrEmpty(owner.currentTechnique.OnStart))
							{
								owner.gameObject.SendMessage(owner.currentTechnique.OnStart);
							}
						}
						#endregion
					}	
				}
			}
			else if(LWArenaManager.combatManager.IsCombatUnlocked())						
			{
				// The timer advances only while nobody holds the combat lock, so locked time never
				// counts toward the next action.
				owner.actionRateTimer += Time.deltaTime;
			}
		}

		/// <summary>
		/// The end of the countdown hands over to IDLE_COOLDOWN, and IdleCooldown hands back when
		/// its cooldown completes.
		/// </summary>
		public override void OnTacticalCountdownComplete()
		{
			throw new LWChangeStateException(owner.IDLE_COOLDOWN);
		}

		public override void PlayStandardIdleAnimation()
		{
			owner.animationSequence.CrossFade(owner.enemyState.StandardIdleAnimation);
		}
	}

	/// <summary>
	/// Idle phase that waits out the tactical cooldown without picking techniques. With the
	/// player's sixth sense, the GUI shows a cooldown animation and then switches once to a warning
	/// when 1 second or less remains.
	/// </summary>
	private class IdleCooldown : LWEnemyState
	{
		private bool showWarning = true;
		
		public IdleCooldown(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter IDLE COOLDOWN", owner.id.ToString());

			if(owner.GetPreviousState() != owner.IDLE_COUNTDOWN)
			{
				owner.PlayIdleAnimation(owner.crossfadeToIdle);
					
				if(owner.OnIdleEnter != null)
				{
					owner.OnIdleEnter();		
				}
			}

			// The wait-animation interval is timed from cooldown entry.
			owner.lastWaitTime = Time.timeSinceLevelLoad;
			if(LWShaderGlobals.singleton.emitBreath)
			{
				owner.ActivateGfx(owner.breathGfx);
			}
			
			if(LWArenaManager.combatManager.GetPlayer().HasSixthSense() && 
				owner.tacticalTime.GetRemainingCooldownSeconds() > 1.0f)
			{
				owner.gui.ShowCooldownAnimation();
				showWarning = true;
			}
		}

		public override void OnExit()
		{
			if(owner.GetCurrentState() != owner.IDLE_COUNTDOWN)
			{
				if(owner.OnIdleExit != null)
				{
					owner.OnIdleExit();
				}
				if(owner.OnIdleAnimationEnd != null)
				{
					owner.OnIdleAnimationEnd();
				}
			}
			
			owner.gfxManager.StopLoopingGfx(owner.breathGfx);

			if(LWArenaManager.combatManager.GetPlayer().HasSixthSense())
			{
				owner.gui.HideCooldownAnimation();
				owner.gui.HideWarningAnimation();
			}
		}
		
		public override void OnDamage(float damagePoints = 0)
		{
			owner.SetDamageTechnique(true);
			ApplyDamage(damagePoints);
		}

		public override void OnCombatLocked(LWFighter locker)
		{
			base.OnCombatLocked(locker);
			LWPlayer player = LWArenaManager.combatManager.GetPlayer() as LWPlayer;
			if(locker == player && LWArenaManager.combatManager.IsPlayerTarget(owner) && !player.lockedByPowersWheel)
			{
				owner.PlayIdleAnimation(false);	
			}
		}

		public override void OnTacticalCooldownComplete()
		{
			base.OnTacticalCooldownComplete();
			
			throw new LWChangeStateException(owner.IDLE_COUNTDOWN);
		}

		public override void OnUpdate ()
		{
			base.OnUpdate ();
			
			owner.UpdateWaitAnimation();
						
			// Clearing showWarning makes the switch to the warning happen once.
			if(LWArenaManager.combatManager.GetPlayer().HasSixthSense() && showWarning && 
				owner.tacticalTime.GetRemainingCooldownSeconds() <= 1.0f)
			{
				owner.gui.HideCooldownAnimation();
				owner.gui.ShowWarningAnimation();
				showWarning = false;
			}
		}

		public override void PlayStandardIdleAnimation()
		{
			owner.animationSequence.CrossFade(owner.enemyState.StandardIdleAnimation);
		}
	}

	/// <summary>
	/// Holds the enemy until combat unlocks, then attacks with the Heavy_Attack special technique,
	/// or with Quick_Attack when there is none. It skips the preconditions that idle would check.
	/// </summary>
	private class WaitingForAttack: LWEnemyState
	{
		public WaitingForAttack(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter WAITING FOR ATTACK", owner.id.ToString());
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			if(LWArenaManager.combatManager.IsCombatUnlocked())
			{
				LWEnemySpecialTechnique specialTechnique = owner.enemyState.GetSpecialTechnique(
					LWItemTechniqueTags.Heavy_Attack);
				if(specialTechnique == null)
				{
					specialTechnique = owner.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Quick_Attack);
				}
				owner.SetCurrentTechnique(specialTechnique.technique);
				owner.currentWaitClip = null;
			
				throw new LWChangeStateException(owner.ATTACK);			
			}	
		}
	}
	
	/// <summary>
	/// Runs an attack technique, its combos and its return to position. NotifyAttack in OnEnter
	/// sends the attack data before the animation starts. That data carries the times of the
	/// technique's DamagePlayer, NotifyParry, NotifyDodge and EndOfQte events.
	/// </summary>
	private class Attack : LWEnemyState
	{		
		private enum AttackState
		{
			ATTACK,
			BACK_IN_POSITION,
		}
		
		private AttackState state;

		private float qteTime = 0;
		private float qteTimeInterval = 0;

		public Attack(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter ATTACK", owner.id.ToString());
			
			owner.PauseTimers();
			if(LWArenaManager.combatManager.IsPlayerTarget(owner))
			{
				owner.gui.Disable();
			}
			state = AttackState.ATTACK;
			LWArenaManager.combatManager.Lock(owner);
			owner.NotifyAttack();

			
			// A player-camera attack tells the target to lock on to this enemy.
			if(owner.currentTechnique.CameraType == LWCameraType.PLAYER_CAMERA)
			{
				owner.NotifyTarget("LockTarget");
			}

			owner.ApplyTechnique(owner.currentTechnique, true);
			if(!string.IsNullOrEmpty(owner.currentTechnique.OnStart))
			{
				owner.SendMessage(owner.currentTechnique.OnStart);
			}
		}
		
		public override void OnNotification(string message, LWFighter sender = null)
		{			
			switch(message)
			{
				case "Stagger":
				{
					OnStagger();
				}
				break;
				
				case "Clash":
				{
					OnClash();
				}
				break;
				
				case "EndBiteIdle":
				{
					owner.StartTechnique(owner.currentTechnique.ChildTechniques[0], false, true);
				}
				break;
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			switch(state)
			{
				case AttackState.ATTACK:
				{	
					if(owner.CurrentTechniqueComplete())
					{	
						if(!string.IsNullOrEmpty(owner.currentTechnique.OnEnd))
						{
							owner.SendMessage(owner.currentTechnique.OnEnd);
						}

						// A combo chains to the first child technique and stays in the ATTACK
						// step, so the same checks run again when the child ends.
						if(owner.CanExecuteCombo())
						{							
							owner.ExecuteCombo();
						}			
						else if(owner.currentTechnique.BackInPosition)
						{
							state = AttackState.BACK_IN_POSITION;
							owner.SetBackInPositionTechnique();
							owner.ApplyTechnique(owner.currentTechnique);	
							// After a heavy hit the camera stays where it is instead of returning
							// to the player camera.
							if(!owner.Target.skirmishData.attackData.causeHeavyDamage)
							{
								LWArenaManager.cameraManager.ActivatePlayerCamera();
							}
						}
						else
						{
							LWArenaManager.combatManager.Unlock(owner);
							// Without a back-in-position step, the attack goes straight to
							// IDLE_COUNTDOWN rather than through GoToIdle.
							throw new LWChangeStateException(owner.IDLE_COUNTDOWN);
						}
					}
				}
				break;
				
				case AttackState.BACK_IN_POSITION:
				{
					if(owner.CurrentTechniqueComplete())
					{
						LWArenaManager.combatManager.Unlock(owner);
						throw new LWChangeStateException(owner.IDLE_COUNTDOWN);
					}
				}
				break;
			}
		}

		/// <summary>
		/// The target's attack data holds this enemy's attack, so a ranged attack ignores the
		/// stagger. A melee attack is replaced by its miss override before the switch to STAGGER.
		/// </summary>
		public override void OnStagger()
		{
			if(!owner.Target.skirmishData.attackData.attackTechnique.HasTag(LWItemTechniqueTags.Ranged_Attack))
			{
				LWItemTechnique missOverride = owner.enemyState.GetMissOverride(owner.currentTechnique);
				owner.SetCurrentTechnique(missOverride);
				throw new LWChangeStateException(owner.STAGGER);
			}
		}
		
		public override void OnClash()
		{
			owner.SetCurrentTechnique(owner.enemyState.AttackToClashTechnique);
			throw new LWChangeStateException(owner.CLASH);
		}
	}

	/// <summary>
	/// Plays the stagger, then plays its first child, when it has one, in the idle step until
	/// CounterAttackFailed or a hit arrives. During the stagger, a hit that picked the heavy damage
	/// technique also gets the heavy damage camera.
	/// </summary>
	private class Stagger : LWEnemyState
	{
		public enum StaggerState
		{
			STAGGER,
			STAGGER_IDLE,
			BACK_IN_POSITION,
		}
		
		private StaggerState state;

		public Stagger(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter STAGGER", owner.id.ToString());
			
			state = StaggerState.STAGGER;
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		public override void OnNotification(string message, LWFighter sender = null)
		{
			switch(message)
			{
				case "CounterAttackFailed":
				{
					OnCounterAttackFailed();
				}
				break;
			}
		}
		
		public override void OnCounterAttackFailed()
		{			
			if(owner.currentTechnique.BackInPosition)
			{
				state = StaggerState.BACK_IN_POSITION;
				owner.SetBackInPositionTechnique();
				owner.ApplyTechnique(owner.currentTechnique);
			}
			else
			{
				LWArenaManager.combatManager.Unlock(owner);
				GoToIdle();
			}
		}
		
		public override void OnDamage(float damagePoints = 0)
		{	
			owner.SetDamageTechnique(true);
			if(owner.currentTechnique == owner.enemyState.HeavyDamage)
			{
				LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ENEMY_HEAVY_DAMAGE, owner.SpawnPoint);
			}
			ApplyDamage(damagePoints);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			
			switch(state)
			{
				case StaggerState.STAGGER:
				{
					if(owner.CurrentTechniqueComplete())
					{
						state = StaggerState.STAGGER_IDLE;
						// Without a child technique, the stagger technique itself plays again in
						// the idle step.
						if(owner.currentTechnique.ChildTechniques.Count > 0)
						{
							owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
						}
						owner.ApplyTechnique(owner.currentTechnique);
					}
				}
				break;
				
				case StaggerState.STAGGER_IDLE:
				{
				}
				break;
				
				case StaggerState.BACK_IN_POSITION:
				{
					if(owner.CurrentTechniqueComplete())
					{
						LWArenaManager.combatManager.Unlock(owner);
						GoToIdle();
					}
				}
				break;
			}
		}
		
		public override void OnExit()
		{
		}
	}

	private class Dodge: LWEnemyState
	{		
		public enum DodgeState
		{
			DODGE,
			BACK_IN_POSITION,
		}
		
		private DodgeState state;

		public Dodge(LWEnemy owner) : base(owner)
		{}
		
		/// <summary>
		/// A dodge does not change the camera.
		/// </summary>
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter DODGE", owner.id.ToString());

			state = DodgeState.DODGE;
			if(LWArenaManager.combatManager.IsPlayerTarget(owner))
			{
				owner.gui.Disable();
			}
			owner.ApplyTechnique(owner.currentTechnique, false);
		}
		
		/// <summary>
		/// Hits are ignored while dodging.
		/// </summary>
		public override void OnDamage(float damagePoints = 0)
		{}
		
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			
			switch(state)
			{
				case DodgeState.DODGE:
				{
					if(owner.CurrentTechniqueComplete())
					{
						// The counter-attack chance equals the endurance amount, so at half
						// endurance about half of all dodges counter; ForceCounterAttack always
						// counters. Otherwise the target gets OnStaggerEnd and the enemy moves
						// back into position.
						if(!owner.disarmed)
						{
							bool forceCounter = owner.enemyState.ForceCounterAttack;
							if(forceCounter || UnityEngine.Random.value < owner.enemyState.Endurance.Amount)
							{
								owner.SetCurrentTechnique(owner.enemyState.CounterAttackFromDodgeTechnique);	
								throw new LWChangeStateException(owner.COUNTER_ATTACK);					
							}
						}
						
						owner.Target.SendMessage("OnStaggerEnd");
						
						state = DodgeState.BACK_IN_POSITION;
						owner.SetBackInPositionTechnique();
						owner.ApplyTechnique(owner.currentTechnique, false);
					}
				}
				break;
				
				case DodgeState.BACK_IN_POSITION:
				{
					if(owner.CurrentTechniqueComplete())
					{
						LWArenaManager.combatManager.Unlock(owner);
						// Returns to the state before the dodge. DEFENSE then sees DODGE as its
						// previous state and skips its intro.
						throw new LWChangeStateException(owner.GetPreviousState());
					}
				}
				break;
			}
		}
		
		public override void OnExit()
		{
		}
	}

	private class Parry : LWEnemyState
	{	
		public Parry(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter PARRY", owner.id.ToString());

			owner.SetCurrentTechnique(owner.enemyState.ParryTechnique);
			owner.ApplyTechnique(owner.currentTechnique, false);
		}
		
		/// <summary>
		/// The damage was computed in OnAttackNotification with parry armor. It is applied here
		/// without debuffs and without entering the DAMAGE state.
		/// </summary>
		public override void OnDamage(float damagePoints = 0)
		{
			if(owner.HasSound("sfx_enemy_weapon_parry"))
			{
				owner.PlaySound("sfx_enemy_weapon_parry");
			}
			else
			{
				LWArenaManager.combatManager.GetPlayer().VirtPlaySound("sfx_weapon_parry");
			}
			owner.ActivateGfx("sparks_oneshot_fx");
			
			float damage = owner.skirmishData.defenseData.damagePointsTaken;
			owner.enemyState.Health.Increase(-damage);
			owner.gui.ShowDamagePoints(Mathf.RoundToInt(damage), owner.skirmishData.attackData.isCritic);
			
			if(owner.IsDead())
			{
				if(owner.CanGoToDeath())
				{
					throw new LWChangeStateException(owner.DEATH);
				}
				else if(owner.GetType() == EnemyType.GUNZAR)
				{
					LightningFX.Pause();
					owner.PlaySound("sfx_gunzar_white_flash");
					owner.TurnFullScreenFlashOn();
					if(!LWArenaManager.combatManager.BossIntro)
					{
						AudioManager.instance.StopMusic(0.3f);
					}
					LWArenaManager.combatManager.NotifyTarget(owner, "StartOutro");
				}
			}
		}
		
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}
		
		/// <summary>
		/// Every attack that arrives during a parry is parried, with no roll.
		/// </summary>
		public override void OnAttackNotification (AttackData attackData)
		{
			owner.skirmishData.attackData.Copy(attackData);
			owner.skirmishData.defenseData = new DefenseData();
	
			attackData.isCritic = false;			
			owner.skirmishData.defenseData.damagePointsTaken = owner.ComputeDamageTaken(attackData, true);
			owner.skirmishData.defenseData.isMortalAttack = owner.enemyState.Health.Value - 
				owner.skirmishData.defenseData.damagePointsTaken <= 0;
			owner.skirmishData.defenseData.responseType = AttackResponseType.PARRY;
		}
		
		public override void OnParryNotification()
		{
		}
		
		/// <summary>
		/// Slow motion is skipped when the parried attack is ranged.
		/// </summary>
		public override void OnBeginSlowMotion(float fadeTime)
		{
			if(!owner.skirmishData.attackData.attackTechnique.HasTag(LWItemTechniqueTags.Ranged_Attack))
			{
				TimeManager.Instance.FadeTo(0.3f, fadeTime, 0);
			}
		}
		
		/// <summary>
		/// After the parry clip the enemy unlocks and idles; there is no back-in-position step.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if(owner.CurrentTechniqueComplete())
			{
				LWArenaManager.combatManager.Unlock(owner);
				GoToIdle();
			}
		}
		
		public override void OnExit()
		{
		}
	}

	private class CounterAttack: LWEnemyState
	{		
		public enum CounterAttackState
		{
			COUNTER_ATTACK,
			BACK_IN_POSITION,	
		}
	
		private CounterAttackState state;

		public CounterAttack(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter COUNTER ATTACK", owner.id.ToString());
			
			state = CounterAttackState.COUNTER_ATTACK;
			owner.NotifyAttack();
			owner.ApplyTechnique(owner.currentTechnique, false);
		}
		
		public override void OnDamage(float damagePoints = 0)
		{}
	
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}
	
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			switch(state)
			{
				case CounterAttackState.COUNTER_ATTACK:
				{
					if(owner.CurrentTechniqueComplete())
					{
						if(owner.currentTechnique.BackInPosition)
						{
							state = CounterAttackState.BACK_IN_POSITION;
							owner.SetBackInPositionTechnique();
							owner.ApplyTechnique(owner.currentTechnique);
						}
						else
						{
							LWArenaManager.combatManager.Unlock(owner);
							// After a counter from a clash the enemy idles. Otherwise it returns
							// to GetNextToLastState, one step further back than the previous
							// state, which is the dodge.
							if(owner.GetPreviousState() == owner.CLASH)
							{
								GoToIdle();
							}
							else
							{
								throw new LWChangeStateException(owner.GetNextToLastState());
							}
						}
					}
				}
				break;
				
				case CounterAttackState.BACK_IN_POSITION:
				{
					if(owner.CurrentTechniqueComplete())
					{
						LWArenaManager.combatManager.Unlock(owner);
						if(owner.GetPreviousState() == owner.CLASH)
						{
							GoToIdle();
						}
						else
						{
							throw new LWChangeStateException(owner.GetNextToLastState());
						}
					}
				}
				break;
			}
		}
		
		public override void OnExit()
		{
		}
	}

	/// <summary>
	/// Blade lock. It plays the move into the clash, then plays the clash idle in a step with no
	/// exit until Stagger or PushAfterClash arrives. Stagger plays the pushed technique in STAGGER;
	/// a push may lead to a counter attack. Hits are ignored throughout.
	/// </summary>
	private class Clash : LWEnemyState
	{
		public enum ClashState
		{
			TO_CLASH,
			CLASH_IDLE,
			PUSH,
			BACK_IN_POSITION,
		}
		
		private ClashState state;
		
		public Clash(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter CLASH", owner.id.ToString());
			
			state = ClashState.TO_CLASH;
			owner.ApplyTechnique(owner.currentTechnique, false);
		}

		public override void OnNotification(string message, LWFighter sender = null)
		{
			switch(message)
			{
				case "Stagger":
				{
					OnStagger();
				}
				break;

				case "PushAfterClash":
				{
					OnPushAfterClash();
				}
				break;
			}
		}
		
		public override void OnStagger ()
		{
			owner.SetCurrentTechnique(owner.enemyState.GetPushedTechnique);
			throw new LWChangeStateException(owner.STAGGER);
		}
		
		/// <summary>
		/// The push plays the first child of the clash idle technique.
		/// </summary>
		public override void OnPushAfterClash ()
		{
			state = ClashState.PUSH;
			owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
			owner.ApplyTechnique(owner.currentTechnique, false);
		}
	
		public override void OnDamage(float damagePoints = 0)
		{}
		
		public override void OnUpdate ()
		{
			base.OnUpdate ();
			
			switch(state)
			{
				case ClashState.TO_CLASH:
				{
					if(owner.CurrentTechniqueComplete())
					{
						state = ClashState.CLASH_IDLE;
						owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
						owner.ApplyTechnique(owner.currentTechnique, false);
					}
				}
				break;
	
				case ClashState.CLASH_IDLE:
				{
				}
				break;
				
				case ClashState.PUSH:
				{
					if(owner.CurrentTechniqueComplete())
					{
						// Same counter-attack roll as in Dodge, using the counter-from-clash
						// technique.
						bool forceCounter = owner.enemyState.ForceCounterAttack;
						if(forceCounter || UnityEngine.Random.value < owner.enemyState.Endurance.Amount)
						{
							owner.SetCurrentTechnique(owner.enemyState.CounterAttackFromClashTechnique);	
							throw new LWChangeStateException(owner.COUNTER_ATTACK);
						}
						
						owner.Target.SendMessage("OnStaggerEnd");
						
						state = ClashState.BACK_IN_POSITION;
						owner.SetBackInPositionTechnique();
						owner.ApplyTechnique(owner.currentTechnique, false);
					}
				}
				break;
				
				case ClashState.BACK_IN_POSITION:
				{
					if(owner.CurrentTechniqueComplete())
					{
						LWArenaManager.combatManager.Unlock(owner);
						GoToIdle();
					}
				}
				break;
			}
		}

		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}

		public override void OnExit()
		{}
	}

	/// <summary>
	/// Heal action. The weapon is hidden and combat stays locked for the whole animation; the
	/// healing itself happens when Heal is called. OnExit shows the weapon, ends the cure for the
	/// target and unlocks on every exit.
	/// </summary>
	private class Cure : LWEnemyState
	{
		public Cure(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter CURE", owner.id.ToString());
			
			owner.HideMainWeapon();
			LWArenaManager.combatManager.Lock(owner);
			owner.ApplyTechnique(owner.currentTechnique, true);
			LWArenaManager.combatManager.NotifyTarget(owner, "CureStart");
			if(!string.IsNullOrEmpty(owner.currentTechnique.OnStart))
			{
				owner.SendMessage(owner.currentTechnique.OnStart);
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if(owner.CurrentTechniqueComplete())
			{
				if(!string.IsNullOrEmpty(owner.currentTechnique.OnEnd))
				{
					owner.SendMessage(owner.currentTechnique.OnEnd);
				}
				
				throw new LWChangeStateException(owner.IDLE_COUNTDOWN);
			}
		}
		
		public override void OnExit()
		{
			owner.ShowMainWeapon();
			LWArenaManager.combatManager.NotifyTarget(owner, "CureEnd");
			LWArenaManager.combatManager.Unlock(owner);
		}
	}

	/// <summary>
	/// Defensive stance. Entered from idle, it plays an intro, shows the stance on the bar, adds a
	/// global cooldown modifier and resets tactical time. Entered from any other state it resumes
	/// the stance loop directly. It ends when the tactical cooldown completes or ForceDefenseExit
	/// is called.
	/// </summary>
	private class Defense : LWEnemyState
	{
		public enum DefenseState
		{
			INTRO,
			DEFENSE
		}

		private DefenseState state;
		
		private LWValueModifier defenseCooldown;
		
		public Defense(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter DEFENSE", owner.id.ToString());
			
			owner.isInDefensiveStance = true;
			if(owner.OnDefenseEnter != null)
			{
				owner.OnDefenseEnter();
			}
	
			if(owner.GetPreviousState() == owner.IDLE_COOLDOWN || 
				owner.GetPreviousState() == owner.IDLE_COUNTDOWN)
			{
				state = DefenseState.INTRO;
				owner.ShowBuffOnBar(BuffId.DEFENSIVE_STANCE);
				
				defenseCooldown = new LWValueModifier();
				defenseCooldown.targetAttribute = LWTargetAttribute.COOLDOWN_TIME;
				defenseCooldown.blendMode = LWBlendMode.MULTIPLY;
				// Multiplies cooldown time by 3, so a 4-second cooldown lasts 12 seconds while
				// defending.
				defenseCooldown.value = 3;
				owner.enemyState.ModifierManager.AddModifier("Global", defenseCooldown);
	
				owner.tacticalTime.ResetCooldown(true);
				LWArenaManager.combatManager.Lock(owner);
				owner.SetCurrentTechnique(owner.enemyState.DefenseTechnique);
				owner.ApplyTechnique(owner.currentTechnique, true);
				
			}
			else
			{
				state = DefenseState.DEFENSE;
				owner.SetCurrentTechnique(owner.enemyState.DefenseTechnique.ChildTechniques[0]);
				owner.ApplyTechnique(owner.currentTechnique, false);
			}
		}
		
		public override void ForceDefenseExit()
		{
			GoToIdle();
		}
	
		public override void OnDamage(float damagePoints = 0)
		{
			owner.SetDamageTechnique(true);
			ApplyDamage(damagePoints);
		}
		
		/// <summary>
		/// In defense the dodge roll uses DefenseDodgeProbability, compared with &lt;=, so a value
		/// of 1 always dodges. Any other parryable attack is parried without a difficulty roll.
		/// </summary>
		public override void OnAttackNotification(AttackData attackData)
		{
			owner.skirmishData.attackData.Copy(attackData);
			owner.skirmishData.defenseData = new DefenseData();
			
			if(attackData.attackTechnique != null)
			{
				if(attackData.attackTechnique.AllowDodge && 
				   UnityEngine.Random.value <= owner.enemyState.DefenseDodgeProbability)
				{
					owner.skirmishData.defenseData.responseType = AttackResponseType.DODGE;
					return;
				}
				else if(attackData.attackTechnique.AllowParry)
				{
					attackData.isCritic = false;

					owner.skirmishData.defenseData.damagePointsTaken = owner.ComputeDamageTaken(attackData, true);
					owner.skirmishData.defenseData.isMortalAttack = owner.enemyState.Health.Value - 
							owner.skirmishData.defenseData.damagePointsTaken <= 0;
					owner.skirmishData.defenseData.responseType = AttackResponseType.PARRY;	
					
					return;
				}
			}
			
			owner.skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
			owner.skirmishData.defenseData.damagePointsTaken = owner.ComputeDamageTaken(attackData, false);
			owner.skirmishData.defenseData.isMortalAttack = owner.enemyState.Health.Value - 
					owner.skirmishData.defenseData.damagePointsTaken <= 0;
		}
		
		public override void OnParryNotification()
		{
			if(owner.skirmishData.defenseData.responseType == AttackResponseType.PARRY)
			{
				if(!owner.skirmishData.attackData.attackTechnique.HasTag(LWItemTechniqueTags.Ranged_Attack))
				{
					LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ENEMY_PARRY, owner.SpawnPoint);
				}
				throw new LWChangeStateException(owner.PARRY);
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
				
			switch(state)
			{
				case DefenseState.INTRO:
				{
					if(owner.CurrentTechniqueComplete())
					{
						state = DefenseState.DEFENSE;		
						LWArenaManager.combatManager.Unlock(owner);
						owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
						owner.ApplyTechnique(owner.currentTechnique);
					}
				}
				break;
				
				case DefenseState.DEFENSE:
				{
				}
				break;
			}
		}
		
		public override void OnTacticalCooldownComplete()
		{
			base.OnTacticalCooldownComplete();
		
			throw new LWChangeStateException(owner.IDLE_COUNTDOWN);
		}
		
		public override bool CanFighterDefence()
		{
			return false;
		}
		
		/// <summary>
		/// Leaving for DODGE keeps the stance, modifier and bar icon, because Dodge returns here;
		/// every other exit removes them.
		/// </summary>
		public override void OnExit()
		{
			if(owner.GetCurrentState() != owner.DODGE)
			{
				owner.isInDefensiveStance = false;
				owner.ShowBuffRemoval(BuffId.DEFENSIVE_STANCE);
				owner.HideBuffFromBar(BuffId.DEFENSIVE_STANCE);
				owner.enemyState.ModifierManager.GetModifierSet("Global").RemoveModifier(defenseCooldown);
			}

			if(owner.OnDefenseExit != null)
			{
				owner.OnDefenseExit();
			}
		}
	}
	
	/// <summary>
	/// Answers a mind blast. An immune enemy plays its mind shield technique and then idles. A
	/// vulnerable one shows the shield effect and takes damage, and otherwise stays until
	/// MindBlastEnd arrives.
	/// </summary>
	private class MindShield : LWEnemyState
	{
		public MindShield(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter MIND_SHIELD", owner.id.ToString());
		}
		
		public override void OnDamage(float damagePoints = 0)
		{
			if(owner.enemyState.MindBlastImmune)
			{
				owner.SetCurrentTechnique(owner.enemyState.MindShieldTechnique);
				owner.ApplyTechnique(owner.currentTechnique, true);
				owner.gui.ShowBuff(BuffId.MINDBLAST, true);
			}
			else
			{
				LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ENEMY_MIND_SHIELD, owner.SpawnPoint);
				owner.ActivateGfx(owner.enemyState.MindShieldTechnique.GfxDescs[0].gfx);
				owner.SetDamageTechnique(true);
				ApplyDamage(damagePoints);
			}
		}		

		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}

		public override void OnUpdate ()
		{
			if(owner.enemyState.MindBlastImmune)
			{
				if(owner.CurrentTechniqueComplete())
				{
					LWArenaManager.combatManager.Unlock(owner);
					GoToIdle();
				}
			}
		}

		public override void OnNotification(string message, LWFighter sender = null)
		{			
			switch(message)
			{
				case "MindBlastEnd":
				{
					GoToIdle(); 
				}
				break;
			}
		}
	}	
	
	private class Damage: LWEnemyState
	{
		public enum DamageState
		{
			DAMAGE,
			BACK_IN_POSITION,
		}
		
		private DamageState state;
		
		public Damage(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter DAMAGE", owner.id.ToString());
			
			// Timers pause and the current animation stops before the chosen damage technique
			// plays.
			state = DamageState.DAMAGE;
			owner.PauseTimers();
			owner.animationSequence.Stop(true);
			
			owner.ApplyTechnique(owner.currentTechnique, false);
			LWArenaManager.combatManager.Lock(owner);
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			switch(state)
			{
				case DamageState.DAMAGE:
				{	
					if(owner.CurrentTechniqueComplete())
					{
						// A hit that left health at zero without killing ends in WAITING_FOR_DEATH
						// once the damage clip finishes.
						if (!owner.IsDead())
						{
							if(owner.currentTechnique.BackInPosition)
							{
								state = DamageState.BACK_IN_POSITION;
		
								owner.SetBackInPositionTechnique();
								owner.ApplyTechnique(owner.currentTechnique);
							}
							else
							{
								LWArenaManager.combatManager.Unlock(owner);
								GoToIdle();
							}
						}
						else
						{
							throw new LWChangeStateException(owner.WAITING_FOR_DEATH);
						}
					}
				}
				break;
				
				case DamageState.BACK_IN_POSITION:
				{
					if(owner.CurrentTechniqueComplete())
					{
						LWArenaManager.combatManager.Unlock(owner);
						GoToIdle();
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// A hit during damage restarts the damage animation in place instead of re-entering the
		/// state, so the lock and timer pause in OnEnter are not repeated. A DEATH request is
		/// passed on.
		/// </summary>
		public override void OnDamage(float damagePoints = 0)
		{	
			try
			{
				base.OnDamage(damagePoints);
			}
			catch(LWChangeStateException e)
			{
				if(e.GetNextState() == owner.DEATH)
				{
					throw new LWChangeStateException(owner.DEATH);
				}
				else if(e.GetNextState() == owner.DAMAGE)
				{
					owner.SetDamageTechnique(true);

					owner.animationSequence.Stop(true);
					owner.ApplyTechnique(owner.currentTechnique, false);
				}
			}
		}

		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}
		
		public override void OnExit()
		{
		}
	}

	/// <summary>
	/// Holds a zero-health enemy whose death was postponed. The collider is off and the enemy idles
	/// until a finishing move or another hit.
	/// </summary>
	private class WaitingForDeath : LWEnemyState
	{
		public WaitingForDeath(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter ()
		{
			Log.LogInfo("ENEMY {0}: enter WAITING FOR DEATH", owner.id.ToString());
			
			owner.skeletonCollider.enabled = false;
			owner.PlayIdleAnimation(true);

			// Gunzar releases the lock here and refuses every lock request while waiting.
			if(owner.GetType() == EnemyType.GUNZAR)
			{
				LWArenaManager.combatManager.Unlock(owner);
			}
		}

		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return owner.GetType() != EnemyType.GUNZAR && owner != unlocker;
		}
			
		public override void OnDamage(float damagePoints = 0)
		{
			if (owner.CanGoToDeath() && owner.GetType() != EnemyType.GUNZAR)
			{
				throw new LWChangeStateException(owner.DEATH);
			}
			owner.SetDamageTechnique(false);
			throw new LWChangeStateException(owner.DAMAGE);
		}
		
		public override void OnUpdate ()
		{
		}
	}

	/// <summary>
	/// Timed pause; the caller sets seconds before the transition, as ApplyRefill does.
	/// </summary>
	private class Waiting : LWEnemyState
	{
		private float timer = 0;
		public float seconds = 0;

		public Waiting(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			LWArenaManager.combatManager.Lock(owner);
			LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ENEMY_DRINK, owner.SpawnPoint);
			timer = 0;
		}
	
		public override void OnUpdate()
		{
			timer += Time.deltaTime;
			if(timer >= seconds)
			{
				LWArenaManager.combatManager.Unlock(owner);
				throw new LWChangeStateException(owner.GetPreviousState());
			}
		}
		
		public override void OnExit()
		{
		}
	}
	
	/// <summary>
	/// Plays the death animation, then hands over to DEAD.
	/// </summary>
	private class Death : LWEnemyState
	{
		public Death(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter DEATH", owner.id.ToString());
			
			// An analytics event records the enemy class.
			Flurry.LogEvent("COMBAT_ENEMY_DEATH", new string[]{"class", owner.enemyState.Description()});

			owner.DeactivateActiveBuffsDebuffs();
			owner.ForceSimpleShadow();

			owner.skeletonCollider.enabled = false;
			LWItemTechnique technique;
			// A current technique tagged Death keeps playing. A debuff death uses the generic
			// DeathTechnique, and any other death uses the technique matching the killing attack.
			if(owner.currentTechnique != null && owner.currentTechnique.HasTag(LWItemTechniqueTags.Death))
			{
				technique = owner.currentTechnique;
			}
			else
			{
				if(owner.debuffDeath)
				{
					technique = owner.enemyState.DeathTechnique;
				}
				else
				{
					technique = owner.enemyState.GetDeathTechnique(owner.skirmishData.attackData.attackTechnique);
				}
			}
			owner.SetCurrentTechnique(technique);
			owner.ShowDamageFx(owner.bloodGfx);
		
			owner.PauseTimers();
			owner.HideGui();
			LWArenaManager.combatManager.Lock(owner);
			
			if(LWEnemy.OnEnemyDeathEvent != null)
			{
				LWEnemy.OnEnemyDeathEvent(owner, owner.debuffDeath);
			}

			if(owner.currentTechnique.CameraType == LWCameraType.PLAYER_CAMERA &&
			   ChangeCamera())
			{
				owner.NotifyTarget("LockTarget");
			}
			owner.ApplyTechnique(owner.currentTechnique, ChangeCamera());
		}

		/// <summary>
		/// The death camera is used for a debuff death, for an attack with no technique, or for an
		/// attack aimed at a single target.
		/// </summary>
		private bool ChangeCamera()
		{
			return owner.debuffDeath || 
					owner.skirmishData.attackData.attackTechnique == null ||
					owner.skirmishData.attackData.attackTechnique.TargetType == LWAttackTargetType.TARGET;
		}

		/// <summary>
		/// The death camera starts only when this enemy's own lock arrives, and only for camera
		/// types other than NONE and the player camera.
		/// </summary>
		public override void OnCombatLocked (LWFighter locker)
		{
			if(locker == owner && 
				owner.currentTechnique != null && 
				owner.currentTechnique.CameraType != LWCameraType.NONE &&
				owner.currentTechnique.CameraType != LWCameraType.PLAYER_CAMERA &&
				ChangeCamera())
			{
				LWArenaManager.cameraManager.ActivateRandomCamera(owner.currentTechnique.CameraType, owner.SpawnPoint);
			}
		}
		
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return owner != unlocker;
		}

		public override void OnDamage(float damagePoints = 0)
		{
		}

		/// <summary>
		/// Starts the dissolve if nothing has started it yet, then switches to DEAD.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if(owner.CurrentTechniqueComplete())
			{
				if(owner.dissolveAnimator.state == DissolveAnimator.State.NotStarted)
				{
					StartDissolve();
				}
				
				throw new LWChangeStateException(owner.DEAD);
			}
		}
		
		public override void StartDissolve()
		{
			owner.dissolveAnimator.FadeOut();
			owner.SetShadowVisible(false, owner.dissolveAnimator.fadeOutTime);
			owner.ActivateGfx("DeathPaperBurn_Fx");
		}
	}

	/// <summary>
	/// Finishing-move death. It plays the finishing technique without changing the camera and
	/// reports the death with true as the second event argument.
	/// </summary>
	private class DeathFinishing : LWEnemyState
	{
		public DeathFinishing(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{
			Log.LogInfo("ENEMY {0}: enter DEATH FINISHING", owner.id.ToString());
			
			owner.ForceSimpleShadow();

			owner.DeactivateActiveBuffsDebuffs();
			owner.skeletonCollider.enabled = false;
		
			owner.PauseTimers();
			owner.HideGui();
			LWArenaManager.combatManager.Lock(owner);
			
			if(LWEnemy.OnEnemyDeathEvent != null)
			{
				LWEnemy.OnEnemyDeathEvent(owner,true);
			}

			owner.SetCurrentTechnique(owner.enemyState.FinishingDeathTechnique);
			// With attachToPlayer true, a finishing technique with more than one clip also drives
			// the player's AnimationSequence.
			owner.ApplyTechnique(owner.currentTechnique, false, false, true);
		}
				
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return owner != unlocker;
		}

		public override void OnDamage(float damagePoints = 0)
		{
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if(owner.CurrentTechniqueComplete())
			{
				if(owner.dissolveAnimator.state == DissolveAnimator.State.NotStarted)
				{
					StartDissolve();
				}
				
				throw new LWChangeStateException(owner.DEAD);
			}
		}
		
		public override void StartDissolve()
		{
			owner.dissolveAnimator.FadeOut();
			owner.SetShadowVisible(false, owner.dissolveAnimator.fadeOutTime);
			owner.ActivateGfx("DeathPaperBurn_Fx");
		}
	}
	
	/// <summary>
	/// Waits for the dissolve to finish and reports the death, then on the next update unlocks and
	/// disables.
	/// </summary>
	private class Dead : LWEnemyState
	{
		public enum DeadState
		{
			DEAD,
			UNLOCK
		}
		
		private DeadState state;

		public Dead(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{	
			Log.LogInfo("ENEMY {0}: enter DEAD", owner.id.ToString());
			
			state = DeadState.DEAD;
		}
		
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return owner != unlocker;
		}

		public override void StartDissolve()
		{
		}

		public override void OnDamage(float damagePoints = 0)
		{}

		public override void OnUpdate()
		{
			switch(state)
			{
				case DeadState.DEAD:
				{
					if(owner.dissolveAnimator.state == DissolveAnimator.State.Done)
					{
						state = DeadState.UNLOCK;
						LWArenaManager.combatManager.OnEnemyDeath(owner);
					}
				}
				break;
				case DeadState.UNLOCK:
				{
					LWArenaManager.combatManager.Unlock(owner);
					throw new LWChangeStateException(owner.DISABLED);
				}
			}
		}
	}
	
	private class Disabled : LWEnemyState
	{	
		public Disabled(LWEnemy owner) : base(owner)
		{}

		public override void OnBeginSlowMotion(float fadeTime)
		{}

		public override void OnDamage(float damagePoints = 0)
		{}
		
		public override void OnEnter()
		{
			LWCombatManager.OnCombatFinishedEvent -= owner.OnCombatFinished;
			Log.LogInfo("ENEMY {0}: enter DISABLED", owner.id.ToString());
			// The object stays active only for a dead enemy while the outro plays; every other
			// enemy is deactivated.
			owner.gameObject.SetActive(LWArenaManager.combatManager.playingOutro && owner.IsDead());
		}
		public override void OnUpdate()
		{}
	}
	
	/// <summary>
	/// Runs scripted techniques. When a non-looping clip ends, its OnEnd handler is sent by name
	/// and must continue or finish the action; without one, FinishTechnique unlocks and idles.
	/// Looping techniques end only through messages or those handlers.
	/// </summary>
	private class ExecuteAction : LWEnemyState
	{
		public ExecuteAction(LWEnemy owner) : base(owner)
		{}
		
		public override void OnEnter()
		{}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if(!owner.currentTechnique.Loop && owner.CurrentTechniqueComplete())
			{	
				if(!string.IsNullOrEmpty(owner.currentTechnique.OnEnd))
				{
					owner.SendMessage(owner.currentTechnique.OnEnd);
				}
				else
				{
					FinishTechnique();
				}
			}
		}
		
		public override bool AcceptLockRequest (LWFighter unlocker)
		{
			return unlocker != owner;
		}

		public override void OnDamage(float damagePoints = 0)
		{
			owner.SetDamageTechnique(true);
			ApplyDamage(damagePoints);
		}
		
		/// <summary>
		/// The enemy is already in EXECUTE_ACTION, so a chained technique starts without a
		/// transition.
		/// </summary>
		public override void StartTechnique(LWItemTechnique technique, bool changeCamera, bool lockingTechnique = true)
		{
			if(lockingTechnique)
			{
				LWArenaManager.combatManager.Lock(owner);
			}
			
			owner.SetCurrentTechnique(technique);

			owner.ApplyTechnique(technique, changeCamera);
			if(!string.IsNullOrEmpty(owner.currentTechnique.OnStart))
			{
				owner.SendMessage(owner.currentTechnique.OnStart);
			}
		}
		
		public override void FinishTechnique()
		{
			LWArenaManager.combatManager.Unlock(owner);
			GoToIdle();
		}
	}
	
	/// <summary>
	/// The static events are shared by all enemies. The instance events below let attached
	/// components follow this enemy's idle, defense, equipment and damage moments.
	/// </summary>
	public static event EnemyDeathEvent OnEnemyDeathEvent;
	public static event EnemyEvent OnEnemySpawnEvent;
	public static event EnemyEvent OnEnemyDamageEvent;
	
	public event Action OnTacticalCooldownCompleteEvent;
	public event Action OnApplyDamageEvent;
	public event Action OnDamagePlayer;
	public event Action OnIdleEnter;
	public event Action OnIdleExit;
	public event Action OnDefenseEnter;
	public event Action OnDefenseExit;
	public event Action OnIdleAnimationStart;
	public event Action OnIdleAnimationEnd;
	/// <summary>
	/// A handler that returns true makes OnAttackNotification skip its own response logic.
	/// </summary>
	public event OnAttackNotificationEvent OnAttackNotificationHandler;
	public event Action OnShowStandardEquipment;
	public event Action OnHideStandardEquipment;
	
	
	/// <summary>
	/// One instance per state, built in Awake and reused. State fields such as timers persist
	/// between visits, which is why each OnEnter resets them.
	/// </summary>
	private LWEnemyState INTRO;
	private LWEnemyState SPAWN;
	private LWEnemyState IDLE_COUNTDOWN;
	private LWEnemyState IDLE_COOLDOWN;
	private LWEnemyState MIND_SHIELD;
	private LWEnemyState WAITING_FOR_ATTACK;
	private LWEnemyState ATTACK;
	private LWEnemyState STAGGER;
	private LWEnemyState CLASH;
	private LWEnemyState CURE;
	private LWEnemyState DODGE;		
	private LWEnemyState PARRY;
	private LWEnemyState COUNTER_ATTACK;
	private LWEnemyState DEFENSE;
	private LWEnemyState DAMAGE;
	private LWEnemyState EXECUTE_ACTION;
	private LWEnemyState WAITING;
	private LWEnemyState WAITING_FOR_DEATH;
	private LWEnemyState DEATH;
	private LWEnemyState DEATH_FINISHING;
	private LWEnemyState DEAD;
	private LWEnemyState DISABLED;
	
	/// <summary>
	/// Builds the states and this enemy's runtime objects before any Start runs: the
	/// AnimationSequence, GUI, three power updaters, the enemy state from the combat manager's
	/// prototype, weapons, outfit and the renderer list. Outside Easy it also scales max health and
	/// weapon damage.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake();
		
		INTRO = new Intro(this);
		SPAWN = new Spawn(this);
		IDLE_COUNTDOWN = new IdleCountdown(this);
		IDLE_COOLDOWN = new IdleCooldown(this);
		MIND_SHIELD = new MindShield(this);
		WAITING_FOR_ATTACK = new WaitingForAttack(this);
		ATTACK = new Attack(this);
		STAGGER = new Stagger(this);
		CLASH = new Clash(this);
		CURE = new Cure(this);
		DODGE = new Dodge(this);		
		PARRY = new Parry(this);
		COUNTER_ATTACK = new CounterAttack(this);
		DEFENSE = new Defense(this);
		DAMAGE = new Damage(this);
		WAITING_FOR_DEATH = new WaitingForDeath(this);
		DEATH = new Death(this);
		DEATH_FINISHING = new DeathFinishing(this);
		DEAD = new Dead(this);
		DISABLED = new Disabled(this);
		
		EXECUTE_ACTION = new ExecuteAction(this);
		WAITING = new Waiting(this);
		
		transformComponent = transform;		
		animationSequence = gameObject.AddComponent<AnimationSequence>();
		Transform camController = transform.FindChild("CameraController");
		if(camController != null)
        {
			cameraController = camController.GetComponent<LWAnimatedCameraController>();
		}
		GameObject guiPrefab = Resources.Load("Combat/Prefabs/EnemyGUI") as GameObject;
		Transform guiObject =  ((GameObject)Instantiate(guiPrefab)).transform;
		guiObject.parent = transform;
		guiObject.position = headTransform.position;
		guiObject.localRotation = Quaternion.identity;
		// The GUI scale cancels the enemy's x scale on x and y: with a localScale.x of 2 the GUI
		// gets 0.002 on those axes, while z stays 0.004.
		float correctScale = 1;
		Vector3 scale = transform.localScale;
		float invScale = correctScale / scale.x;
		guiObject.localScale = new Vector3(0.004f * invScale, 0.004f * invScale, 0.004f);
		gui = guiObject.GetComponent<LWEnemyGui>();
		gui.EnemyTransform = headTransform;
		gui.HeadYOffset = damageCounterYOffset;
        
		// Three updaters come from the same prefab, for health, endurance and kai. They receive
		// their powers in InitConsumablePowers.
		GameObject consumablePowerPrefab = Resources.Load("Combat/Prefabs/ConsumablePower") as GameObject;
		GameObject updaterObject = (GameObject)Instantiate(consumablePowerPrefab);
		updaterObject.transform.parent = this.transform;
		healthUpdater = updaterObject.GetComponent<LWConsumablePowerUpdater>();

		updaterObject = (GameObject)Instantiate(consumablePowerPrefab);
		updaterObject.transform.parent = this.transform;
		enduranceUpdater = updaterObject.GetComponent<LWConsumablePowerUpdater>();
		
		updaterObject = (GameObject)Instantiate(consumablePowerPrefab);
		updaterObject.transform.parent = this.transform;
		kaiUpdater = updaterObject.GetComponent<LWConsumablePowerUpdater>();

		timers = new List<LWTimer>();
		registry = LWApplication.GetInstance().Settings;	
		skeletonCollider = skeletonMaster.collider;
		UIEventListener.Get (skeletonMaster).onClick = OnClick; 
		// Only the first call builds the enemy state; weapons, outfit and difficulty scaling below
		// read it.
		CreateEnemyState(LWArenaManager.combatManager.GetEnemyStatePrototype());

        id = UnityEngine.Random.Range (0, 100);

		#region CREATE WEAPONS	
		
		// Each weapon is snapped to its slot's origin and rotation.
		if(enemyState.MainWeapon != null)
		{
			Transform newObject = Instantiate(enemyState.MainWeapon) as Transform;
			newObject.parent = mainHandSlot;
			newObject.transform.localPosition = Vector3.zero;
			newObject.transform.localRotation = Quaternion.identity;		
			mainWeapon = newObject;
		}
		
		if(enemyState.SecondaryWeapon != null)
		{
			Transform newObject = Instantiate(enemyState.SecondaryWeapon) as Transform;
			newObject.parent = secondaryHandSlot;
			newObject.transform.localPosition = Vector3.zero;
			newObject.transform.localRotation = Quaternion.identity;
			secondaryWeapon = newObject;
		}

		if(enemyState.Shield != null)
		{
			Transform newObject = Instantiate(enemyState.Shield) as Transform;
			newObject.parent = shieldSlot;
			newObject.transform.localPosition = Vector3.zero;
			newObject.transform.localRotation = Quaternion.identity;
			secondaryWeapon = newObject;
		}
				
		// Outfit children whose name differs from enemyState.Outfit are deactivated and destroyed.
		// The matching child loads its armor material when it has a loader.
		foreach(Transform t in outfitSlot)
		{
			if(t.name != enemyState.Outfit)
			{
				t.gameObject.SetActive(false);
				Destroy (t.gameObject);
			}
			else
			{
				LWArmorMaterialLoader loader = t.GetComponent<LWArmorMaterialLoader>();
				if(loader != null)
				{
					loader.LoadMaterial();
				}
			}
		}
		
		// Particle renderers are left out, so dissolving and SetVisible act only on the other
		// renderers.
		Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
		renderers = new List<Renderer>();
		foreach(Renderer renderer in allRenderers)
		{
			if (renderer.GetComponent<ParticleSystem>() == null)
				renderers.Add(renderer);
		}
		
		dissolveAnimator = GetComponent<DissolveAnimator>();
		dissolveAnimator.SetRenderers(renderers);
		
		#endregion
	
		hasSunderArmor = false;
		forceCriticAttack = false;
		forceDodge = false;
		canExecuteSpecialTechnique = false;
		canExecuteForcedAttack = true;
		canBeSixthSenseTarget = true;
		
		// The enemy stays hidden until an intro, spawn or skipIntro path shows it.
		SetVisible(false);
		
		// Max health is rounded up to a multiple of 500: a max of 1800 with MaxHealthFactor 1.2
		// gives 2160, times 0.002 is 4.32, rounded up to 5, times 500 is 2500. The multiply
		// modifier is the ratio 2500/1800, about 1.39.
		if(LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel != GameState.DifficultyLevel.Easy)
		{
			LWValueModifier healthModifierHack = new LWValueModifier();
			float healthModifierFactor = GetDifficultyBasedValue("MaxHealthFactor");
			float finalMaxHealthValue;
			if(LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel == GameState.DifficultyLevel.Easy)
			{
				finalMaxHealthValue = Mathf.Floor(GetHealth().GetMaxValue() * healthModifierFactor *.002f) * 500f;
			}
			else
			{
				finalMaxHealthValue = Mathf.Ceil(GetHealth().GetMaxValue() * healthModifierFactor *.002f) * 500f;
			}
			
			healthModifierHack.targetAttribute = LWTargetAttribute.HEALTH_MAX;
			healthModifierHack.blendMode = LWBlendMode.MULTIPLY;
			healthModifierHack.value = finalMaxHealthValue / GetHealth().GetMaxValue();
			enemyState.ModifierManager.AddModifier("Global", healthModifierHack);
			
			// StartHealthValueMalus is a percentage taken off the starting health: 20 starts the
			// enemy at 80% of the modified max.
			if(enemyState.StartHealthValueMalus == 0)
			{
				enemyState.Health.Value = enemyState.MaxHealthMod;
			}
			else
			{
				enemyState.Health.Value = enemyState.MaxHealthMod * (100 - enemyState.StartHealthValueMalus)*.01f;	
			}
						
			// Weapon damage is multiplied by the DamageFactor difficulty value.
			LWValueModifier weaponDamage = new LWValueModifier();
			weaponDamage.targetAttribute = LWTargetAttribute.WEAPON_DAMAGE;
			weaponDamage.blendMode = LWBlendMode.MULTIPLY;
			weaponDamage.value = GetDifficultyBasedValue("DamageFactor");
			enemyState.ModifierManager.AddModifier("Global", weaponDamage);
		}
	}

	/// <summary>
	/// Damage point of the attack timeline. It reads the attack data stored on the target, which
	/// NotifyAttack filled. A single-target attack damages the target and plays the hit sound only
	/// on plain damage; an ALL attack damages the target and its allies; other target types deal no
	/// damage here. OnDamagePlayer fires either way.
	/// </summary>
	public void DamagePlayer()
	{
		switch(Target.skirmishData.attackData.attackTechnique.TargetType)
		{
			case LWAttackTargetType.TARGET :
				LWArenaManager.combatManager.DamageTarget(target, Target.skirmishData.attackData.damagePoints);
				
				if(Target.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE)
				{
					PlaySound("sfx_weapon_hitbody");
				}
				break;
				
			case LWAttackTargetType.ALL : 
				LWArenaManager.combatManager.DamageTargetAndAllies(this, Target.skirmishData.attackData.damagePoints);
				break;
		}
		
		if(OnDamagePlayer!=null)
			OnDamagePlayer();
	}
	
	public void PostDamageEnemy()
	{
		LWArenaManager.combatManager.PostDamageTarget(target);
	}
	
	/// <summary>
	/// Drink effects that support it are tinted red before they play.
	/// </summary>
	private void ActivateDrinkGfx(string gfx)
	{
		LWColorizeDrinkGfx drinkGfx = gfxManager.GetGfx(gfx).GetComponent<LWColorizeDrinkGfx>();
		if(drinkGfx != null)
		{
			drinkGfx.SetColor(Color.red);
		}
			
		gfxManager.ExecuteGfx(gfx);		
	}

	
	public void ActivateGfx(string name)
	{	
		gfxManager.ExecuteGfx(name);
	}
	
	public void ActivateGfxInPosition(string name, Vector3 position)
	{	
		gfxManager.ExecuteGfx(name, position);
	}
	
	public override void VirtPlaySound(string key)
	{
		PlaySound(key);
	}

	/// <summary>
	/// Looks a sound up in the current technique's sound bank first. It falls back to the base bank
	/// when there is no technique or the technique does not play the key.
	/// </summary>
	public void PlaySound(string key)
	{
		if(currentTechnique == null || 
		   !currentTechnique.PlaySound(key))
		{
			BasePlaySound(key);
		}
	}

	public void StopSound(string key)
	{
		if(currentTechnique == null || 
		   !currentTechnique.StopSound(key))
		{
			BaseStopSound(key);
		}
	}

	/// <summary>
	/// OnHideStandardEquipment fires even though only the main weapon is hidden.
	/// </summary>
	public void HideMainWeapon()
	{
		if(OnHideStandardEquipment!=null)
			OnHideStandardEquipment();
		
		mainWeapon.gameObject.SetActive(false);
    }

	public void HideSecondaryWeapon()
	{
		secondaryWeapon.gameObject.SetActive(false);
	}

	public void HideStandardEquipment()
	{
		if(OnHideStandardEquipment!=null)
			OnHideStandardEquipment();

		mainWeapon.gameObject.SetActive(false);
		secondaryWeapon.gameObject.SetActive(false);
	}

	/// <summary>
	/// The secondary weapon may be absent when showing; the hide methods need it to exist.
	/// </summary>
	public void ShowStandardEquipment()
	{
		if(OnShowStandardEquipment != null)
			OnShowStandardEquipment();

		mainWeapon.gameObject.SetActive(true);
		if(secondaryWeapon != null)
		{
			secondaryWeapon.gameObject.SetActive(true);
		}
	}
	
	public void ShowMainWeapon()
	{
		if(OnShowStandardEquipment != null)
			OnShowStandardEquipment();

		mainWeapon.gameObject.SetActive(true);
	}

	public void ShowSecondaryWeapon()
	{
		secondaryWeapon.gameObject.SetActive(true);
	}

	/// <summary>
	/// Moves the main weapon to the secondary hand slot at its origin, and EquipMainHand moves it
	/// back. These private methods take no arguments, so the name-based SendMessage calls can reach
	/// them.
	/// </summary>
	private void EquipSecondaryHand()
	{
		mainWeapon.parent = secondaryHandSlot;
		mainWeapon.localPosition = Vector3.zero;
		mainWeapon.localRotation = Quaternion.identity;
	}
	
	private void EquipMainHand()
	{
		mainWeapon.parent = mainHandSlot;
		mainWeapon.localPosition = Vector3.zero;
		mainWeapon.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Shows the debuff tutorial when this enemy has active debuffs or a combat behaviour.
	/// </summary>
	private void ShowDebuffTutorial()
	{
		if(enemyState.ActiveDebuffs.Count > 0 || 
		   enemyState.Behaviour != null)
		{
			LWArenaManager.guiManager.ShowTutorialPopup("CombatDebuff");
		}
	}
	
	public List<Renderer> Renderers
	{
		get
		{
			return renderers;
		}
	}

	/// <summary>
	/// Heals up to the modified max, rounded: a max of 300 with health 120.4 heals 180.
	/// </summary>
	public void RefillHealth()
	{
		int cure = Mathf.RoundToInt(enemyState.Health.MaxValueMod - enemyState.Health.Value);
		enemyState.Health.Increase(cure);
		LWArenaManager.guiManager.playerGui.ShowEnemyCurePoints(headTransform, headTransform.position.y, Mathf.RoundToInt((float)cure));
	}
	
	/// <summary>
	/// Returns to the player camera only when the target's last hit was neither mortal nor heavy.
	/// </summary>
	public void ActivatePlayerCameraFromTimeLine()
	{
		if(!Target.skirmishData.defenseData.isMortalAttack && !Target.skirmishData.attackData.causeHeavyDamage)
		{
			ActivatePlayerCamera();
		}
	}
	
	/// <summary>
	/// Unsubscribes here as well as in DISABLED, so an enemy destroyed before reaching DISABLED is
	/// removed from the combat-finished event.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		LWCombatManager.OnCombatFinishedEvent -= OnCombatFinished;
	}
		
	/// <summary>
	/// Debug overlay shown while combatManager.debugOn is set. Each column is placed by spawn-point
	/// x (705 for x of 0, 1010 for positive x, 400 for negative x) and drawn red during tactical
	/// cooldown and cyan otherwise.
	/// </summary>
	private void OnGUI()
	{
		if(LWArenaManager.combatManager.debugOn)
		{
			float px, py;
			if(spawnPoint.transform.localPosition.x == 0)
			{
				px = 705;
				py = 10;
			}
			else if(spawnPoint.transform.localPosition.x > 0)
			{
				px = 1010;
				py = 10;
			}
			else
			{
				px = 400;
				py = 10;
			}
			GUI.contentColor = tacticalTime.IsInCooldown() ? Color.red : Color.cyan;
			LWApplication builder = LWApplication.GetInstance();
			Rect r = new Rect(px, py, 300, builder.ScreenHeight - 20);
			
			string text;
			
			text = "*** " + gameObject.name + " ***\n";
	
			text += "--------------Status---------------\n";
			text += "-Health: " + enemyState.Health.Value.ToString("0.0") + " / " + enemyState.Health.MaxValueMod + "\n";
			text += "-Endurance: " + enemyState.Endurance.Value.ToString("0.0") + " / " + enemyState.Endurance.MaxValue + "\n";
			text += "-Kai: " + enemyState.Kai.Value.ToString("0.0") + " / " + enemyState.Kai.MaxValue + "\n";
			text += "--------------Base Attributes---------------\n";
			text += "-Strength: " + enemyState.StrengthMod + "\n";
			text += "-Dexterity: " + enemyState.DexterityMod + "\n";
			text += "-Intelligence: " + enemyState.IntelligenceMod + "\n";
			text += "--------------Derived Attributes---------------\n";
			text += "-Damage: " + enemyState.DamageMod + "\n";
			text += "-Armor: " + enemyState.ArmorMod + "\n";
			text += "-Action Rate: " + enemyState.MinActionRateMod + " - " + enemyState.MaxActionRateMod + "\n";
            text += "-Dodge Probability: " + enemyState.DodgeProbabilityMod + "\n";
            text += "-Critic Probability: " + enemyState.CriticProbabilityMod + "\n";
			text += "-Countdown Time: " + enemyState.CountdownTimeMod + "\n";
			text += "-Weapon Damage: " + enemyState.WeaponDamageMod + "\n";
	
			text += "-Turn: ";
			if(tacticalTime.IsInCooldown())
			{
				text += "COOLDOWN ";
				// Elapsed time is Amount times the phase length, so an amount of 0.5 of a 6-second
				// cooldown shows 3.0.
				text += "[" + (tacticalTime.Amount * tacticalTime.CooldownTimeMod).ToString("0.0") + " / ";
				text += enemyState.CooldownTimeMod.ToString("0.0") + "]\n";
			}
			else
			{
				text += "COUNTDOWN ";
				text += "[" + (tacticalTime.Amount * tacticalTime.CountdownTimeMod).ToString("0.0") + " / ";
				text += enemyState.CountdownTimeMod.ToString("0.0") + "]\n";
			}
			
			
			text += "--------------Buffs----------------\n";
			foreach(LWBuff buff in ActiveBuffs)
			{
				text += buff.ToString();
				LWModifierSetTimer buffTimer = GetBuffTimer(buff);
				if(buffTimer != null)
				{
					text += ": " + buffTimer.ToString();
				}
				text += "\n";
			}
			
			text += "--------------Debuffs----------------\n";
			foreach(LWBuff debuff in ActiveDebuffs)
			{
				text += debuff.ToString();
				LWModifierSetTimer buffTimer = GetBuffTimer(debuff);
				if(buffTimer != null)
				{
					text += ": " + buffTimer.ToString();
				}
				text += "\n";
			}
			
			text += "--------------Behaviour----------------\n";
			if(enemyState.Behaviour != null)
			{
				text += enemyState.Behaviour.ToString();
			}
			LWModifierSetTimer timer = GetBuffTimer(enemyState.Behaviour);
			if(timer != null)
			{
				text += ": " + timer.ToString();
			}
			text += "\n";
			
			text += "-------------Techniques----------------\n";
            foreach (LWEnemySpecialTechnique specialTechnique in enemyState.SpecialTechniques)
			{
                LWTacticalCooldown cooldown = GetTechniqueCooldown(specialTechnique.technique);
                // The technique name is cut to its last path segment before any '#':
                // 'A/B/Strike#2' shows 'Strike'.
                string[] techTokens = specialTechnique.technique.Name.Split('/');
                techTokens = techTokens[techTokens.Length - 1].Split('#');
                text += techTokens[0];
                text += "(" + specialTechnique.count + ") ";
				if (cooldown.IsInCooldown())
				{
					text += ": COOLDOWN [" + (cooldown.Amount * specialTechnique.technique.CooldownTimeMod).ToString("0.0") + " / ";
					text += specialTechnique.technique.CooldownTimeMod.ToString("0.0") + "]";
				}
                else if (!CanExecuteTechnique(specialTechnique.technique))
				{
					text += ": NOT ENOUGH ENDURANCE";
				}
				text += "\n";
			}
			text += "-------------Timers----------------\n";
			foreach(LWTimer t in timers)
			{
				text += t.ToString() + "\n";
			}
			
			text += "(" + actionRateTimer.ToString("0.0") + " / " + actionRate + ")\n";
			text += "(" + LWArenaManager.combatManager.globalWaitTimer.ToString("0.0") + " / " + LWArenaManager.combatManager.attackWait + ")\n";

			GUIStyle style = new GUIStyle(GUI.skin.box);
			style.alignment = TextAnchor.UpperLeft;
			style.wordWrap = true;
			
			GUI.Box(r, text, style);
		}
	}

	public override List<LWBuff> ActiveBuffs {
		get {
			return enemyState.ActiveBuffs;
		}
	}
	
	public override List<LWBuff> ActiveDebuffs
	{
		get
		{
			return enemyState.ActiveDebuffs;
		}
	}
	
	protected override List<LWBuff> Buffs
	{
		get
		{
			return enemyState.Buffs;
		}
	}
	
	public override LWCombatBehaviour Behaviour
	{
		get
		{
			return enemyState.Behaviour;
		}
		
		set
		{
			enemyState.Behaviour = value;
		}
	}

	protected override LWModifierManager ModifierManager {
		get {
			return enemyState.ModifierManager;
		}
	}

	/// <summary>
	/// Returns the enemy kind from the enemy state; every GUNZAR check in this class goes through
	/// it.
	/// </summary>
	public override EnemyType GetType() {
		return enemyState.Type;
	}

	public override float SwordOfTheSunDamageFactor
	{
		get
		{
			return enemyState.SwordOfTheSunDamageFactor;
		}
	}
	
	public override void AddModifierSet(string modifierSetName, LWModifierSet modifierSet)
	{
		enemyState.ModifierManager.AddModifierSet(modifierSetName, modifierSet);
	}
	
	public override void RemoveModifierSet(string modifierSetName)
	{
		enemyState.ModifierManager.RemoveModifierSet(modifierSetName);
	}
	
	/// <summary>
	/// Orders enemies by Type enum value first and then by Grade; the other fighter must be an
	/// LWEnemy.
	/// </summary>
	public override bool HasHigherGrade(LWFighter fighter)
	{
		LWEnemy enemy = fighter as LWEnemy;
		return enemyState.Type > enemy.enemyState.Type || 
			(enemyState.Type == enemy.enemyState.Type && enemyState.Grade > enemy.enemyState.Grade);
	}
	
	public override void OnSelected(bool selected)
	{
		gui.IsEnemySelected = selected;
	}
	
	public override LWItemTechnique GetTechniqueFromTarget(LWItemTechniqueTags techniqueTag)
	{
		return enemyState.GetOverrideTechnique(techniqueTag);
	}
	
	public void SetVisible(bool visible)
	{
		foreach(Renderer r in renderers)
		{
			r.enabled = visible;
		}
	}
	
	public override bool IsDisarmed()
	{
		return disarmed;
	}
	
	/// <summary>
	/// Runs after every Awake. It wires the tactical time callbacks, faces the player, registers
	/// animations, sounds and effects, creates technique cooldowns, hides the GUI, creates hidden
	/// items and enters the first state.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		transformComponent.Translate(offset, Space.World);
		
		RandomizeActionRate();
		tacticalTime = GetComponent<LWTacticalTime>();
		tacticalTime.onCountdownComplete = OnTacticalCountdownComplete;
		tacticalTime.onCooldownComplete = OnTacticalCooldownComplete;
		enemyState.InitTacticalTime(tacticalTime);

		LWCombatManager.OnCombatFinishedEvent += OnCombatFinished;
		
		target = LWArenaManager.combatManager.GetPlayer();
        
		// The look target is set to this enemy's height, so the enemy turns only around the
		// vertical axis.
		Vector3 lookAt = target.transform.position;
		lookAt.y = transformComponent.position.y;
		transformComponent.LookAt(lookAt);

		InitBaseSoundBank();
		AddAnimations();	
		AddDefaultSoundCues();
		AddDefaultGfxs();
		// Cooldowns must exist before any state pauses or restarts timers, since those loop over
		// techniquesCooldown.
		CreateTechniquesCooldown();
		InitEnemyGui();
		HideGui();
		skeletonCollider.enabled = false;

		spawnPoint = LWArenaManager.combatManager.GetEnemySpawnPoint(this);	
		
		
		#region CREATE ITEMS
		// Items are instantiated under their locators and hidden; the show and hide helpers find
		// them by name.
		for(int i = 0; i < items.Length; i++)
		{
			items[i].item = ((GameObject)Instantiate(items[i].itemPrefab.gameObject)).transform;
			items[i].item.parent = items[i].itemLocator;
			items[i].item.transform.localPosition = Vector3.zero;
			items[i].item.transform.localRotation = Quaternion.identity;
			items[i].item.gameObject.SetActive(false);
		}
		
		#endregion

		// skipIntro reproduces the end of an intro without animation: lock, show, buffs, spawn
		// event and report, collider and power updaters, then the idle state that matches tactical
		// time.
		if(!skipIntro)
		{
			if(LWArenaManager.combatManager.FirstWave)
			{
				InitialTransition(INTRO);
			}
			else
			{
				InitialTransition(SPAWN);
			}	
		}		
		else
		{
			LWArenaManager.combatManager.Lock(this);
			SetVisible(true);
			ShowGui();
			
			foreach(BuffId buffId in enemyState.InitialBuffs)
			{
				ApplyDebuff(buffId, false);
			}
			
			if(OnEnemySpawnEvent != null)
			{
				OnEnemySpawnEvent(this);
			}
			LWArenaManager.combatManager.OnEnemySpawned(this);		
			skeletonCollider.enabled = true;
			InitConsumablePowers();
			if(tacticalTime.state == LWTacticalTime.State.COUNTDOWN)
			{
				InitialTransition(IDLE_COUNTDOWN);
			}
			else
			{
				InitialTransition(IDLE_COOLDOWN);
			}
		}
	}

	/// <summary>
	/// Returns the first item with that name, or null. The show and hide helpers use the result
	/// without a null check.
	/// </summary>
	public EnemyItem GetEnemyItem(string itemName)
	{
		foreach(EnemyItem item in items)
		{
			if(item.name == itemName)
			{
				return item;
			}
		}
		return null;
	}
	
	public override LWConsumablePower GetHealth()
	{
		return enemyState.Health;
	}
	
	public override LWConsumablePower GetKai()
	{
		return enemyState.Kai;
	}
	
	public override LWConsumablePower GetEndurance()
	{
		return enemyState.Endurance;
	}

	public override void ApplySunderArmor()
	{
		hasSunderArmor = true;
		enemyState.ApplySunderArmor();
	}
	
	public override void RemoveSunderArmor()
	{
		hasSunderArmor = false;
		enemyState.RemoveSunderArmor();
	}
	
	public override bool HasSunderArmor()
	{
		return hasSunderArmor;
	}
	
	public override bool ForceCriticAttack()
	{
		return forceCriticAttack;
	}

	public override bool ForceDodge()
	{
		return forceDodge;
	}

	
	private void InitConsumablePowers()
	{
		healthUpdater.ConsumablePower = enemyState.Health;
		enduranceUpdater.ConsumablePower = enemyState.Endurance;
		kaiUpdater.ConsumablePower = enemyState.Kai;
	}
	
	private void InitEnemyGui()
	{
		gui.TacticalTime = tacticalTime;
	}
	
	/// <summary>
	/// The enemy counts as dead only when health is exactly 0.
	/// </summary>
	public override bool IsDead()
	{
		return enemyState.Health.Value == 0;
	}
	
	public override float GetStrength()
	{
		return enemyState.Strength;
	}
	
	public override float GetIntelligence()
	{
		return enemyState.Intelligence;
	}
	
	public override float GetOutfitArmor()
	{
		return enemyState.OutfitArmor;
	}
	
	public override float GetParryArmor()
	{
		return enemyState.ParryArmor;
	}
	
	public override float GetWeaponDamageMod()
	{
		return enemyState.WeaponDamageMod;
	}
	
	public override float GetHeavyDamageProbability()
	{
		return enemyState.HeavyDamageProbability;
	}
	
	public override float GetStrengthMod()
	{
		return enemyState.StrengthMod;
	}
	
	public override float GetIntelligenceMod()
	{
		return enemyState.IntelligenceMod;
	}
	
	public override LWDodgeDifficulty GetClashDifficulty()
	{
		return enemyState.ClashDifficulty;
	}
	
	public override bool MindBlastImmune()
	{
		return enemyState.MindBlastImmune;
	}

	/// <summary>
	/// A finishing move is possible only with a finishing technique, a mortal last hit and a
	/// non-Gunzar enemy.
	/// </summary>
	public override bool CanFinishingBeExecuted()
	{
		return enemyState.FinishingDeathTechnique != null && skirmishData.defenseData.isMortalAttack && GetType () != EnemyType.GUNZAR;				
	}

	protected override void ShowBuffOnBar(BuffId buffId)
	{
		LWArenaManager.guiManager.playerGui.ShowEnemyBuffOnBar(this, buffId);
	}

	protected override void HideBuffFromBar(BuffId buffId)
	{
		LWArenaManager.guiManager.playerGui.HideEnemyBuffFromBar(this, buffId);
	}
	
	public override void ShowBuff(BuffId buffId, bool immune)
	{
		gui.ShowBuff(buffId, immune);
	}
	
	public override void ShowBuffRemoval(BuffId buffId)
	{
		gui.ShowBuffRemoval(buffId);
	}

	#region SHOWING AND HIDING ITEMS

	public void ShowPotion()
	{
		GetEnemyItem("potion").item.gameObject.SetActive(true);
	}

	public void HidePotion()
	{
		BeltItemFX potionFx = GetEnemyItem("potion").item.gameObject.GetComponent<BeltItemFX>();
		if(potionFx != null)
		{
			potionFx.OnHide();
		}
		GetEnemyItem("potion").item.gameObject.SetActive(false);
	}
	
	public void ShowHorn()
	{
		GetEnemyItem("horn").item.gameObject.SetActive(true);
	}
	
	public void HideHorn()
	{
		GetEnemyItem("horn").item.gameObject.SetActive(false);
	}
	
	public void ShowItem(string itemName)
	{
		GetEnemyItem(itemName).item.gameObject.SetActive(true);
	}
	
	public void HideItem(string itemName)
	{
		GetEnemyItem(itemName).item.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Moves the current technique's first effect to the main hand slot, plays it and hides the
	/// bomb item.
	/// </summary>
	public void ExplodeBomb()
	{
		string gfxName = currentTechnique.GfxDescs[0].gfx;

		GetGfx(gfxName).transform.position = mainHandSlot.position;
		ActivateGfx(gfxName);
		PlaySound("sfx_gadget_hit");
		HideItem("bomb");
	}
	
	/// <summary>
	/// Places the current technique's first effect on the target's body. On a mortal hit the effect
	/// is detached from its parent first.
	/// </summary>
	private void StoneImpact()
	{
		string gfxName = currentTechnique.GfxDescs[0].gfx;

		gfxManager.GetGfx(gfxName).transform.position = Target.bodyTransform.position;
		if(Target.skirmishData.defenseData.isMortalAttack)
		{
			GetGfx(gfxName).transform.parent = null;
		}
		ActivateGfx(gfxName);
		HideItem("stone");
	}
	
	#endregion
	
	/// <summary>
	/// Registers every clip this enemy can play with its AnimationSequence, setting the wrap mode
	/// first. Idle clips loop, wait clips play once and technique clips follow their technique's
	/// Loop flag.
	/// </summary>
	protected void AddAnimations()
	{
		currentWaitClip = null;
		waitAnimationRate = UnityEngine.Random.Range(enemyState.MinWaitAnimationRate, enemyState.MaxWaitAnimationRate);
		AddAnimation(enemyState.IdleAnimation, WrapMode.Loop);
	
		AddAnimation(enemyState.BeforeWolfDamage, WrapMode.Once);
		
		foreach(AnimationClip clip in enemyState.WaitAnimations)
		{
			AddAnimation(clip, WrapMode.Once);
		}
		
		foreach(LWEnemySpecialTechnique specialTechnique in enemyState.SpecialTechniques)
		{
			AddTechniqueAnimations(specialTechnique.technique);
		}
		
		AddTechniqueAnimations(enemyState.SpawnTechnique);
		AddTechniqueAnimations(enemyState.MissTechnique);
		if(enemyState.GetPushedTechnique!=null)
		{
			AddTechniqueAnimations(enemyState.GetPushedTechnique);
		}
		if(enemyState.IdleToClashTechnique != null)
		{
			AddTechniqueAnimations(enemyState.IdleToClashTechnique);
		}
		if(enemyState.AttackToClashTechnique != null)
		{
			AddTechniqueAnimations(enemyState.AttackToClashTechnique);
		}
		
		AddTechniqueAnimations(enemyState.BackInPositionTechnique);
		AddTechniqueAnimations(enemyState.MindShieldTechnique);
		if(enemyState.FinishingDeathTechnique != null)
		{
			AddTechniqueAnimations(enemyState.FinishingDeathTechnique);
		}
		AddTechniqueAnimations(enemyState.TelekinesisDamageTechnique);
		AddTechniqueAnimations(enemyState.TelekinesisTouchTechnique);
		if(enemyState.DeathTechnique != null)
		{
			AddTechniqueAnimations(enemyState.DeathTechnique);
		}
		
		if(enemyState.TelekinesisDeathTechnique != null)
		{
			AddTechniqueAnimations(enemyState.TelekinesisDeathTechnique);
		}

		AddTechniqueAnimations(enemyState.HeavyDamage);
		AddTechniqueAnimations(enemyState.TelekinesisHeavyDamage);

		foreach (LWItemTechnique technique in enemyState.DamageTechniques)
		{
			AddTechniqueAnimations(technique);
		}
		foreach (LWItemTechnique technique in enemyState.DamageOverrides.Values)
		{
			AddTechniqueAnimations(technique);
		}
		foreach (LWItemTechnique technique in enemyState.HeavyDamageOverrides.Values)
		{
			AddTechniqueAnimations(technique);
		}
		foreach (LWItemTechnique technique in enemyState.DeathOverrides.Values)
		{
			AddTechniqueAnimations(technique);
		}	
		foreach (LWItemTechnique technique in enemyState.MissOverrides.Values)
		{
			AddTechniqueAnimations(technique);
		}
		if(enemyState.StrangleHoldGetPushedTechnique != null)
		{
			AddTechniqueAnimations(enemyState.StrangleHoldGetPushedTechnique);	
		}
        if (enemyState.DodgeTechnique != null)
        {
            AddTechniqueAnimations(enemyState.DodgeTechnique);
        }
        if (enemyState.ParryTechnique != null)
        {
            AddTechniqueAnimations(enemyState.ParryTechnique);
        }
        if (enemyState.CounterAttackFromDodgeTechnique != null)
        {
            AddTechniqueAnimations(enemyState.CounterAttackFromDodgeTechnique);
        }
        if (enemyState.CounterAttackFromClashTechnique != null)
        {
            AddTechniqueAnimations(enemyState.CounterAttackFromClashTechnique);
        }
        if(enemyState.DefenseTechnique != null)
        {
            AddTechniqueAnimations(enemyState.DefenseTechnique);
        }

		// Combat behaviours among the buffs add their own idle, enter and wait clips.
		foreach(LWBuff buff in enemyState.Buffs)
		{
			if(buff is LWCombatBehaviour)
			{
				LWCombatBehaviour behaviour = buff as LWCombatBehaviour;
				if(behaviour.idleAnimation != null)
				{
					AddAnimation(behaviour.idleAnimation, WrapMode.Loop);
				}
				if(behaviour.onEnterAnimation != null)
				{
					AddAnimation(behaviour.onEnterAnimation, WrapMode.Once);
				}
				foreach(AnimationClip clip in behaviour.waitAnimations)
				{
					AddAnimation(clip, WrapMode.Once);
				}
			}
		}
	}
	
	private void AddDefaultSoundCues()
	{
		foreach(LWEnemySpecialTechnique specialTechnique in enemyState.SpecialTechniques)
		{
			AddTechniqueSoundCues(specialTechnique.technique);
		}
	}

	/// <summary>
	/// Sets up sound banks, attached to the head, for the whole technique tree: back-in-position
	/// and child techniques, recursively.
	/// </summary>
	private void AddTechniqueSoundCues(LWItemTechnique technique)
	{
		technique.InitSoundBank(headTransform);
		if(technique.BackInPositionTechnique != null)
		{
			AddTechniqueSoundCues(technique.BackInPositionTechnique);
		}
		foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
		{
			AddTechniqueSoundCues(childTechnique);
		}
	}
	private void AddAnimation(AnimationClip clip, WrapMode wrapMode)
	{
		clip.wrapMode = wrapMode;
		animationSequence.AddClip(clip);		
	}

	/// <summary>
	/// Registers effects with the gfx manager, each bound to the locators its descriptor names.
	/// State-level effects come first, then each technique tree, then buff effects, whose missing
	/// locators fall back to the enemy root.
	/// </summary>
	private void AddDefaultGfxs()
	{
		foreach(GfxDescriptor desc in enemyState.GfxDescs)
		{
			Transform[] locators = new Transform[desc.locatorsDescs.Count];
			for(int i = 0; i < locators.Length; i++)
			{
				locators[i] = GetGfxLocator(desc.locatorsDescs[i].name);
			}
			gfxManager.AddGfx(desc.gfx, locators, desc.locatorsDescs, enemyState.Type);
		}

		foreach(LWEnemySpecialTechnique specialTechnique in enemyState.SpecialTechniques)
		{
			AddTechniqueGfx(specialTechnique.technique);
		}
		
		AddTechniqueGfx(enemyState.SpawnTechnique);
		AddTechniqueGfx(enemyState.MissTechnique);
		if(enemyState.GetPushedTechnique!=null)
		{
			AddTechniqueGfx(enemyState.GetPushedTechnique);
		}
		if(enemyState.IdleToClashTechnique != null)
		{
			AddTechniqueGfx(enemyState.IdleToClashTechnique);
		}
		if(enemyState.AttackToClashTechnique != null)
		{
			AddTechniqueGfx(enemyState.AttackToClashTechnique);
		}
		
		AddTechniqueGfx(enemyState.BackInPositionTechnique);
		AddTechniqueGfx(enemyState.HeavyDamage);
		AddTechniqueGfx(enemyState.MindShieldTechnique);
		AddTechniqueGfx(enemyState.TelekinesisDamageTechnique);
		AddTechniqueGfx(enemyState.TelekinesisTouchTechnique);
		if(enemyState.DeathTechnique != null)
		{
			AddTechniqueGfx(enemyState.DeathTechnique);
		}
		
		if(enemyState.TelekinesisDeathTechnique != null)
		{
			AddTechniqueGfx(enemyState.TelekinesisDeathTechnique);
		}

		AddTechniqueGfx(enemyState.HeavyDamage);
		AddTechniqueGfx(enemyState.TelekinesisHeavyDamage);

		foreach (LWItemTechnique technique in enemyState.DamageTechniques)
		{
			AddTechniqueGfx(technique);
		}
		foreach (LWItemTechnique technique in enemyState.DamageOverrides.Values)
		{
			AddTechniqueGfx(technique);
		}
		foreach (LWItemTechnique technique in enemyState.HeavyDamageOverrides.Values)
		{
			AddTechniqueGfx(technique);
		}
		foreach (LWItemTechnique technique in enemyState.DeathOverrides.Values)
		{
			AddTechniqueGfx(technique);
		}	
		if(enemyState.FinishingDeathTechnique != null)
		{
			AddTechniqueGfx(enemyState.FinishingDeathTechnique);
		}
        if (enemyState.DodgeTechnique != null)
        {
            AddTechniqueGfx(enemyState.DodgeTechnique);
        }
        if (enemyState.ParryTechnique != null)
        {
            AddTechniqueGfx(enemyState.ParryTechnique);
        }
        if (enemyState.CounterAttackFromDodgeTechnique != null)
        {
            AddTechniqueGfx(enemyState.CounterAttackFromDodgeTechnique);
        }
        if (enemyState.CounterAttackFromClashTechnique != null)
        {
            AddTechniqueGfx(enemyState.CounterAttackFromClashTechnique);
        }
        if(enemyState.DefenseTechnique != null)
        {
            AddTechniqueGfx(enemyState.DefenseTechnique);
        }
		foreach(LWBuff buff in enemyState.Buffs)
		{
			foreach (GfxDescriptor gfxDesc in buff.gfxDescriptors)
			{
				Log.LogDebug("Adding gfx " + gfxDesc.gfx);
				Transform[] locators = new Transform[gfxDesc.locatorsDescs.Count];
				for (int i = 0; i < locators.Length; i++)
				{
					locators[i] = GetGfxLocator(gfxDesc.locatorsDescs[i].name);
					if (locators[i] == null)
					{
						locators[i] = transform;
					}
				}
				
				gfxManager.AddGfx(gfxDesc.gfx, locators, gfxDesc.locatorsDescs, enemyState.Type);
			}
		}
	}
	
	private void AddTechniqueGfx(LWItemTechnique technique)
	{
		foreach(GfxDescriptor gfxDesc in technique.GfxDescs)
		{
			Log.LogDebug("Adding gfx " + gfxDesc.gfx);
			Transform[] locators = new Transform[gfxDesc.locatorsDescs.Count];
			for(int i = 0; i < locators.Length; i++)
			{
				locators[i] = GetGfxLocator(gfxDesc.locatorsDescs[i].name);
			}
			gfxManager.AddGfx(gfxDesc.gfx, locators, gfxDesc.locatorsDescs, enemyState.Type);
		}
		
		if(technique.BackInPositionTechnique != null)
		{
			AddTechniqueGfx(technique.BackInPositionTechnique);
		}
		foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
		{
			AddTechniqueGfx(childTechnique);
		}
	}

	/// <summary>
	/// Also gives the technique's camera clips to the player camera with this enemy's camera
	/// controller, which is null when there is no CameraController child. Null child techniques are
	/// skipped.
	/// </summary>
	private void AddTechniqueAnimations(LWItemTechnique technique)
	{
        Log.LogDebug("Adding technique {0} animation", technique.Name);
		WrapMode wrapMode = technique.Loop ? WrapMode.Loop : WrapMode.Once;
		foreach(AnimationClip clip in technique.AnimationClips)
		{
			clip.wrapMode = wrapMode;
		}
		animationSequence.AddClips(technique.AnimationClips);
		
		foreach(AnimationClip clip in technique.CameraAnimationClips)
		{
			clip.wrapMode = wrapMode;
		}
		LWArenaManager.cameraManager.playerCamera.AddAnimations(technique.CameraAnimationClips, cameraController);
		
        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            if (childTechnique != null)
            {
                AddTechniqueAnimations(childTechnique);
            }
        }
		
		if(technique.BackInPositionTechnique != null)
		{
			AddTechniqueAnimations(technique.BackInPositionTechnique);
		}
	}

	/// <summary>
	/// Linear search that returns null for a technique that is not a special technique.
	/// </summary>
	private LWTacticalCooldown GetTechniqueCooldown(LWItemTechnique technique)
	{
		foreach(LWTacticalCooldown cooldown in techniquesCooldown)
		{
			if(cooldown.technique == technique)
			{
				return cooldown;
			}
		}
		
		return null;
	}
	
	public void PlayTechniqueCooldown(LWItemTechnique technique, bool startPaused = false)
	{
		foreach(LWTacticalCooldown cooldown in techniquesCooldown)
		{
			if(cooldown.technique == technique)
			{
				cooldown.Play(startPaused);
			}
		}
	}

	/// <summary>
	/// Returns false for a technique with no cooldown.
	/// </summary>
	public bool IsTechniqueInCooldown(LWItemTechnique technique)
	{
		foreach(LWTacticalCooldown cooldown in techniquesCooldown)
		{
			if(cooldown.technique == technique)
			{
				return cooldown.IsInCooldown();
			}
		}
		
		return false;
	}

	/// <summary>
	/// Also makes the enemy's modifier manager the parent of each special technique's manager.
	/// </summary>
	private void CreateTechniquesCooldown()
	{
		techniquesCooldown = new LWTacticalCooldown[enemyState.SpecialTechniques.Count];
		
		for(int i = 0; i < enemyState.SpecialTechniques.Count; ++i)
		{
			enemyState.SpecialTechniques[i].technique.ModifierManager.Parent = enemyState.ModifierManager;
			
			GameObject prefab = Instantiate(Resources.Load("Combat/Prefabs/TechniqueCooldown")) as GameObject;		
			prefab.transform.parent = transform;
			techniquesCooldown[i] = prefab.GetComponent<LWTacticalCooldown>();
			techniquesCooldown[i].technique = enemyState.SpecialTechniques[i].technique;
		}		
	}
	
	/// <summary>
	/// Called every idle frame. When a playing wait clip ends, a new random interval starts, breath
	/// resumes and idle crossfades back in. Otherwise, once the combat manager allows it and the
	/// interval has passed, a wait clip crossfades in, breath stops and OnIdleAnimationEnd fires. A
	/// null clip changes nothing, so the check repeats next frame.
	/// </summary>
	private void UpdateWaitAnimation()
	{
		if(currentWaitClip != null)
		{
			if(AnimationComplete(currentWaitClip))
			{
				lastWaitTime = Time.timeSinceLevelLoad;
				waitAnimationRate = UnityEngine.Random.Range(enemyState.MinWaitAnimationRate, enemyState.MaxWaitAnimationRate);
				if(LWShaderGlobals.singleton.emitBreath)
				{
					ActivateGfx(breathGfx);
				}
				PlayIdleAnimation(true);
			}
		}
		else if(LWArenaManager.combatManager.CanExecuteWaitAnimation(this) &&
		   		Time.timeSinceLevelLoad - lastWaitTime >= waitAnimationRate)
		{
			currentWaitClip = enemyState.GetWaitAnimation();
			if(currentWaitClip != null)
			{
				if(OnIdleAnimationEnd!=null) 
					OnIdleAnimationEnd();
				animationSequence.CrossFade(currentWaitClip);
				gfxManager.StopLoopingGfx(breathGfx);
			}
		}
	}

	/// <summary>
	/// All enemy timers stop and start together: tactical time, technique cooldowns, extra timers
	/// and the three power updaters.
	/// </summary>
	private void RestartTimers()
	{
		tacticalTime.Restart();
		
		foreach(LWTacticalCooldown cooldown in techniquesCooldown)
		{
			cooldown.Restart();
		}
		
		foreach(LWTimer t in timers)
		{
			t.Restart();
		}
		
		healthUpdater.Restart();
		enduranceUpdater.Restart();
		kaiUpdater.Restart();
	}
	
	private void PauseTimers()
	{
		tacticalTime.Pause();
		
		foreach(LWTacticalCooldown cooldown in techniquesCooldown)
		{
			cooldown.Pause();
		}
		
		foreach(LWTimer t in timers)
		{
			t.Pause();
		}
		
		healthUpdater.Pause();
		enduranceUpdater.Pause();
		kaiUpdater.Pause();
	}
	
	/// <summary>
	/// Draws a new action interval from the enemy state's action-rate range.
	/// </summary>
	private void RandomizeActionRate()
	{
		actionRate = UnityEngine.Random.Range(enemyState.MinActionRateMod, enemyState.MaxActionRate);
	}
	
	/// <summary>
	/// Both completion checks report AnimationSequence.animationEnded for its last Play.
	/// </summary>
	private bool CurrentTechniqueComplete()
	{
		return animationSequence.animationEnded;
	}
	
	private bool AnimationComplete(AnimationClip clip)
	{
		return animationSequence.animationEnded;
	}
	
	/// <summary>
	/// A technique is affordable when its endurance and kai costs do not exceed current values and,
	/// if it has a cooldown, that cooldown is over. A cost of 20 against 15 endurance fails.
	/// </summary>
	private bool CanExecuteTechnique(LWItemTechnique technique)
	{
		LWTacticalCooldown cooldown = GetTechniqueCooldown(technique);
		if(cooldown != null)
		{
			return technique.EnduranceMod <= enemyState.Endurance.Value && 
				   technique.KaiMod <= enemyState.Kai.Value && 
				   !cooldown.IsInCooldown();
		}
		else
		{
			return technique.EnduranceMod <= enemyState.Endurance.Value && 
				   technique.KaiMod <= enemyState.Kai.Value;
		}
	}
	
	/// <summary>
	/// Plays the technique's clips and takes its endurance and kai costs on every apply,
	/// back-in-position and damage techniques included. With attachToPlayer and more than one clip,
	/// the target's AnimationSequence goes to Play too. A player-camera technique activates the
	/// player camera and plays its camera clips, synced when SynchCamera is set; NONE leaves the
	/// camera; any other type picks a random camera of that type.
	/// </summary>
	private void ApplyTechnique(LWItemTechnique technique, bool changeCamera = false, 
		bool ignoreCameraType = false, bool attachToPlayer = false)
	{
		AnimationSequence targetSequence = attachToPlayer && technique.AnimationClips.Length > 1 ? 
		target.GetComponent<AnimationSequence>() : null;
		
		animationSequence.Play(technique.AnimationClips, 
		                       technique.Crossfade,
							   null,
		                       targetSequence);

		enemyState.Endurance.Increase(-technique.EnduranceMod);
		enemyState.Kai.Increase(-technique.KaiMod);
		
		if(changeCamera)
		{
			if(technique.CameraType == LWCameraType.PLAYER_CAMERA)
			{
				ActivatePlayerCamera();
				if(technique.CameraAnimationClips.Length > 0)
				{
					LWArenaManager.cameraManager.playerCamera.PlayAnimation(
						technique.CameraAnimationClips, 
						false, 
						technique.SynchCamera ? animationSequence : null, 
						null, 
						cameraController
					);
				}
			}
			else if(technique.CameraType != LWCameraType.NONE)
			{
				LWArenaManager.cameraManager.ActivateRandomCamera(technique.CameraType, SpawnPoint, ignoreCameraType);
			}					
		}				
	}
	
	private void SetCurrentTechnique(LWItemTechnique technique)
	{
		currentTechnique = technique;
	}
	
	public LWItemTechnique GetCurrentTechnique()
	{
		return currentTechnique;
	}
	
	/// <summary>
	/// Only the first call builds the state; later calls log a warning and keep the existing one.
	/// </summary>
	public void CreateEnemyState(EnemyStatePrototype prototype)
	{
		if(enemyState == null)
		{
			enemyState = new EnemyState(prototype);
		}
		else
		{
		  	Log.LogWarning("Enemy {0} has already a valid state! Skipping state creation!");
		}
	}
	
	void OnClick(GameObject parameter)
	{
		LWArenaManager.combatManager.OnEnemyClicked(this);
	}

	/// <summary>
	/// Outgoing damage is DamageMod plus weapon damage times the technique multiplier, for example
	/// 5 + 20 × 1.5 = 35.
	/// </summary>
	private float ComputeDamagePoints()
	{
		float damagePoints = enemyState.DamageMod + enemyState.WeaponDamageMod * currentTechnique.DamageMultiplierMod;
		return damagePoints;
	}
	
	/// <summary>
	/// Zero damage returns 0 early. A parry uses ArmorModAmount plus ParryArmorAmount; a hit uses
	/// outfit armor scaled by durability. Armor is clamped to 0..1: 100 damage with a critical
	/// bonus of 1.5 and armor 0.2 + 0.3 × 0.5 gives 150 × 0.65 = 97.5.
	/// </summary>
	private float ComputeDamageTaken(AttackData attackData, bool addParryArmor = false)
	{
		float damagePoints = attackData.damagePoints;

		if(damagePoints == 0)
		{
			return 0;
		}

		damagePoints = attackData.isCritic ? 
				damagePoints * registry.GetFloat("Combat/CriticBonus") : 
				damagePoints;
		
		float armor;
		if(addParryArmor)
		{
			armor = enemyState.ArmorModAmount + enemyState.ParryArmorAmount;
		}
		else
		{
			armor = enemyState.ArmorModAmount + enemyState.OutfitArmorAmount * enemyState.GetDurabilityFactor();
		}
		
		armor = Mathf.Clamp(armor, 0f, 1f);
		return damagePoints * (1 - armor);
	}
	
	/// <summary>
	/// Mind blast damage uses mind shield armor instead of normal armor and never drops below 1: 10
	/// damage at 0.95 armor gives 1.
	/// </summary>
	private float ComputeMindBlastDamageTaken(AttackData attackData)
	{
		float damagePoints = attackData.damagePoints;
		damagePoints = attackData.isCritic ? 
			damagePoints * registry.GetFloat("Combat/CriticBonus") : 
				damagePoints;
		return Mathf.Max(1f, damagePoints * (1 - enemyState.MindShieldArmorModAmount));
	}
	
	/// <summary>
	/// Drops any wait clip and raises OnIdleAnimationStart before the idle clip plays.
	/// </summary>
	public void PlayIdleAnimation(bool crossfade)
	{
		currentWaitClip = null;
		if(OnIdleAnimationStart!=null) OnIdleAnimationStart();
		animationSequence.Play(enemyState.IdleAnimation, crossfade);
	}
	
	public override void ShowHiddenBars(bool show)
	{
		gui.UpdateHiddenBars();
	}

	/// <summary>
	/// Adds debuffs to outgoing attack data using one shared roll. Sunder armor is added when the
	/// roll is at or below its probability. Next, the enemy's specific debuff is added when it is
	/// set, the technique allows it and the roll passes. Otherwise the technique's debuff is added
	/// when the roll is at or below its probability times DebuffProbabilityMultiplier. Roll 0.3
	/// with sunder 0.5, specific 0.2 and technique 0.5 × 1 adds sunder and the technique debuff.
	/// </summary>
	private void NotifyDebuffs(AttackData attackData)
	{
		float currentProbability = UnityEngine.Random.value;
		if(attackData.attackTechnique.SunderArmorProbability > 0 && 
		   currentProbability <= attackData.attackTechnique.SunderArmorProbability)
		{
			attackData.buffs.Add(BuffId.SUNDER_ARMOR);
		}
		
		if(enemyState.SpecificDebuff != BuffId.NONE && 
		   (!attackData.attackTechnique.NotApplySpecificDebuff) && 
		   currentProbability <= enemyState.SpecificDebuffProbabilityMod)
		{  
			attackData.buffs.Add(enemyState.SpecificDebuff);
		}
		else if(attackData.attackTechnique.Debuff != BuffId.NONE)
		{
			float debuffProbability = attackData.attackTechnique.DebuffProbability * 
										enemyState.DebuffProbabilityMultiplier;
			if(currentProbability <= debuffProbability)
			{
				attackData.buffs.Add(attackData.attackTechnique.Debuff);
			}
		}
	}
	
	/// <summary>
	/// Builds fresh attack data on each call, so each fighter hit by an area attack gets its own
	/// critical, heavy damage and debuff rolls.
	/// </summary>
	private AttackData CreateAttackData()
	{
		AttackData attackData = new AttackData();

		attackData.attackTechnique = currentTechnique;
		attackData.damagePoints = ComputeDamagePoints();
		attackData.isCritic = ComputeAttackCriticalness();
		
		// If the player is still affected by the heavy damage not allow a new heavy damage to hit
		if(Target.HeavyDamageImmune)
		{
			attackData.causeHeavyDamage = false;
		}
		else
		{
			// Heavy damage needs a critical hit and a roll under the technique's probability,
			// unless the technique forces it.
			attackData.causeHeavyDamage = currentTechnique.ForceHeavyDamage ? true : 
											AttackCauseHeavyDamage(attackData.isCritic);
		}
		attackData.timeOfDamage = currentTechnique.TimeOfEvent("DamagePlayer");
		attackData.timeOfParryNotification = currentTechnique.TimeOfEvent("NotifyParry");
		attackData.timeOfDodgeNotification = currentTechnique.TimeOfEvent("NotifyDodge");
		attackData.endOfQte = currentTechnique.TimeOfEvent("EndOfQte");
		NotifyDebuffs(attackData);

		return attackData;
	}
	
	/// <summary>
	/// Sends attack data by target type: the target alone, each ally, or the target plus each ally.
	/// </summary>
	public void NotifyAttack()
	{
		switch(currentTechnique.TargetType)
		{
			case LWAttackTargetType.TARGET:
			{
				AttackData attackData = CreateAttackData();
				LWArenaManager.combatManager.NotifyAttackToFighter(Target, attackData);
				break;
			}			
		
			case LWAttackTargetType.ALL_ALLIES:
			{
				List<LWFighter> allAllies = LWArenaManager.combatManager.GetEnemyAllies(this);
				foreach(LWFighter fighter in allAllies)
				{
					AttackData attackData = CreateAttackData();
					LWArenaManager.combatManager.NotifyAttackToFighter(fighter, attackData);
				}
				break;
			}
			
			case LWAttackTargetType.ALL:
			{
				AttackData attackData = CreateAttackData();
				LWArenaManager.combatManager.NotifyAttackToFighter(Target, attackData);
				
				List<LWFighter> allAllies = LWArenaManager.combatManager.GetEnemyAllies(this);
				foreach(LWFighter fighter in allAllies)
				{
					attackData = CreateAttackData();
					LWArenaManager.combatManager.NotifyAttackToFighter(fighter, attackData);
				}				
				break;
			}
		}
	}
	
	private void NotifyCritic()
	{
		// The critical camera plays only when the target took a critical hit as plain damage.
		if(Target.skirmishData.attackData.isCritic && 
		   Target.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE)
		{
			LWArenaManager.cameraManager.ActivateRandomCamera(enemyState.CriticCamera, spawnPoint);
		}
	}

	private void NotifyParry()
	{
		NotifyParryToTarget();
	}
	
	private void NotifyDodge()
	{
		NotifyDodgeToTarget();
	}
	
	private void ShowDamageFx(string damageFx)
	{
		if(skirmishData.attackData.attackTechnique == null || 
			skirmishData.attackData.attackTechnique.ShowDamageFx)
		{
			ActivateGfx(damageFx);
		}
	}
	
	/// <summary>
	/// Heavy damage applies to a hit that is not mortal and causes heavy damage, when there is no
	/// attack technique, or postponing is not checked, or the technique does not postpone death. It
	/// resets the tactical cooldown and uses the blood splat. Any other hit uses normal blood and
	/// the normal damage technique.
	/// </summary>
	private void SetDamageTechnique(bool checkPostponeDeath = true)
	{
		if(!skirmishData.defenseData.isMortalAttack && skirmishData.attackData.causeHeavyDamage)
		{
			if(skirmishData.attackData.attackTechnique == null || 
				(!checkPostponeDeath || (checkPostponeDeath && 
				!skirmishData.attackData.attackTechnique.PostponeDeath)))
			{
				tacticalTime.ResetCooldown(false);
				ShowDamageFx(bloodSplatGfx);
				SetCurrentTechnique(enemyState.GetHeavyDamageTechnique(skirmishData.attackData.attackTechnique));
				return;
			}
		}
	
		ShowDamageFx(bloodGfx);
		SetCurrentTechnique(enemyState.GetDamageTechnique(skirmishData.attackData.attackTechnique));
	}
	
	/// <summary>
	/// Prefers the current technique's own back-in-position technique and falls back to the enemy
	/// default.
	/// </summary>
	private void SetBackInPositionTechnique()
	{
		LWItemTechnique technique;
		if(currentTechnique.BackInPositionTechnique != null)
		{
			technique = currentTechnique.BackInPositionTechnique;
		}
		else
		{
			technique = enemyState.BackInPositionTechnique;
		}
		SetCurrentTechnique(technique);
	}

	/// <summary>
	/// Immediate death needs a non-Gunzar enemy and either no attack technique, or a technique that
	/// neither postpones death nor leaves a finishing available.
	/// </summary>
	private bool CanGoToDeath()
	{
		LWItemTechnique attackTechnique = skirmishData.attackData.attackTechnique;
		return GetType() != EnemyType.GUNZAR && (attackTechnique == null || 
					(!attackTechnique.PostponeDeath && 
					 !LWArenaManager.combatManager.CanFinishingBeExecuted(enemyState.Type)));
	}

	public override bool CanFighterBeSixthSenseTarget()
	{
		return canBeSixthSenseTarget;
	}

	public override bool CanFighterExecuteForcedAttack()
	{
		return canExecuteForcedAttack;
	}

	/// <summary>
	/// A technique passes when its condition handler allows it, it is selectable with uses left,
	/// the combat manager allows an action and it is affordable. It must then pass its tag check; a
	/// technique with none of the checked tags fails.
	/// </summary>
	private bool TechniquePreCondition(LWEnemySpecialTechnique specialTechnique)
	{
		LWItemTechnique technique = specialTechnique.technique;
		canExecuteSpecialTechnique = false;
		if(!string.IsNullOrEmpty(specialTechnique.conditionHandler))
		{
			gameObject.SendMessage(specialTechnique.conditionHandler);
		}
		else
		{
			canExecuteSpecialTechnique = true;
		}
		if(!specialTechnique.selectable ||
		   specialTechnique.count == 0 ||
		   !canExecuteSpecialTechnique ||
		   !LWArenaManager.combatManager.CanExecuteTechnique(this) ||
		   !CanExecuteTechnique(technique))
		{
			return false;
		}
		
		if(technique.HasTag(LWItemTechniqueTags.Cure))
		{
			// The cure chance is HealProbability evaluated at the health amount.
			return UnityEngine.Random.value <= enemyState.HealProbability.Evaluate(enemyState.Health.Amount);
		}

		if(technique.HasTag(LWItemTechniqueTags.Attack))
		{
			if(technique.HasTag(LWItemTechniqueTags.Weapon_Attack) && 
				disarmed)
			{
				return false;
			}
			return true;
		}
		
		if(technique.HasTag(LWItemTechniqueTags.Defense))
		{
			// Defense needs the combat manager's consent and a roll against DefenseProbability
			// evaluated at the endurance amount.
			return LWArenaManager.combatManager.CanDefense(this) && 
					UnityEngine.Random.value <= enemyState.DefenseProbability.Evaluate(enemyState.Endurance.Amount);
		}
		
		if(technique.HasTag(LWItemTechniqueTags.Special_Technique) ||
		   technique.HasTag(LWItemTechniqueTags.Background_Technique))
		{
			return true;
		}
		
		return false;
	}

	public override void HideGui()
	{
		gui.Hide();
	}
	
	public override void ShowGui()
	{
		gui.Show();
	}
	
	/// <summary>
	/// This method and the wrappers below forward an event to the current state and turn any
	/// LWChangeStateException it throws into a StateTransition.
	/// </summary>
	public void OnHealthFinished()
	{
		try
		{
			(currentState as LWEnemyState).OnHealthFinished();		
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void OnCombatFinished()
	{
		try
		{
			(currentState as LWEnemyState).OnCombatFinished();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	#region LWFIGHTER IMPLEMENTATION

	public void OnTacticalCooldownComplete()
	{
		try
		{
			(currentState as LWEnemyState).OnTacticalCooldownComplete();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void OnTacticalCountdownComplete()
	{
		try
		{
			(currentState as LWEnemyState).OnTacticalCountdownComplete();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public override void OnCombatLocked(LWFighter locker)
	{
		try
		{
			(currentState as LWEnemyState).OnCombatLocked(locker);
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	/// <summary>
	/// AcceptLockRequest, OnCombatUnlocked, Heal, CanFighterDefence and PlayStandardIdleAnimation
	/// call the state without a catch, and their state handlers throw nothing.
	/// </summary>
	public override bool AcceptLockRequest(LWFighter unlocker)
	{
		return (currentState as LWEnemyState).AcceptLockRequest(unlocker);
	}

	public override void OnCombatUnlocked(LWFighter unlocker)
	{
		(currentState as LWEnemyState).OnCombatUnlocked(unlocker);
	}

	/// <summary>
	/// OnEnemyDamageEvent fires before the state sees the hit, even in states that ignore damage.
	/// </summary>
	public override void OnDamage(float damagePoints = 0)
	{
		if(OnEnemyDamageEvent!=null)
			OnEnemyDamageEvent(this);
		try
		{
			(currentState as LWEnemyState).OnDamage(damagePoints);
		}
		catch(LWChangeStateException e)
		{
			StateTransition(e.GetNextState());
		}
	}
	
	public override void OnAttackNotification(AttackData attackData)
	{
		try
		{
			(currentState as LWEnemyState).OnAttackNotification(attackData);
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	public override void OnMindBlastNotification(AttackData attackData)
	{
		try
		{
			(currentState as LWEnemyState).OnMindBlastNotification(attackData);
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public override void OnDodgeNotification()
	{
		try
		{
			(currentState as LWEnemyState).OnDodgeNotification();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void OnStagger()
	{
		try
		{
			(currentState as LWEnemyState).OnStagger();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void OnClash()
	{
		try
		{
			(currentState as LWEnemyState).OnClash();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	public void OnClashEnd()
	{
		try
		{
			(currentState as LWEnemyState).OnClashEnd();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	public void OnPushAfterClash()
	{
		try
		{
			(currentState as LWEnemyState).OnPushAfterClash();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void OnCounterAttackFailed()
	{
		try
		{
			(currentState as LWEnemyState).OnCounterAttackFailed();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public override void OnPostDamage()
	{
		try
		{
			(currentState as LWEnemyState).OnPostDamage();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public override void OnPostDeath()
	{	
		try
		{
			(currentState as LWEnemyState).OnPostDeath();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void OnBeginSlowMotion(float fadeTime)
	{
		try
		{
			(currentState as LWEnemyState).OnBeginSlowMotion(fadeTime);
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	public void OnEndSlowMotion(float fadeTime)
	{					
		try
		{
			(currentState as LWEnemyState).OnEndSlowMotion(fadeTime);
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public override void OnParryNotification()
	{
		try
		{
			(currentState as LWEnemyState).OnParryNotification();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public override void OnNotification(string message, LWFighter sender = null)
	{
		try
		{
			(currentState as LWEnemyState).OnNotification(message, sender);
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	#endregion
	
	#region ENEMY SPECIFIC STATE API

	public void ForceDefenseExit()
	{
		try
		{
			(currentState as LWEnemyState).ForceDefenseExit();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	public void BeginStrangleHold()
	{
		try
		{
			(currentState as LWEnemyState).BeginStrangleHold();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	public void BeginCry()
	{
		try
		{
			(currentState as LWEnemyState).BeginCry();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void Heal()
	{
		(currentState as LWEnemyState).Heal();
	}
	
	public void StartDissolve()
	{
		try
		{
			(currentState as LWEnemyState).StartDissolve();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	public void OnApplyCurse()
	{
		try
		{
			(currentState as LWEnemyState).OnApplyCurse();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	#endregion

	#region OVERRIDING API
	
	public override bool CanFighterDefence()
	{
		return (currentState as LWEnemyState).CanFighterDefence();
	}

	public void FinishTechnique()
	{
		try
		{
			(currentState as LWEnemyState).FinishTechnique();
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}

	public void StartTechnique(LWItemTechnique technique, bool changeCamera = false, bool lockingTechnique = true)
	{
		try
		{
			(currentState as LWEnemyState).StartTechnique(technique, changeCamera, lockingTechnique);
		}
		catch(LWChangeStateException e)
		{
		   	StateTransition(e.GetNextState());
		}
	}
	
	#endregion
	
	/// <summary>
	/// Only a critical hit can cause heavy damage.
	/// </summary>
	private bool AttackCauseHeavyDamage(bool isCritic)
	{
		return isCritic && UnityEngine.Random.value < currentTechnique.HeavyDamageProbability;
	}
	
	/// <summary>
	/// A target that forces critics makes every hit critical. Otherwise the chance is the enemy's
	/// plus the technique's, so 0.1 + 0.15 gives 25%.
	/// </summary>
	private bool ComputeAttackCriticalness()
	{
		if(Target.ForceCriticAttack())
		{
			return true;
		}
		return UnityEngine.Random.value < enemyState.CriticProbabilityMod + 
			currentTechnique.CriticProbabilityMod;
	}

	public virtual bool ForceCritic()
	{
		return false;
	}
    
	/// <summary>
	/// A combo needs a plain hit on a living target and a child technique. ForceCombo skips the
	/// rest; otherwise the child must be affordable and a roll must fall under the endurance
	/// amount.
	/// </summary>
	private bool CanExecuteCombo()
	{
		return Target.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE && 
				currentTechnique.ChildTechniques.Count > 0 && 
				!Target.IsDead() &&
				(currentTechnique.ForceCombo || 
				(CanExecuteTechnique(currentTechnique.ChildTechniques[0]) && 
				 UnityEngine.Random.value < enemyState.Endurance.Amount));
	}
	
	/// <summary>
	/// New attack data for the child is sent before its animation plays.
	/// </summary>
	private void ExecuteCombo()
	{
		SetCurrentTechnique(currentTechnique.ChildTechniques[0]);
		NotifyAttack();		
		ApplyTechnique(currentTechnique);
	}
	
	private void ExecuteComboFromTimeLine()
	{
		if(CanExecuteCombo())
		{
			ExecuteCombo();
		}
	}
	
	/// <summary>
	/// A fade time of 0 applies the time scale at once.
	/// </summary>
	public void OnBeginImmediateSlowMotion(float timeScale)
	{
		TimeManager.Instance.FadeTo(timeScale, 0f, 0f);
	}

	public void PlayStandardIdleAnimation()
	{
		(currentState as LWEnemyState).PlayStandardIdleAnimation();
	}

	private void WarningSilencer()
	{
		Log.LogDebug("{0}", lastActionTime);
	}

	/// <summary>
	/// Stops the run-up effect and tells the target to defend. A target that is not immune hears
	/// the blast sound and gets the first child technique with a camera change; an immune target
	/// ends the action with the equipment shown again.
	/// </summary>
	private void EndGoToMindBlast()
	{
		if(currentTechnique.GfxDescs.Length > 0)
		{
			StopAllGfx(currentTechnique.GfxDescs[0].gfx);
		}
            
		LWArenaManager.combatManager.NotifyTarget(this, "BeginMindBlastDefense");
		
		if(!Target.MindBlastImmune())
		{
			PlaySound("sfx_lonewolf_kay_mindblast");
			StartTechnique(currentTechnique.ChildTechniques[0], true);
		}
		else
		{
			ShowStandardEquipment();
			FinishTechnique();
		}
	}
	
	/// <summary>
	/// Tells the target to take mind blast damage, shows the equipment again and ends the action.
	/// </summary>
	private void EndMindBlastBackInPosition()
	{
		LWArenaManager.combatManager.NotifyTarget(this, "BeginMindBlastDamage");
		ShowStandardEquipment();
		FinishTechnique();
	}
	
	private void EndGoToDrain()
	{
		StartTechnique(currentTechnique.ChildTechniques[0], false, true);
	}
	
	/// <summary>
	/// Switches to DEATH directly through StateTransition rather than by throwing.
	/// </summary>
	private void EndCurse()
	{
		StateTransition(DEATH);
	}

	/// <summary>
	/// Finds the first other enemy below half health, unlocks, sends it ApplyRefill and ends the
	/// action. With no such enemy nothing happens.
	/// </summary>
	private void EndRefill()
	{
		List<LWFighter> allEnemies = LWArenaManager.combatManager.GetAllEnemies();
		foreach(LWFighter enemy in allEnemies)
		{
			if(enemy != this && enemy.GetHealth().Amount < 0.5f)
			{
				LWArenaManager.combatManager.Unlock(this);
				LWArenaManager.combatManager.NotifyFighter(enemy, "ApplyRefill");
				FinishTechnique();
				return; 
			}
		}
	}

	private void StrangleHoldPushEnd()
	{
		SetBackInPositionTechnique();
		ApplyTechnique(currentTechnique);
	}

	private void GoToDrainStart()
	{
		LWArenaManager.combatManager.NotifyTarget(this, "BeginDrainDefense");
	}

	/// <summary>
	/// Makes the Curse technique the only selectable special technique, removes the enemy from
	/// sixth-sense targeting and applies the preparing-curse debuff. Setting actionRateTimer to
	/// actionRate makes idle countdown check the curse on its next update.
	/// </summary>
	private void CurseWarningEnd()
	{
		foreach(LWEnemySpecialTechnique specialTechnique in enemyState.SpecialTechniques)
		{
			specialTechnique.selectable = false;
		}
		
		LWEnemySpecialTechnique curseTechnique = enemyState.GetSpecialTechnique(LWItemTechniqueTags.Curse);
		curseTechnique.selectable = true;
		canBeSixthSenseTarget = false;
		
		ApplyDebuff(BuffId.PREPAIRING_CURSE);
		tacticalTime.ResetCooldown(true);
		FinishTechnique();
		actionRateTimer = actionRate;
		LWArenaManager.combatManager.SetBlock(this);
	}
	
	private void MindBlastIdleStart()
	{
		ActivateGfx(currentTechnique.GfxDescs[0].gfx);
	}
	
	/// <summary>
	/// Full-screen white flash: this fades alpha to 1 in 0.5 seconds and TurnFullScreenFlashOff
	/// fades it to 0 in 1 second. The timed variants take the duration as an argument.
	/// </summary>
	public void TurnFullScreenFlashOn()
	{
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 1f), 0.5f);
	}

	public void TurnFullScreenFlashOff()
	{
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 0f), 1f);
	}

	public void TurnFullScreenFlashOnTimed(float seconds)
	{
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 1f), seconds);
	}

	public void TurnFullScreenFlashOffTimed(float seconds)
	{
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 0f), seconds);
	}
}
