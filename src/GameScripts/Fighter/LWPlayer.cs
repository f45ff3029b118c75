/*
 * Drives the player fighter's side of combat: a base state class turns combat events into state
 * changes, and player methods handle GUI, sound, targeting and multi-step defense techniques. Most
 * handlers in LWPlayerState switch states by throwing LWChangeStateException with one of the
 * owner's state fields, so nothing after such a throw runs. Incoming hits go from
 * OnAttackNotification (pick dodge, parry or damage) to OnDamage, ApplyDamage and
 * ComputeDamageTaken, which reduce damage by armor, wear equipment and lower health. Defense
 * techniques chain through parameterless handlers that add a modifier set, restart an updater and
 * start the current technique's first child technique.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class LWPlayer : LWFighter {

	private partial class LWPlayerState : LWActorState {
		/// <summary>
		/// Player this state acts for; every handler reads and changes the owner's fields rather
		/// than keeping its own data.
		/// </summary>
		protected LWPlayer owner;

		public LWPlayerState(LWPlayer owner) {
			this.owner = owner; 
		}

		public override void OnEnter() {}

		public virtual void OnClick() {}

		/// <summary>
		/// The countdown phase begins here: the event fires first, then the progress bar is
		/// inverted and glows, and the endurance refill boost is held at 1 until
		/// OnTacticalCountdownComplete restores the player's boost factor.
		/// </summary>
		public virtual void OnTacticalCooldownComplete() {
			if (owner.OnTacticalCooldownCompleteEvent != null) {
				owner.OnTacticalCooldownCompleteEvent();
			}
			owner.gui.tacticalProgressBar.InvertFill (true);
			owner.gui.tacticalProgressBar.SetGlowState(true);
			owner.enduranceRefillBoost.value = 1f;
			owner.ShowGui("countdown");
			owner.PlaySound ("sfx_combat_gui_yourturn");
		}

		/// <summary>
		/// The GUI is disabled only while combat is unlocked, so a lock taken in the meantime keeps
		/// its own GUI handling. The per-turn kill counter restarts for the next turn.
		/// </summary>
		public virtual void OnTacticalCountdownComplete() {
			owner.gui.tacticalProgressBar.InvertFill (false);
			owner.gui.tacticalProgressBar.SetGlowState(false);

			if (owner.OnTacticalCountdownCompleteEvent != null) {
				owner.OnTacticalCountdownCompleteEvent();
			}

			owner.enduranceRefillBoost.value = owner.playerState.EnduranceBoostFactor;

			if (LWArenaManager.combatManager.IsCombatUnlocked()) {
				owner.DisableGui("cooldown");
			}
			owner.GetAchievementsInfo().numEnemiesKilledInATurn = 0;
		}

		/// <summary>
		/// Death is entered only when combat is unlocked, or when health is linked and the linked
		/// value is exactly 0; otherwise the state is kept and the call returns normally.
		/// </summary>
		public virtual void OnHealthFinished() {
			// apply the mordal attack only if the combat is unlocked
			if (LWArenaManager.combatManager.IsCombatUnlocked() || (owner.playerState.Health.IsLinked() && owner.playerState.Health.Linked.Value == 0f)) {
				throw new LWChangeStateException(owner.DEATH);
			}
		}

		/// <summary>
		/// Always ends in a throw: DEATH when the player is dead and the attack neither postpones
		/// death nor causes heavy damage, otherwise DAMAGE after OnDamageEvent fires. A heavy
		/// attack that kills therefore still goes through DAMAGE first.
		/// </summary>
		public virtual void OnDamage(float damagePoints = 0f) {
			ApplyDamage(damagePoints);
			
			if (owner.IsDead() && !owner.skirmishData.attackData.attackTechnique.PostponeDeath && !owner.skirmishData.attackData.causeHeavyDamage) {
				throw new LWChangeStateException(owner.DEATH);
			}
			
			if(owner.OnDamageEvent != null) {
				owner.OnDamageEvent();
			}           	
			
			throw new LWChangeStateException(owner.DAMAGE);
		}

		/// <summary>
		/// Order matters: the wounded flag is saved before health drops, damage and the mortal flag
		/// are computed before debuffs are chosen, and health is lowered only after equipment wear
		/// and the armor GUI update.
		/// </summary>
		protected void ApplyDamage(float damagePoints) {
			owner.woundedBeforeLastAttack = owner.playerState.IsWounded();
			
			if (owner.OnApplyDamageEvent != null) {
				owner.OnApplyDamageEvent();
			}
			
			owner.skirmishData.defenseData.damagePointsTaken = ComputeDamageTaken(damagePoints);
			// Example: health 30 and 30 damage taken gives 0 <= 0, so the attack is mortal and the
			// attack's debuffs below are skipped.
			owner.skirmishData.defenseData.isMortalAttack = owner.playerState.Health.Value - owner.skirmishData.defenseData.damagePointsTaken <= 0;
			
			// Debuffs apply only when the response is DAMAGE; parried or dodged hits skip them.
			if (!owner.invulnerableToDebuffs && !owner.skirmishData.defenseData.isMortalAttack && owner.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE) {
				foreach (BuffId buff in owner.skirmishData.attackData.buffs) {
					owner.ApplyDebuff(buff, true);
				}
			}
			
			// Wear per hit is the target's weapon damage mod times 0.005, e.g. a mod of 20 removes
			// 0.1 durability.
			float weaponDamageFactor = owner.Target.GetWeaponDamageMod() * 0.005f;
			
			// A parry wears the secondary weapon, and also the main weapon unless the secondary
			// one is a shield; any other response wears the outfit instead.
			if (owner.skirmishData.defenseData.responseType == AttackResponseType.PARRY) {
				owner.secondaryWeapon.weaponData.Durability -= weaponDamageFactor;
				
				if (!owner.secondaryWeapon.weaponData.HasTag(ItemTag.Shield)) {
             		owner.mainWeapon.weaponData.Durability -= weaponDamageFactor;
				}
			} 
			else {
				owner.playerState.Equipment.Outfit.Durability -= weaponDamageFactor;
			}
			
			owner.gui.SetArmorDurabilityStep(owner.GetMinDurabilityStep());
			
			// Passing the negated amount to Increase lowers health by the damage taken.
			owner.playerState.Health.Increase(-owner.skirmishData.defenseData.damagePointsTaken);
			
			owner.gui.ShowPlayerDamagePoints(owner.headTransform, owner.headTransform.position.y, Mathf.RoundToInt(owner.skirmishData.defenseData.damagePointsTaken), owner.skirmishData.attackData.isCritic);
		}
		
		public virtual void OnExecuteCombo(float successPercentage, bool qteSuccess) {}

		public virtual void OnExecuteChildTechnique(int index) {}

		public virtual void OnWakeUpSuccess() {}

		public virtual void OnWakeUpFailed() {}
		
		/// <summary>
		/// Combat is locked to the owner before the technique is set, so other fighters cannot act
		/// while it runs. A non-empty OnStart names a method that SendMessage calls on the owner's
		/// GameObject. Always ends by throwing EXECUTE_ACTION.
		/// </summary>
		public virtual void StartTechnique(LWItemTechnique technique) {
			LWArenaManager.combatManager.Lock(owner);
			owner.SetCurrentTechnique(technique);
			owner.ApplyTechnique(technique, true);
			
			if (!String.IsNullOrEmpty(owner.currentTechnique.OnStart)) {
				owner.gameObject.SendMessage(owner.currentTechnique.OnStart);
			}
			
			throw new LWChangeStateException(owner.EXECUTE_ACTION);
		}
		
		public virtual void FinishTechnique() {}
		
		/*
		 * Returns true only if no actions are being animated, if not, the wait animation should not be executed.
		 */
		public virtual bool CanWaitAnimationBeExecuted() {
			return !owner.inSixthSense;
		}

		/// <summary>
		/// Uses the same sixth-sense check as CanWaitAnimationBeExecuted.
		/// </summary>
		public virtual bool CanFighterBeenSpawned() {
			return !owner.inSixthSense;
		}
		
		/// <summary>
		/// Defense is allowed only while the owner is not in cooldown.
		/// </summary>
		public virtual bool CanFighterDefence() {
			return !owner.IsInCooldown();
		}
		
		/// <summary>
		/// Critical hits are multiplied by the registry's CriticBonus, then armor is the player's
		/// armor mod plus outfit armor scaled by durability, clamped to 0..1. Example: 40 damage,
		/// mod 0.1, outfit armor 0.5 at durability factor 0.8 gives armor 0.5 and 20 damage. The
		/// result is never below 1, even at full armor.
		/// </summary>
		protected virtual float ComputeDamageTaken(float damagePoints) {
			damagePoints = owner.skirmishData.attackData.isCritic ? damagePoints * owner.registry.GetFloat("Combat/CriticBonus", 0f) : damagePoints;
			
			LWOutfit armor = owner.playerState.Equipment.Outfit;
			
			float armorAmount = owner.playerState.ArmorModAmount + armor.ArmorAmount * armor.GetDurabilityFactor();
			armorAmount = Mathf.Clamp(armorAmount, 0f, 1f);
			
			return Mathf.Max(1, damagePoints * (1f - armorAmount));
		}
		
		/// <summary>
		/// Winning always leaves the current state for WIN.
		/// </summary>
		public virtual void OnWin() {
			throw new LWChangeStateException(owner.WIN);
		}

		public virtual void OnTelekinesisTargetHit(LWTelekinesisThrowable throwable) {}
		
		public virtual void OnBeltActionButtonPressed(LWBeltActionButton button) {}
		
		public virtual void OnWeaponActionButtonPressed(LWTechniqueButton button) {}
		
		public virtual void OnKaiActionButtonPressed(LWTechniqueButton button) {}

		public virtual void OnKaiButtonPressed() {}

		/// <summary>
		/// The look point is the target's position flattened to the owner's height, so turning
		/// stays horizontal; OnUpdate eases toward it instead of snapping.
		/// </summary>
		public virtual void OnSetTarget() {
			owner.desiredLookAtDir = owner.target.transform.position;
			owner.desiredLookAtDir.y = owner.transform.position.y;
			
            owner.playerCamera.ResetRotation();
		}

		/// <summary>
		/// GUI stays visible when the powers wheel took the lock, since the wheel is then in use;
		/// timers pause for every lock.
		/// </summary>
		public virtual void OnCombatLocked(LWFighter locker) {
			if (!owner.lockedByPowersWheel) {
				owner.HideGui("interrupted");
			}
			owner.PauseTimers();
			
			if (owner.OnCombatLockedEvent != null) {
				owner.OnCombatLockedEvent();
			}
		}
		
		/// <summary>
		/// The base state refuses every lock request.
		/// </summary>
		public virtual bool AcceptLockRequest(LWFighter unlocker) {return false;}

		/// <summary>
		/// GUI is shown again only if tactical time is enabled, otherwise it stays disabled; timers
		/// restart in both cases.
		/// </summary>
		public virtual void OnCombatUnlocked(LWFighter unlocker) {
			bool showGui = owner.tacticalTime.state == TimetableStateTag.ENABLED;
			
			if (showGui) {
				owner.ShowGui("unlocked");
			} 
			else {
				owner.DisableGui("unlocked");
			}
			
			owner.RestartTimers();
			
			if (owner.OnCombatUnlockedEvent != null) {
				owner.OnCombatUnlockedEvent();
			}
		}

		public virtual void OnCounterAttack(float successPercentage, bool qteSuccess) {}

		public virtual void OnPushAfterClash() {}
		
		public virtual void OnPushAfterStrangleHold() {}
		
		public virtual void OnCounterAttackFailed() {}
		
		public virtual void OnClashEnd() {}

		public virtual void OnMindBlastAttack(float successPercentage, bool qteSuccess) {}
		
		public virtual void OnMindBlastEnd() {}
		
		public virtual void OnStaggerEnd() {}
		
		public virtual void NotifyDodge() {}

		/// <summary>
		/// Time scale fades to 0.3 over fadeTime and is held for slowMotionDuration;
		/// OnEndSlowMotion fades back to 1 with no hold.
		/// </summary>
		public virtual void OnBeginSlowMotion(float fadeTime, float slowMotionDuration) {
			TimeManager.Instance.FadeTo (0.3f, fadeTime, slowMotionDuration);
		}
		
		public virtual void OnEndSlowMotion(float fadeTime) {
			TimeManager.Instance.FadeTo (1f, fadeTime, 0f);
		}

		/// <summary>
		/// The response type is set before the transition because ApplyDamage later reads it to
		/// decide equipment wear and debuffs.
		/// </summary>
		public virtual void OnParry() {		
			owner.skirmishData.defenseData.responseType = AttackResponseType.PARRY;
			throw new LWChangeStateException(owner.PARRY);
		}

		public virtual void OnDodge() {
			owner.skirmishData.defenseData.responseType = AttackResponseType.DODGE;
			// The attacker's dodge technique is preferred; the player's own dodge technique for
			// the secondary weapon is the fallback.
			LWItemTechnique dodgeTechnique = owner.GetTechniqueFromTarget(LWItemTechniqueTags.Dodge);
			if (dodgeTechnique == null) {
				dodgeTechnique = owner.playerState.GetDodgeTechnique(owner.secondaryWeapon.weaponData);
			}
			owner.SetCurrentTechnique(dodgeTechnique);
			
			throw new LWChangeStateException(owner.DODGE);
		}

		/// <summary>
		/// CLASH recorded as the response before entering the clash state.
		/// </summary>
		public virtual void OnClash() {
			LWArenaManager.guiManager.ShowTutorialPopup("CombatChargeQTE");
			owner.skirmishData.defenseData.responseType = AttackResponseType.CLASH;
			
			throw new LWChangeStateException(owner.CLASH);
		}

		public virtual void OnStagger() {
		}
		
		public virtual void OnFinishing() {
			throw new LWChangeStateException(owner.FINISHING);
		}

		/// <summary>
		/// The eased look point closes 6 times deltaTime of the gap each frame, about 10% at 60
		/// fps. LookAt takes a world point, so lookAtDir holds a position.
		/// </summary>
		public override void OnUpdate() {
			owner.lookAtDir = Vector3.Lerp (owner.lookAtDir, owner.desiredLookAtDir, 6f * Time.deltaTime);
			owner.transform.LookAt(owner.lookAtDir);
		}

		/// <summary>
		/// A clicked fighter becomes both the current and the selected target; the selected target
		/// is what CureEnd and ReleaseTarget later restore.
		/// </summary>
		public virtual void OnFighterClicked(LWFighter fighter) {	
			owner.Target = fighter;
			owner.SelectedTarget = fighter;
		}
		
		/// <summary>
		/// Dispatches on the message text; unknown messages do nothing and sender is not read.
		/// Cases that call StartTechnique leave by its exception, so their break is not reached.
		/// </summary>
		public virtual void OnNotification(string message, LWFighter sender = null) {
			switch (message) {
				case "CureStart":
					owner.Target = LWArenaManager.combatManager.GetAttackingEnemy();
					break;
				case "CureEnd":
					owner.Target = owner.SelectedTarget;
					break;
				case "WolfStartExit":
					owner.lockOrientation = true;
					owner.ResetOrientation ();
					break;
				case "WolfEndExit":
					owner.lockOrientation = false;
					owner.RotateToTarget ();
					break;
				// Skipped when the player is already dodging this attack.
				case "BeginStrangleHold":
					if (owner.skirmishData.defenseData.responseType != AttackResponseType.DODGE) {
						if (owner.OnStrangleHoldStartEvent != null) {
							owner.OnStrangleHoldStartEvent();
						}
						owner.StartTechnique(owner.GetTechniqueFromTarget(LWItemTechniqueTags.Stranglehold_Defense));
					}
					break;
				case "BeginCryDefense":
					StartTechnique (owner.GetTechniqueFromTarget (LWItemTechniqueTags.Cry_Attack));
					break;
				case "BeginMindBlastDefense":
					// A player who owns the Mind Blast Kai technique answers with Mind Shield,
					// restoring environment color and hiding the secondary weapon; others use the
					// plain Mind Blast defense.
					if (owner.playerState.HasKaiTechnique(LWItemTechniqueTags.Mind_Blast)) {
						owner.lonewolfFx.RestoreEnvironmentColor(0.5f);
						owner.HideSecondaryWeapon();
						StartTechnique (owner.GetTechniqueFromTarget (LWItemTechniqueTags.Mind_Shield));
					}
					else {
						StartTechnique (owner.GetTechniqueFromTarget (LWItemTechniqueTags.Mind_Blast_Defense));
					}
					break;
				case "BeginMindBlastDamage":
					// Needs the current technique to have at least one child technique.
					StartTechnique (owner.currentTechnique.ChildTechniques[0]);					
					break;
				case "BeginDrainDefense":
					StartTechnique (owner.GetTechniqueFromTarget (LWItemTechniqueTags.Drain_Defense));
					break;
				case "BeginSilenceDefense":
					owner.ApplyDebuff (BuffId.SILENCE, true);
					StartTechnique(owner.GetTechniqueFromTarget(LWItemTechniqueTags.Silence_Defense));
					break;
				case "LockTarget":
					// If no enemy is attacking, the current target is kept and only the facing is
					// snapped.
					if (LWArenaManager.combatManager.GetAttackingEnemy() != null) {
						owner.Target = LWArenaManager.combatManager.GetAttackingEnemy();
					}
					
					owner.ForceLookAtTargetDirection();
					break;
				case "ReleaseTarget":
					owner.Target = owner.SelectedTarget;
					
					owner.ForceLookAtTargetDirection();
					break;
				// Picks the DOOM_WOLF enemy with the highest health above 0; if none qualifies,
				// wolf stays null and is still notified and targeted. Finishing and orientation
				// are locked, the next QTE is suppressed and a forced, non-heavy attack is sent to
				// the wolf. DoomWolfProtectionEnd clears these three flags.
				case "InvokeWolfProtection":
				{
					List<LWFighter> enemies = LWArenaManager.combatManager.GetAllEnemies();
					float max = 0f;
					LWFighter wolf = null;
					foreach (LWFighter enemy in enemies) {
						if (enemy.GetType() == EnemyType.DOOM_WOLF && enemy.GetHealth().Value > max) {
							max = enemy.GetHealth().Value;
							wolf = enemy;
						}
					}
					
					owner.finishingBlocked = true;
					LWArenaManager.combatManager.NotifyFighter(wolf, "Protect");
					
					owner.Target = wolf;
					
					owner.lockOrientationOnAttack = true;
					
					AttackData attackData = owner.CreateAttackData(1f, false);
					attackData.causeHeavyDamage = false;
					attackData.forceDamage = true;
					owner.activateNextQte = false;
					LWArenaManager.combatManager.NotifyAttackToFighter(owner.Target, attackData);
					break;
				}
				case "DoomWolfProtectionEnd":
					owner.activateNextQte = true;
					owner.finishingBlocked = false;
					owner.lockOrientationOnAttack = false;
				break;
				case "ActivateRandomQTE":
					owner.ActivateImpaleQTE(false);
					break;
				// The impale counter and precision flag restart, and a STUNNED behaviour is
				// removed before the impale technique starts.
				case "GoToImpale":
					owner.impaleQteCounter = 0;
					owner.activateImpalePrecisionQte = false;
					
					if (owner.Behaviour != null && owner.Behaviour.id == BuffId.STUNNED) {
						owner.UnsetBehaviour(owner.Behaviour, true);
					}
					owner.StartTechnique(owner.GetTechniqueFromTarget(LWItemTechniqueTags.Impale_GoTo));
					break;
				case "ImpaleWin":
					owner.StartTechnique(owner.currentTechnique.ChildTechniques[0]);
					break;
				case "BeginBiteGoTo":
					if (owner.skirmishData.defenseData.responseType != AttackResponseType.DODGE) {
						if (owner.OnStrangleHoldStartEvent != null) {
							owner.OnStrangleHoldStartEvent();
						}
						owner.StartTechnique(owner.GetTechniqueFromTarget(LWItemTechniqueTags.Bite_GoTo));
					}
					break;
				case "StartOutro":
					// A wolf attacker receives the outro notice instead of the combat manager flag
					// being set.
					if (!LWArenaManager.combatManager.IsAttackerWolf()) {					
						LWArenaManager.combatManager.playingOutro = true;//this is postponed to the next update
					}
					else {	
						LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetWolf(), "StartOutro");
					}
					break;
				case "StartOutroImmediately":
					LWArenaManager.combatManager.playingOutro = true;//this is postponed to the next update
					owner.StartOutro();
					break;
				case "BlockFinishing":
					owner.finishingBlocked = true;
					break;
			}
		}
		
		/// <summary>
		/// Attack data is copied, defense data replaced and the attacker targeted. Dodge and parry
		/// are tried only when the player has a dodge mod and the technique can be dodged; the
		/// chance halves below half endurance, e.g. mod 0.6 at endurance 0.4 gives 0.3. Dodge is
		/// tried before parry, each with its own roll; ForceDodge or a mod of 1 or more skips the
		/// roll. Otherwise the response is DAMAGE.
		/// </summary>
		public virtual void OnAttackNotification(AttackData attackData) {
			owner.skirmishData.attackData.Copy(attackData);
			owner.skirmishData.defenseData = new DefenseData();
			owner.Target = LWArenaManager.combatManager.GetAttackingEnemy();
			
			if (owner.playerState.DodgeProbabilityMod > 0f && attackData.attackTechnique.DodgeDifficulty != DodgeDifficulty.NO_DODGE) {
				float probability = owner.playerState.DodgeProbabilityMod * (owner.playerState.Endurance.Amount < 0.5f ? 0.5f : 1f);

				if (attackData.attackTechnique.AllowDodge && owner.playerState.GetDodgeTechnique(owner.secondaryWeapon.weaponData) != null && 
				    (owner.Target.ForceDodge() || owner.playerState.DodgeProbabilityMod >= 1f || UnityEngine.Random.value < probability)) {
					OnDodgeResponse();
					
					return;
				}
				
				if (attackData.attackTechnique.AllowParry && owner.playerState.GetParryTechnique(owner.secondaryWeapon.weaponData) != null && 
				    (owner.Target.ForceDodge() || owner.playerState.DodgeProbabilityMod >= 1f || UnityEngine.Random.value < probability)) {					
					OnParryResponse ();
					
					return;
				}
			}
			
			owner.skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
		}
		
		/// <summary>
		/// Acts only after a parry response. A zero QTE duration throws, which avoids dividing by
		/// zero below.
		/// </summary>
		public virtual void OnParryNotification() {
			if (owner.skirmishData.defenseData.responseType == AttackResponseType.PARRY) {
				LWPrecisionQTEDescriptor qteDescriptor = owner.playerState.GetParryQTEDescriptor(owner.skirmishData.attackData.attackTechnique.DodgeDifficulty);
				
				if (qteDescriptor.Seconds == 0f) {
					throw new Exception("Duration in QTE descriptor named \"" + qteDescriptor.name + "\" is zero!");
				}
				
				// The QTE gets 80% of the time left before the attack's QTE ends, as a fraction of
				// the descriptor's duration capped at 1. Example: a 1 s window becomes 0.8 s; with
				// a 1.6 s descriptor the factor is 0.5.
				float time = owner.skirmishData.attackData.endOfQte - owner.skirmishData.attackData.timeOfParryNotification;
				time *= 0.8f;
				float factor = Mathf.Min(time / qteDescriptor.Seconds, 1f);
				
				LWPrecisionQTE qte = LWArenaManager.guiManager.precisionQTE;				
				qte.Setup(qteDescriptor);
				owner.ActivatePrecisionQTE(qte, factor);
			}
		}
	}
	
	/// <summary>
	/// GetSlotOf returns -1 when the selected item is not on the belt, and then nothing is hidden.
	/// The FX hook runs before the object is deactivated.
	/// </summary>
	public void HideBeltItem() {
		int index = playerState.Equipment.Belt.GetSlotOf(selectedBeltItem);
		
		if (index != -1) {
			BeltItemFX bfx = beltItemsObjects[index].GetComponent<BeltItemFX>();
			if (bfx != null) {
				bfx.OnHide();
			}
			
			beltItemsObjects[index].SetActive(false);
		}
	}
	
	public override void VirtPlaySound(string key) {
		PlaySound(key);
	}
	
	/// <summary>
	/// The current technique may play the sound, then the attacking weapon; only if neither handles
	/// the key does the base player sound play.
	/// </summary>
	public void PlaySound(string key) {
		if (currentTechnique != null && currentTechnique.PlaySound(key)) {
			return;
		}
		
		if (attackingWeapon == null || !attackingWeapon.PlaySound(key)) {
			BasePlaySound(key);
		}
	}
	
	/// <summary>
	/// Same routing as PlaySound: technique first, then attacking weapon, then base.
	/// </summary>
	public void StopSound(string key) {
		if (currentTechnique != null && currentTechnique.StopSound(key)) {
			return;
		}
		
		if (attackingWeapon == null || !attackingWeapon.StopSound(key)) {
			BaseStopSound(key);
		}
	}
	
	bool IsDamageableWeapon(LWInteractiveWeapon weapon) {
		return weapon.HasTag(LWInteractiveWeapon.mainWeaponTag) || weapon.HasTag(LWInteractiveWeapon.secondaryWeaponTag);
	}

	/// <summary>
	/// A technique is upgradable only if selectable and held by a main weapon or the Sword of the
	/// Sun.
	/// </summary>
	bool IsUpgradableTechnique(LWItemTechnique technique, LWInteractiveWeapon weapon) {
		return technique.Selectable && (weapon.HasTag(LWInteractiveWeapon.mainWeaponTag) || weapon.HasTag(LWInteractiveWeapon.swordOfTheSunTag));
	}

	bool IsUpgradableWeapon(LWInteractiveWeapon weapon) {
		return weapon.HasTag(LWInteractiveWeapon.mainWeaponTag);
	}
	
	/// <summary>
	/// ShowGui, DisableGui and HideGui are three levels of the same controls, enabled, disabled but
	/// visible, and hidden; each closes the powers wheel with its reason first.
	/// </summary>
	public void ShowGui(string reason) {
		ClosePowersWheel(reason);
		EnableWeapons();
		gui.EnableBelt();
		gui.EnableKai();
	}
	
	void DisableGui(string reason) {
		ClosePowersWheel(reason);
		DisableWeapons();
		gui.DisableBelt();
		gui.DisableKai();
	}

	public void HideGui(string reason) {
		ClosePowersWheel(reason);
		DisableWeapons();
		gui.HideBelt();
		gui.HideKai();
	}
	
	/// <summary>
	/// Closes the wheel without animation and also disables telekinesis objects before hiding the
	/// whole GUI.
	/// </summary>
	void HideAllGui() {
		ClosePowersWheelImmediately();
		DisableTelekinesisObjects();
		DisableWeapons();
		gui.HideAll();
	}
	
	void ShowAllGui() {
		ClosePowersWheel(null);
		EnableWeapons();
		gui.ShowAll();
	}

	/// <summary>
	/// True on every difficulty except Hard; on Hard only while combat is unlocked.
	/// </summary>
	bool LockCombatOnPowersWheelOpened() {
		GameState.DifficultyLevel diff = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;
		return diff != GameState.DifficultyLevel.Hard || (diff == GameState.DifficultyLevel.Hard && LWArenaManager.combatManager.IsCombatUnlocked());
	}
	
	/// <summary>
	/// Heavy hits show the directional QTE tutorial and use the override, or the player's heavy
	/// damage technique if none is given; other hits use the damage technique matched to the
	/// attacker's technique.
	/// </summary>
	void SetDamageTechnique(LWItemTechnique heavyDamageOverride = null) {
		if (skirmishData.attackData.causeHeavyDamage) {
			LWArenaManager.guiManager.ShowTutorialPopup("CombatDirectionalQTE");
			
			if (heavyDamageOverride != null) {
				SetCurrentTechnique(heavyDamageOverride);
			} else {
				SetCurrentTechnique(playerState.HeavyDamageTechnique);
			}
		} else {
			SetCurrentTechnique(playerState.GetDamageTechnique(skirmishData.attackData.attackTechnique));
		}
	}
	
	/// <summary>
	/// Prefers the current technique's own back-in-position technique over the player's default;
	/// currentTechnique must be set.
	/// </summary>
	void SetBackInPositionTechnique() {
		LWItemTechnique bpTechnique;
		
		if (currentTechnique.BackInPositionTechnique != null) {
			bpTechnique = currentTechnique.BackInPositionTechnique;
		} else {
			bpTechnique = playerState.BackInPositionTechnique;
		}
		
		SetCurrentTechnique(bpTechnique);
	}

	/// <summary>
	/// The technique's animations, effects and sound cues are registered on the player before it is
	/// returned, so it can play right away; null is returned unchanged.
	/// </summary>
	public override LWItemTechnique GetTechniqueFromTarget(LWItemTechniqueTags techniqueTag) {
		LWItemTechnique technique = LWArenaManager.combatManager.GetTechniqueFromTarget(this, techniqueTag);
		
		if (technique != null) {
			AddTechniqueAnimations(technique, technique.Loop);
			AddTechniqueGfx(technique);
			AddTechniqueSoundCues(technique);
		}
		
		return technique;
	}
	
	/// <summary>
	/// Same registration as GetTechniqueFromTarget, for a technique looked up on the given fighter.
	/// </summary>
	public override LWItemTechnique GetTechniqueFromFighter(LWFighter fighter, LWItemTechniqueTags techniqueTag) {
		LWItemTechnique technique = LWArenaManager.combatManager.GetTechniqueFromFighter(fighter, techniqueTag);
		
		if (technique != null) {
			AddTechniqueAnimations(technique, technique.Loop);
			AddTechniqueGfx(technique);
			AddTechniqueSoundCues(technique);
		}
		
		return technique;
	}

	/// <summary>
	/// The list is rebuilt on each call: action buttons always, then enemies for two or more foes,
	/// belt below half health, and debuffs when any side has one.
	/// </summary>
	void ShowGeneralTutorial() {
		tutorialNames.Clear ();
		
		tutorialNames.Add("CombatActionButtons");
		
		if (LWArenaManager.combatManager.GetAllEnemies().Count >= 2) {
			tutorialNames.Add("CombatEnemies");
		}
		
		if (playerState.Health.Amount < 0.5f) {
			tutorialNames.Add("CombatBelt");
		}
		
		if (playerState.ActiveDebuffs.Count > 0 || playerState.Behaviour != null || LWArenaManager.combatManager.EnemiesHaveActiveDebuffs()) {
			tutorialNames.Add("CombatDebuff");
		}
		
		LWArenaManager.guiManager.ShowTutorialPopup(tutorialNames);
	}
	
	/// <summary>
	/// Snaps by copying the desired point into the eased one, skipping the lerp in OnUpdate.
	/// </summary>
	void ForceLookAtTargetDirection() {
		lookAtDir = desiredLookAtDir;
		transform.LookAt(lookAtDir);
	}

	void ForceLookAtTargetFromTimeLine() {
		ForceLookAtTarget();
	}
	
	public override void ForceLookAtTarget() {
		Target = SelectedTarget;
		ForceLookAtTargetDirection();
	}

	public override void ForceLookAtFighter(LWFighter fighter) {
		Target = fighter;
		ForceLookAtTargetDirection();
	}

	/// <summary>
	/// Faces the enemy spawn point at index 0.
	/// </summary>
	public virtual void ForceLookAtMiddleEnemy() {
		desiredLookAtDir = LWArenaManager.combatManager.GetEnemySpawnPoint(0).position;
		ForceLookAtTargetDirection();
	}

	void StopFreezingEffect() {
		lonewolfFx.StopFreezeEffect();
	}
	
	/// <summary>
	/// Order: win, face spawn point 0, disable the wolf, then tell the enemy at index 0 to start
	/// its outro.
	/// </summary>
	void StartOutro() {
		OnWin();
		ForceLookAtMiddleEnemy();
		LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetWolf(), "Disable");
		LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetEnemyAtIndex(0), "StartOutro");
	}
	
	/// <summary>
	/// Unsubscribes itself, so it runs only once per camera activation after a belt action.
	/// </summary>
	void ShowMainWeaponAfterBeltAction() {
		ShowMainWeapon();
		LWArenaManager.cameraManager.ActivatePlayerCameraEvent -= ShowMainWeaponAfterBeltAction;
	}
	
	/// <summary>
	/// The effect name comes from the first gfx descriptor of the PETRIFIED buff; its PetrifyFx
	/// child is shown before the effect is activated.
	/// </summary>
	void CryDefenseStart() {
		lonewolfFx.StartFreezeEffect();
		string effect = GetBuffByType (BuffId.PETRIFIED).gfxDescriptors[0].gfx;
		GetGfx(effect).GetComponentInChildren<PetrifyFx>().Show();
		ActivateGfx (effect);
	}
	
	/// <summary>
	/// Adds the cry defense modifiers under their set name, restarts the Kai updater so they take
	/// effect, pulses the Kai bar and moves to the first child technique.
	/// </summary>
	void CryDefenseEnd() {
		playerState.ModifierManager.AddModifierSet(playerState.CryDefenseModifierSet.name, playerState.CryDefenseModifierSet);
		kaiUpdater.Restart ();
		gui.kaiBar.SetPulseState(true);
		StartTechnique(currentTechnique.ChildTechniques[0]);
	}
	
	/// <summary>
	/// The descriptor is cast with as, so a descriptor that is not a charge one reaches Setup as
	/// null.
	/// </summary>
	void CryDefenseIdleStart() {
		LWChargeQTEDescriptor desc = currentTechnique.QTEDescriptor as LWChargeQTEDescriptor;
		LWChargeQTE qte = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(desc);		
		qte.Setup(desc);
		ActivateChargeQTE(qte, 0f);
	}
	
	void MindBlastDefenseStart() {
		HideSecondaryWeapon();
	}
	
	/// <summary>
	/// Same chain as CryDefenseEnd but with the health updater and health bar.
	/// </summary>
	void MindBlastDefenseEnd() {
		playerState.ModifierManager.AddModifierSet(playerState.MindBlastDefenseModifierSet.name, playerState.MindBlastDefenseModifierSet);
		healthUpdater.Restart ();
		gui.healthBar.SetPulseState(true);
		StartTechnique(currentTechnique.ChildTechniques[0]);
	}
	
	void MindBlastDefenseIdleStart() {
		// Subscribed here, so the secondary weapon hidden in MindBlastDefenseStart is shown again
		// if the player dies; it is added again on each call.
		OnDeathEvent += ShowSecondaryWeapon;
		
		LWChargeQTEDescriptor desc = currentTechnique.QTEDescriptor as LWChargeQTEDescriptor;
		LWChargeQTE qte = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(desc);		
		qte.Setup(desc);
		ActivateChargeQTE(qte, 0f);
	}
	
	void GoToDrainEnd() {
		StartTechnique(GetTechniqueFromTarget(LWItemTechniqueTags.Drain_Defense).ChildTechniques[0]);	

		// DisableDrainFx removes itself from the death event when it runs.
		OnDeathEvent += DisableDrainFx;
	}
	
	void DisableDrainFx() {
		string drainEffect = GetTechniqueFromTarget(LWItemTechniqueTags.Drain_Defense).GfxDescs[0].gfx;
		GetGfx(drainEffect).GetComponentInChildren<StartColorFaderFx>().FadeOut();
		StopLoopingGfx(drainEffect); 
		OnDeathEvent -= DisableDrainFx;
	}
	
	/// <summary>
	/// Drain modifiers go on both sides and both health updaters restart. The QTE length is the
	/// target health's InvValue plus one second of refill, divided by the refill rate: InvValue 40
	/// and refill 10 give 5 seconds. The refill rate must not be 0.
	/// </summary>
	void DrainDefenseIdleStart() {
		playerState.ModifierManager.AddModifierSet(playerState.DrainDefenseModifierSet.name, playerState.DrainDefenseModifierSet);
		healthUpdater.Restart ();
		gui.healthBar.SetPulseState(true);
		gui.enemyHealthBar.SetPulseState(true);
		Target.AddModifierSet(playerState.DrainAttackModifierSet.name, playerState.DrainAttackModifierSet);
		Target.healthUpdater.Restart ();
		
		LWChargeQTEDescriptor desc = currentTechnique.QTEDescriptor as LWChargeQTEDescriptor;
		float refillPerSecond = playerState.DrainAttackModifierSet.GetModifier(LWTargetAttribute.HEALTH_REFILL_POINTS_PER_SECOND).value;
		LWChargeQTE qte = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(desc);		
		qte.Setup(desc);
		qte.Seconds = (Target.GetHealth().InvValue + refillPerSecond) / refillPerSecond;
		ActivateChargeQTE(qte, 0f);
	}
	
	/// <summary>
	/// While the drain break runs, sounds route through the main weapon; DrainBreakEnd clears it.
	/// </summary>
	void DrainBreakStart() {
		attackingWeapon = mainWeapon;
	}
	
	void DrainBreakEnd() {
		attackingWeapon = null;
		FinishTechnique();
	}

	void GoToStrangleHoldStart () {
		attackingWeapon = mainWeapon;
	}

	void GoToStrangleHoldEnd () {
		playerState.ModifierManager.AddModifierSet(playerState.StrangleHoldModifierSet.name, playerState.StrangleHoldModifierSet);
		healthUpdater.Restart ();
		gui.healthBar.SetPulseState(true);
		StartTechnique(currentTechnique.ChildTechniques[0]);
	}

	void StrangleHoldDefenseStart () {
		LWChargeQTEDescriptor desc = currentTechnique.QTEDescriptor as LWChargeQTEDescriptor;
		LWChargeQTE qte = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(desc);
		qte.Setup(desc);
		ActivateChargeQTE(qte, 0f);
	}

	/// <summary>
	/// Enters DAMAGE through StateTransition instead of an exception, with the heavy-damage flag
	/// set so SetDamageTechnique takes the heavy path.
	/// </summary>
	void StrangleHoldGetPushedEnd() {
		SetCurrentTechnique (GetTechniqueFromTarget (LWItemTechniqueTags.Heavy_Damage_After_Clash));
		skirmishData.attackData.causeHeavyDamage = true;
		StateTransition(DAMAGE);
	}

	void MindBlastDamageEnter() {
		ShowSecondaryWeapon();
		ActivateGfx (currentTechnique.GfxDescs[0].gfx);
		lonewolfFx.RestoreEnvironmentColor(0.5f);
	}

	void FrozenQTELoseEnd() {
		ApplyDebuff (BuffId.PETRIFIED, true);
		FinishTechnique();
	}

	void EndMindShield() {
		ShowSecondaryWeapon ();
		ShowBuff (BuffId.MINDBLAST, true);
		FinishTechnique();
	}
			
	/// <summary>
	/// Same chain as GoToStrangleHoldEnd, using the impale modifiers.
	/// </summary>
	void ImpaleGoToEnd() {
		playerState.ModifierManager.AddModifierSet(playerState.ImpaleModifierSet.name, playerState.ImpaleModifierSet);
		healthUpdater.Restart ();
		gui.healthBar.SetPulseState(true);
		StartTechnique(currentTechnique.ChildTechniques[0]);
	}
	
	void BiteGoToEnd() {
		// The bite reuses the strangle hold modifier set.
		playerState.ModifierManager.AddModifierSet(playerState.StrangleHoldModifierSet.name, playerState.StrangleHoldModifierSet);
		healthUpdater.Restart ();
		gui.healthBar.SetPulseState(true);
		StartTechnique(currentTechnique.ChildTechniques[0]);
	}
	
	void StartBiteIdle() {
		LWChargeQTEDescriptor desc = currentTechnique.QTEDescriptor as LWChargeQTEDescriptor;
		LWChargeQTE qte = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(desc);
		qte.Setup(desc);
		ActivateChargeQTE(qte, 0f);
		ActivateGfx (currentTechnique.GfxDescs[0].gfx);
	}
	
	/// <summary>
	/// Tells the target the impale was won, then returns the player to position.
	/// </summary>
	void OnImpaleHealthFinished() {
		LWArenaManager.combatManager.NotifyTarget(this, "ImpaleWin");
		StartTechnique(currentTechnique.BackInPositionTechnique);
	}
	
	/// <summary>
	/// Flash in is full white over 0.5 s; flash out fades alpha to 0 over 1 s. The timed variants
	/// take the duration as a parameter.
	/// </summary>
	public void TurnFullScreenFlashOn() {		
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 1f), 0.5f);
	}
	
	public void TurnFullScreenFlashOff() {
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 0f), 1f);
	}
	
	public void TurnFullScreenFlashOnTimed(float seconds) {
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 1f), seconds);
	}
	
	public void TurnFullScreenFlashOffTimed(float seconds) {
		LWArenaManager.guiManager.flashSprite.FadeToColor(new Color(1f, 1f, 1f, 0f), seconds);
	}
}
