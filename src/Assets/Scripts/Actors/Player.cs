/*
 * Implements five of the player's combat states as nested state objects: sixth sense, finishing
 * move, death, win and plain technique execution. Each state sets itself up in OnEnter, advances a
 * small phase enum in OnUpdate every frame, and leaves by throwing LWChangeStateException with the
 * next state. They share the combat manager's lock on the owner: a state takes it on entry and
 * releases it before going back to idle. Sixth sense works through a queue of targets, forcing
 * each one to attack and timing a dodge window before moving to the next.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using P31;

public partial class LWPlayer : LWFighter {
	#region State classes
	private partial class SixthSense : LWPlayerState {

		/// <summary>
		/// INTRO plays the activation technique, then each target goes through forced attack, dodge
		/// notification and timed dodge. WAITING_FOR_ACTIVATION marks sixth sense as inactive, so
		/// the next OnEnter starts over from the intro.
		/// </summary>
		private enum SixthSenseState {
			WAITING_FOR_ACTIVATION = 0,
			INTRO = 1,
			WAITING_FOR_DODGE_NOTIFICATION = 2,
			WAITING_FOR_SLOW_MOTION = 3,
			WAITING_FOR_DODGE = 4,
			WAITING_FOR_NEXT_ATTACK = 5,
			FORCE_NEXT_ATTACK = 6
		};

		/// <summary>
		/// The state can be re-entered while sixth sense is running, for example from
		/// Finishing.Exit when inSixthSense is set. Only the first entry plays the intro. Later
		/// entries resume at the attack stages.
		/// </summary>
		public override void OnEnter()
		{
			// Locks the owner on every entry. The lock is released only once a target is about to
			// be forced to attack, or in Exit.
			LWArenaManager.combatManager.Lock(owner);

			if (state == SixthSenseState.WAITING_FOR_ACTIVATION)
			{
				state = SixthSenseState.INTRO;
				
				owner.inSixthSense = true;
				
				owner.ResetOrientation();
				owner.ApplyTechnique(owner.currentTechnique, true);
	
				owner.HideStandardEquipment();
				owner.PauseActiveBuffs();
			}
			else
			{
				// On re-entry, if another fighter is attacking, the state waits for that attack.
				// Otherwise it forces the next queued target on the following update.
				if (LWArenaManager.combatManager.GetAttackingFighter() != owner)
					state = SixthSenseState.WAITING_FOR_NEXT_ATTACK;
				else
					state = SixthSenseState.FORCE_NEXT_ATTACK;
			}
		}

		public override void OnParryNotification()
		{
		}
	
		public override void OnDodgeNotification()
		{
			// The dodge window length comes from the QTE descriptor that matches the incoming
			// technique's dodge difficulty. The slow motion started here ends in WAITING_FOR_DODGE
			// once the window expires.
			state = SixthSenseState.WAITING_FOR_DODGE;

			dodgeTimer = 0;
			dodgeTime = owner.playerState.GetDodgeQTEDescriptor(owner.skirmishData.attackData.attackTechnique.DodgeDifficulty).Seconds;
			
			owner.OnBeginSlowMotion(0);
			
		}
		
		public override void OnAttackNotification(AttackData attackData)
		{
			owner.skirmishData.attackData.Copy(attackData);
			// A fresh DefenseData for every attack, with the response preset to DODGE, so each
			// attack during sixth sense is answered by a dodge.
			owner.skirmishData.defenseData = new DefenseData();

			owner.Target = currentTarget;
			owner.skirmishData.defenseData.responseType = AttackResponseType.DODGE;
			
			LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.ARENA, currentTarget.SpawnPoint, false);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			
			switch (state)
			{
				case SixthSenseState.INTRO:
					// On attend que la sixth sense soit finite pour continuer
					if (owner.CurrentTechniqueComplete())
					{
						owner.CrossFadeToIdle();
						state = SixthSenseState.WAITING_FOR_DODGE_NOTIFICATION;

						owner.ShowStandardEquipment();
						owner.ResumeActiveBuffs();
	
						// The target list is rebuilt from the combat manager and then used as a
						// queue, taking targets from the front.
						owner.sixthSenseTargets.Clear();
						owner.sixthSenseTargets.AddRange(LWArenaManager.combatManager.GetSixthSenseTargets());
	
						if (owner.sixthSenseTargets.Count == 0)
						{
							// Exit has to run before the throw, because throwing leaves OnUpdate
							// and nothing after it runs.
							Exit();
							throw new LWChangeStateException(owner.IDLE);
						}
						else
						{
							currentTarget = owner.sixthSenseTargets[0];
							owner.sixthSenseTargets.RemoveAt(0);
							
							// The owner is unlocked before the target is told to attack, so the
							// target can take the lock for its attack.
							LWArenaManager.combatManager.Unlock(owner);
							LWArenaManager.combatManager.NotifyFighter(currentTarget, "ForceAttack");
						}
					}
					break;
				
				case SixthSenseState.WAITING_FOR_NEXT_ATTACK:
					// il faut attendre que le ennemi soit en état d'attaquer
					break;
				
				case SixthSenseState.FORCE_NEXT_ATTACK:
					// When the queue is empty, sixth sense ends and the player returns to idle.
					if (owner.sixthSenseTargets.Count > 0)
					{
						state = SixthSenseState.WAITING_FOR_DODGE_NOTIFICATION;
						
						currentTarget = owner.sixthSenseTargets[0];
						owner.sixthSenseTargets.RemoveAt(0);
						
						LWArenaManager.combatManager.Unlock(owner);
						LWArenaManager.combatManager.NotifyFighter(currentTarget, "ForceAttack");
					}
					else
					{
						Exit();
						throw new LWChangeStateException(owner.IDLE);
					}
					break;
					
				case SixthSenseState.WAITING_FOR_DODGE_NOTIFICATION:
					// on attend que l'attaquant détermine son responseType
					break;
					
				case SixthSenseState.WAITING_FOR_DODGE: // action après avoir été notifié
					// Example: with dodgeTime 0.5 and a deltaTime of 0.02, the comparison passes
					// after about 25 updates. Slow motion then ends, the target is staggered and
					// the next target is forced.
					dodgeTimer += Time.deltaTime;
					if (dodgeTimer >= dodgeTime)
					{
						owner.OnEndSlowMotion(0);
						
						state = SixthSenseState.FORCE_NEXT_ATTACK;
						
						LWArenaManager.combatManager.NotifyFighter(currentTarget, "Stagger");
						OnDodge();
					}
					break;
			}
		}
	
		void Exit()
		{
			// Resetting to WAITING_FOR_ACTIVATION means the next OnEnter replays the intro. Exit
			// does not change state itself, so every caller throws right after it.
			state = SixthSenseState.WAITING_FOR_ACTIVATION;
			
			owner.inSixthSense = false;
			owner.RemoveBuff(owner.GetBuffByType(BuffId.SIXTH_SENSE), true);

			LWArenaManager.combatManager.Unlock(owner);
		}
	
		public override bool AcceptLockRequest(LWFighter unlocker) // verifie si l'unlocker est bien la target courante, car avec le Time.timeScale, il semblerait qu'un ennemi n'est pas le temps d'unlocker que la sixthsense a déjà locké
		{
			// A request from the current target moves straight to forcing the next target. The
			// lock is granted to any fighter other than the owner.
			if (unlocker == currentTarget)	// si dans les actions d'après
			{
				state = SixthSenseState.FORCE_NEXT_ATTACK;
			}
			
			return unlocker != owner;
		}

		/// <summary>
		/// The phase is deliberately not reset here. That way a re-entry after an interruption
		/// resumes instead of restarting.
		/// </summary>
		public override void OnExit()
		{
		}
	}

	private class Finishing : LWPlayerState {

		private enum FinishingState {
			FINISHING,
			BACK_IN_POSITION
		}
		
		FinishingState state;

		public Finishing(LWPlayer owner) : base(owner) { }

		public override void OnEnter()
		{
			Log.LogInfo("PLAYER: enter FINISHING");
			
			// The counter grows on every finishing move. Because the check is for exactly 2, the
			// achievement is reported when the count reaches 2 and not on later moves.
			owner.GetAchievementsInfo().numFinishingMoves++;
			
			if (owner.GetAchievementsInfo().numFinishingMoves == 2)
			{
				Log.LogInfo("ACHIEVEMENT 08 UNLOCKED! TAKE THAT!");
				Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.028", true);
			}
				
			state = FinishingState.FINISHING;
			
			// The weapon is set before the finishing technique is looked up and applied.
			owner.attackingWeapon = owner.swordOfTheSun;
			owner.SetCurrentTechnique(owner.GetTechniqueFromTarget(LWItemTechniqueTags.Lonewolf_Finishing));
			owner.ApplyTechnique(owner.currentTechnique, true);
			
			LWArenaManager.combatManager.Lock(owner);
			
			owner.HideStandardEquipment();
			owner.PauseActiveBuffs();
		}
	
		public override void OnBeginSlowMotion(float fadeTime, float slowMotionDuration)
		{
		}

		public override void OnWin()
		{
		}
		
		public override bool AcceptLockRequest(LWFighter unlocker)
		{
			return unlocker != owner;
		}

		public override void OnUpdate()
		{
			switch (state)
			{
				case FinishingState.FINISHING:
					if (owner.CurrentTechniqueComplete())
					{
						if (owner.OnAttackFinished != null)
							owner.OnAttackFinished();
						
						owner.UnsetMainWeapon();
						
						// Techniques flagged BackInPosition play a return animation before Exit.
						// Any other technique exits as soon as it completes.
						if (owner.currentTechnique.BackInPosition)
						{
							state = FinishingState.BACK_IN_POSITION;
							
							owner.SetBackInPositionTechnique();
							owner.ApplyTechnique(owner.currentTechnique, true);
						}
						else
						{
							Exit();
						}
					}
					break;
					
				case FinishingState.BACK_IN_POSITION:
					if (owner.CurrentTechniqueComplete())
					{
						Exit();
					}
					break;
			}
		}
	
		/// <summary>
		/// Checks in order of priority: death, then win, then sixth sense, then idle. Only the idle
		/// path unlocks, because Death, Win and SixthSense each lock again in their OnEnter.
		/// </summary>
		void Exit()
		{
			if (owner.IsDead())
				throw new LWChangeStateException(owner.DEATH);
				
			if (owner.win)
				throw new LWChangeStateException(owner.WIN);
				
			if (owner.inSixthSense)
				throw new LWChangeStateException(owner.SIXTH_SENSE);
				
			LWArenaManager.combatManager.Unlock(owner);
			throw new LWChangeStateException(owner.IDLE);
		}
	
		public override void OnExit()
		{
			// On a win, buffs stay paused, since Win deactivates them anyway.
			if (!owner.win)
			{
				owner.ResumeActiveBuffs();
			}
		}
	}
	
	private class Death : LWPlayerState {
		enum DeathState {
			DISABLE_ALL,
			ANIMATION
		};
		
		DeathState state;

		public Death(LWPlayer owner) : base(owner) { }
		
		#region Not USED METHOD			
		public override void OnHealthFinished()
		{
		}
	
		public override void OnBeginSlowMotion(float fadeTime, float slowMotionDuration)
		{
		}
		#endregion

		public override void OnEnter()
		{
			// Closes the timed analytics event with a losing result.
			Flurry.EndTimedEvent("COMBAT", new string[] { "@result", "lose" });
			
			if (owner.OnDeathEvent != null)
				owner.OnDeathEvent();
				
			state = DeathState.DISABLE_ALL;
			
			// A technique that already carries the Death tag is kept. Otherwise the heavy death is
			// used when the last technique was tagged Heavy_Damage, and the normal death is used
			// in every other case.
			if (!owner.currentTechnique.HasTag(LWItemTechniqueTags.Death))
			{
				if (owner.currentTechnique.HasTag(LWItemTechniqueTags.Heavy_Damage))
					owner.SetCurrentTechnique(owner.playerState.HeavyDeathTechnique);
				else
					owner.SetCurrentTechnique(owner.playerState.DeathTechnique);
			}
			
			owner.ApplyTechnique(owner.currentTechnique, true);
			owner.ResetOrientation();
			
			if (owner.currentTechnique.ShowDamageFx)
			{
				owner.PlayDamageEffect();
				owner.ActivateGfx("Death_BloodPool_fx");
			}
			
			owner.lonewolfFx.RestoreEnvironmentColor(0.5f);
			
			// Locks the player for good and ends the combat. Slow motion is cut at once with no
			// fade.
			LWArenaManager.combatManager.Lock(owner);
			LWArenaManager.combatManager.OnCombatFinished();
			owner.OnEndSlowMotion(0);
		}

		public override void OnUpdate()
		{
			switch (state)
			{
				case DeathState.DISABLE_ALL:
					// désactive les fight tricks
					state = DeathState.ANIMATION;
					
					// Hiding the GUI and deactivating buffs and debuffs happen on the first update
					// after entry, not in OnEnter. ANIMATION then does nothing further.
					owner.HideAllGui();
					owner.DeactivateActiveBuffsDebuffs();
					break;
					
				case DeathState.ANIMATION:
					break;
			}
		}
	}
	
	private class Win : LWPlayerState {
		
		enum WinState {
			ANIMATION,
			POST_ANIMATION
		};
		
		WinState state;
		
		public Win(LWPlayer owner) : base(owner) { }
		
		#region Not USED METHOD			
		public override void OnHealthFinished()
		{
		}
	
		public override void OnBeginSlowMotion(float fadeTime, float slowMotionDuration)
		{
		}
		#endregion
		
		public override void OnEnter()
		{
			Flurry.EndTimedEvent("COMBAT", new string[] { "@result", "win" });
			
			LWApplication app = LWApplication.GetInstance();
			app.CurrentGame.CurrentSave.IncreaseCombatsWon(app.CurrentGame.CurrentDifficultyLevel);
			
			state = WinState.ANIMATION;

			owner.DeactivateActiveBuffsDebuffs();

			if (!LWArenaManager.combatManager.playingOutro)
			{
				// rand % 2 picks between the first two win techniques. For example, 37 gives index
				// 1 and 42 gives index 0, so WinTechniques needs at least two entries.
				int rand = UnityEngine.Random.Range(0, 100);
				owner.SetCurrentTechnique(owner.playerState.WinTechniques[rand % 2]);
			}
			else
			{
				// During the outro, the finishing technique chosen against the first enemy is
				// played instead.
				owner.SetCurrentTechnique(owner.GetTechniqueFromFighter(LWArenaManager.combatManager.GetEnemyAtIndex(0), LWItemTechniqueTags.Lonewolf_Finishing));
			}
			
			if (!string.IsNullOrEmpty(owner.currentTechnique.OnStart)) {				
				// SendMessage calls the method with this name on the player's GameObject
				// components.
				owner.gameObject.SendMessage(owner.currentTechnique.OnStart);
			}
			
			owner.ApplyTechnique(owner.currentTechnique, true);
			owner.ResetOrientation();
			
			LWArenaManager.combatManager.Lock(owner);
			owner.PauseTimers();
			owner.HideAllGui();
			
			owner.UpdateProjectileCountInInventory();
			
			// The first achievement is granted only when no cure action was recorded during the
			// fight.
			if (owner.GetAchievementsInfo().cureAction == false)
			{
				Log.LogInfo("ACHIEVEMENT 01 UNLOCKED! UNBREAKABLE!");
				Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.021", true);
			}
			
			if (owner.playerState.IsWounded())
			{
				Log.LogInfo("ACHIEVEMENT 07 UNLOCKED! NOT ENOUGH TO KILL ME!");
				Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.027", true);
			}
						
			owner.lonewolfFx.RestoreEnvironmentColor(0.5f);
		}
		
		public override void OnUpdate()
		{
			switch (state)
			{
				case WinState.ANIMATION:
					if (owner.CurrentTechniqueComplete())
					{
						state = WinState.POST_ANIMATION;
						
						// Once the win animation has finished, the game is paused and the state
						// stays idle in POST_ANIMATION.
						TimeManager.Instance.SetPause(true);
					}
					break;
					
				case WinState.POST_ANIMATION:
					break;
			}
		}
	}
	#endregion

	#region fonctions spécifiques aux états
	private class ExecuteAction : LWPlayerState {
		
		public ExecuteAction(LWPlayer owner) : base(owner) { }
		
		public override void OnEnter()
		{
		}
	
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// A looping technique never completes on its own, so it never ends this state from
			// here.
			if (!owner.currentTechnique.Loop)
			{
				if (owner.CurrentTechniqueComplete())
				{
					// When the technique names an OnEnd handler, the handler is responsible for
					// ending it. FinishTechnique is called directly only when no handler is named.
					if (!string.IsNullOrEmpty(owner.currentTechnique.OnEnd))
					{
						owner.gameObject.SendMessage(owner.currentTechnique.OnEnd);
					}
					else
					{
						FinishTechnique();
					}
				}
			}
		}
	
		public override bool AcceptLockRequest(LWFighter unlocker)
		{
			return unlocker != owner;
		}
	
		public override void OnHealthFinished()
		{
			// When health runs out during a charge QTE, either charge variant is made to fail. Any
			// other QTE type is left unchanged.
			if (owner.currentQTE is LWChargeQTE)
				((LWChargeQTE)owner.currentQTE).ForceFailure();
			else if (owner.currentQTE is LWKeyboardChargeQTE)
				((LWKeyboardChargeQTE)owner.currentQTE).ForceFailure();
		}
		
		public override void StartTechnique(LWItemTechnique technique)
		{
			// The lock is taken before the technique is applied, so other fighters cannot act
			// during it.
			LWArenaManager.combatManager.Lock(owner);
			
			owner.SetCurrentTechnique(technique);
			owner.ApplyTechnique(technique, true);
			
			if (!string.IsNullOrEmpty(owner.currentTechnique.OnStart))
			{
				owner.gameObject.SendMessage(owner.currentTechnique.OnStart);
			}	
		}
		
		public override void FinishTechnique()
		{
			// Unlocks before the throw, because the throw ends the method and control passes to
			// IDLE.
			LWArenaManager.combatManager.Unlock(owner);
			
			throw new LWChangeStateException(owner.IDLE);
		}
	}
	#endregion
}
