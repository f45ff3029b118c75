/*
 * Holds two defending states. Defense is the stance: from IDLE it plays an intro under a combat
 * lock, otherwise it goes straight to DEFENSE. It adds a modifier set and sets
 * isInDefensiveStance, undoing both on exit. Each attack notification is classified as dodge,
 * parry or damage in skirmishData.defenseData, and the later dodge, parry or damage callback acts
 * on that choice. Parry plays a parry with the secondary weapon, reduces damage by armor, and
 * unlocks to IDLE when finished.
 */
using System;
using UnityEngine;
using LWGUI;

public partial class LWPlayer
{
	private class Parry : LWPlayerState
	{
		/// <summary>
		/// Counts hits taken in this parry, so a multiple-knife attack can wait for its third hit.
		/// </summary>
		private int numDamagesTaken;
		
		public override void OnEnter()
		{
     		Log.LogInfo("PLAYER: enter PARRY");
			numDamagesTaken = 0;
			owner.attackingWeapon = owner.secondaryWeapon;
			// The parry technique depends on the equipped secondary weapon and the incoming attack
			// technique.
			owner.SetCurrentTechnique(owner.playerState.GetParryTechnique(owner.playerState.Equipment.SecondaryWeapon, owner.skirmishData.attackData.attackTechnique));
			owner.ApplyTechnique(owner.currentTechnique, true);
		}
		
		public Parry(LWPlayer owner) : base(owner)
		{
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if(owner.CurrentTechniqueComplete())
			{
				// An ordinary attack leaves as soon as the technique completes. A multiple-knife
				// attack stays until three hits are counted, so after two it keeps checking each
				// frame.
				if(!owner.skirmishData.attackData.attackTechnique.HasTag(LWItemTechniqueTags.DarkLoneWolf_Multiple_Knife) || numDamagesTaken == 3)
				{
					LWArenaManager.combatManager.Unlock(owner);
					throw new LWChangeStateException(owner.IDLE);
				}
			}
		}
		
		public override void OnDamage(float damagePoints)
		{
			++numDamagesTaken;
		
          // A shield parry sound plays from the attacking enemy, and any other parry sound plays
          // from the player.
          if(owner.secondaryWeapon.weaponData.HasTag(ItemTag.Shield)) {

            LWArenaManager.combatManager.GetAttackingEnemy().VirtPlaySound("sfx_weapon_parry");
          }
          else {
            owner.PlaySound("sfx_lonewolf_weapon_parry");
          }

			ApplyDamage(damagePoints);
			
			// With PostponeDeath the player stays in Parry even at zero health.
			if(owner.IsDead() && !owner.skirmishData.attackData.attackTechnique.PostponeDeath) {
				throw new LWChangeStateException(owner.DEATH);
			}
			
			owner.gfxManager.ExecuteGfx("sparks_oneshot_fx", owner.secondaryWeapon.parryGfxLocator);
			
			// Notify parry is being hit
			if(owner.OnDamageEvent != null) {
				owner.OnDamageEvent();
			}
		}
			
		public override void OnAttackNotification(AttackData attackData)
		{
			// defenseData is replaced for each attack, so no earlier response carries over.
			owner.skirmishData.attackData.Copy(attackData);
			owner.skirmishData.defenseData = new DefenseData();
			// This clears the flag on the incoming object after the copy; ComputeDamageTaken
			// clears it on the stored copy.
			attackData.isCritic = false;
			owner.skirmishData.defenseData.damagePointsTaken = ComputeDamageTaken(attackData.damagePoints);
			// The attack is mortal when health minus damage is 0 or less, so health 10 with damage
			// 10 counts as mortal.
			owner.skirmishData.defenseData.isMortalAttack = owner.playerState.Health.Value - owner.skirmishData.defenseData.damagePointsTaken <= 0.0f;
			owner.skirmishData.defenseData.responseType = AttackResponseType.PARRY;
			
		}
		
		public override void OnParryNotification()
		{
			// Each parry notification restarts the parry technique from the beginning.
			owner.animationSequence.Stop(true);
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		protected override float ComputeDamageTaken(float damagePoints)
		{
			owner.skirmishData.attackData.isCritic = false;
			LWWeapon secondaryWeaponData = owner.secondaryWeapon.weaponData;
			// Worked example: player mod 0.2 plus shield 0.5 at durability factor 1 gives 0.7, so
			// 20 damage becomes 6. Without a shield, the main weapon's mod is added as well. The
			// result is clamped to 0..1, and damage never drops below 1.
			float armorMod = owner.playerState.ArmorModAmount + secondaryWeaponData.ArmorAmountMod*secondaryWeaponData.GetDurabilityFactor();
			if (!owner.secondaryWeapon.weaponData.HasTag(ItemTag.Shield)) {
				armorMod += owner.mainWeapon.weaponData.ArmorAmountMod*owner.mainWeapon.weaponData.GetDurabilityFactor();
			}
			armorMod = Mathf.Clamp(armorMod, 0.0f, 1.0f);
			return Math.Max(1, damagePoints * (1 - armorMod));
		}

		public override bool AcceptLockRequest(LWFighter unlocker)
		{
			return unlocker != owner;
		}

		public override void OnExit()
		{
			owner.UnsetMainWeapon();
		}
		
	}
	
	private class Defense : LWPlayerState
	{
		
		public override void OnEnter()
		{
      LWModifierManager modifierManager = owner.playerState.ModifierManager;
   		// The set is registered under its own name, which OnExit uses to remove it.
   		modifierManager.AddModifierSet(owner.playerState.WeaponDefenseModifierSet.name, owner.playerState.WeaponDefenseModifierSet);
      
			owner.isInDefensiveStance = true;
			
			if(owner.OnDefenseEnter != null) {
				owner.OnDefenseEnter();
			}
			
			// Only entry from IDLE plays the intro; any other entry goes straight into DEFENSE
			// with defenseTechnique.
			if(owner.GetPreviousState() == owner.IDLE) {
				Achievements.IncreaseTotalDefensiveStances();

				state = DefenseState.INTRO;
				
				owner.tacticalTime.Decrease(owner.tacticalTime.CurrentPercentage);
				// OnUpdate unlocks this when the intro technique completes.
				LWArenaManager.combatManager.Lock(owner);
			}
			else {
       			owner.DisableGui("defense");
				
				// Set Target
				if(owner.selectedTarget != owner.target) {
					owner.Target = owner.selectedTarget; // placeholder for "planted" logic
					owner.SelectedTarget = owner.selectedTarget;
				}
				
				// Go straight to second state
				state = DefenseState.DEFENSE;
				owner.SetCurrentTechnique(owner.defenseTechnique);
				
				owner.attackingWeapon = owner.secondaryWeapon;
			}
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		public Defense(LWPlayer owner) : base(owner)
		{
		}

		public override void OnAttackNotification(AttackData attackData)
		{
			owner.skirmishData.attackData.Copy(attackData);
			owner.skirmishData.defenseData = new DefenseData();
			owner.Target = LWArenaManager.combatManager.GetAttackingEnemy();

			// With a shield, any dodgeable attack becomes a dodge.
			if(attackData.attackTechnique.AllowDodge) 
			{
				// Shield Dodge
				if(owner.secondaryWeapon.weaponData.HasTag(ItemTag.Shield)) {
					owner.skirmishData.defenseData.responseType = AttackResponseType.DODGE;
					
					// Show Dodge tutorial
					LWArenaManager.guiManager.ShowTutorialPopup("CombatDirectionalQTE");
					return;
				}
				
				// Normal Dodge
				// Compute dodge possibility
				float dodgeMod = owner.playerState.DodgeProbabilityMod * (owner.playerState.Endurance.Amount < 0.5f ? 0.5f : 1.0f);
				if(attackData.attackTechnique.AllowDodge && owner.playerState.GetDodgeTechnique(owner.secondaryWeapon.weaponData) != null) {
					if(owner.Target.ForceDodge() || owner.playerState.DodgeProbabilityMod >= 1.0f || UnityEngine.Random.value < dodgeMod) {
						owner.skirmishData.defenseData.responseType = AttackResponseType.DODGE;
						// Show Dodge tutorial
						LWArenaManager.guiManager.ShowTutorialPopup("CombatDirectionalQTE");
						return;
					}
				}
			}	
			
			// When no dodge is chosen, the response is parry if the attack allows it and damage
			// otherwise.
			if(attackData.attackTechnique.AllowParry) {
				owner.skirmishData.defenseData.responseType = AttackResponseType.PARRY;
			}
			else {
				owner.skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
			}
		}
		
		public override void OnDodgeNotification()
		{
			if(owner.skirmishData.defenseData.responseType == AttackResponseType.DODGE) {
				LWSwipeQTEDescriptor QTEDescriptor = owner.playerState.GetDefenseQTEDescriptor(owner.skirmishData.attackData.attackTechnique.DodgeDifficulty);
				
				// The QTE gets 80% of the time between the dodge notification and the QTE end. A
				// 1.0 s gap gives 0.8 s, passed as 0.4 against a 2 s descriptor.
				float durationTimeSec = owner.skirmishData.attackData.endOfQte - owner.skirmishData.attackData.timeOfDodgeNotification;
				durationTimeSec *= 0.8f;
				
				LWSwipeQTE swipeQTE = LWArenaManager.guiManager.swipeQTE;
				swipeQTE.Setup(QTEDescriptor, false);
				
				// Flip if QTE descriptor allows it
				if(QTEDescriptor.CanBeFlipped && owner.ShouldDirectionalQTEBeFlipped()) {
					swipeQTE.FlipHorizontally();
				}
				
				owner.ActivateSwipeQTE(swipeQTE, durationTimeSec/QTEDescriptor.Seconds);
			}
		}

		public override void OnParryNotification()
		{
			// Moves to PARRY only when OnAttackNotification chose a parry.
			if(owner.skirmishData.defenseData.responseType == AttackResponseType.PARRY) {
				throw new LWChangeStateException(owner.PARRY);
			}
		}

		public override void OnDamage(float damagePoints)
		{
			owner.SetDamageTechnique(null);
			
			ApplyDamage(damagePoints);
			
			if(owner.IsDead() && !owner.skirmishData.attackData.attackTechnique.PostponeDeath) {
				throw new LWChangeStateException(owner.DEATH);
			}
			
			if(owner.OnDamageEvent != null) {
				owner.OnDamageEvent();
			}
			
          // Reset to DAMAGE state to allow action refresh after chaining
			throw new LWChangeStateException(owner.DAMAGE);
		}
	
		public override void OnUpdate()
		{
			base.OnUpdate();
			switch(state) {
			case DefenseState.INTRO:
				if(owner.CurrentTechniqueComplete()) {
               		
					state = DefenseState.DEFENSE;
					// Releases the lock taken in OnEnter for the intro.
					LWArenaManager.combatManager.Unlock(owner);
					owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
					owner.ApplyTechnique(owner.currentTechnique);
				}
				break;
			case DefenseState.DEFENSE:
				break;
			}
		}
		
		public override void OnCombatUnlocked(LWFighter unlocker)
		{
			base.OnCombatUnlocked(unlocker);
			// Activate Player Camera
			owner.ActivatePlayerCamera();
		}
	
		public override bool CanFighterDefence()
		{
			return false;
		}
		
		public override void OnTacticalCooldownComplete() {
			// If player lets go of kai focus button, back to idle
			base.OnTacticalCooldownComplete();
			throw new LWChangeStateException(owner.IDLE);
		}
	
		enum DefenseState
		{
			INTRO,
			DEFENSE
		}
		
		DefenseState state;
		
		public override void OnExit()
		{
			owner.playerState.ModifierManager.RemoveModifierSet(owner.playerState.WeaponDefenseModifierSet.name);
			owner.UnsetMainWeapon();
			owner.isInDefensiveStance = false;
			if(owner.OnDefenseExit != null) {
				owner.OnDefenseExit();
			}
		}

		public override void OnKaiButtonPressed()
		{
			// This throws a plain Exception, not LWChangeStateException.
			throw new Exception("OnKaiButtonPressed received by DEFENSE state");
		}
		
	}
	
}
