/*
 * Handles the player's dodge. OnEnter shows tutorials and plays the dodge technique. When that
 * finishes, an attack that allows counter attacks gets the child technique and a precision QTE. A
 * QTE success throws to COUNTER_ATTACK. A failure, or an attack with no counter allowed, plays
 * back-in-position and then returns to the previous state.
 */
using UnityEngine;
using System.Collections.Generic;
using LWGUI;

public partial class LWPlayer
{
	private class Dodge : LWPlayerState
	{
		
		public override void OnEnter()
		{
     		Log.LogInfo("PLAYER: enter DODGE");
			
     		// Show Dodge tutorial
     		List<string> tutorialList = new List<string>();
			tutorialList.Add("CombatPrecisionQTE");
			
			// The tutorial and QTE setup use the one-argument lookup, while OnCounterAttack also
			// passes the enemy's attack technique.
			LWItemTechnique counterAttackTechnique = owner.playerState.GetCounterAttackFromDodgeTechnique(owner.mainWeapon.weaponData);
			if(owner.IsHealthConsumingTechnique(counterAttackTechnique)) {
				tutorialList.Add("CombatSacrificeQTE");
			}
			
			// Show tutorial
			LWArenaManager.guiManager.ShowTutorialPopup(tutorialList);
			
     		state = DodgeState.DODGE;
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		public Dodge(LWPlayer owner) : base(owner)
		{
		}
		
		public override void OnCounterAttack(float successPercentage, bool qteSuccess)
		{
			owner.attackingWeapon = owner.mainWeapon;
			owner.SetCurrentTechnique(owner.playerState.GetCounterAttackFromDodgeTechnique(owner.attackingWeapon.weaponData, owner.skirmishData.attackData.attackTechnique));
			owner.NotifyAttack(successPercentage, qteSuccess);
			
			throw new LWChangeStateException(owner.COUNTER_ATTACK);
		}
		
		public override void OnCounterAttackFailed()
		{
			this.state = DodgeState.BACK_IN_POSITION;
			owner.SetBackInPositionTechnique();
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		/// <summary>
		/// Damage is ignored during the dodge.
		/// </summary>
		public override void OnDamage(float damagePoints){}
	
		public override void OnUpdate()
		{
			base.OnUpdate();
			switch(state) {
			case DodgeState.DODGE:
				if(owner.CurrentTechniqueComplete()) {
					state = DodgeState.DODGE_EXECUTING_QTE;
					owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
					if (owner.skirmishData.attackData.attackTechnique.AllowCounterAttack) {
						owner.ApplyTechnique(owner.currentTechnique);
			        	// Activate first Counter Attack QTE
			        	LWItemTechnique counterAttackTechnique = owner.playerState.GetCounterAttackFromDodgeTechnique(owner.mainWeapon.weaponData);
			        	// Scaled as in a clash: 2 s of animation left against a 4 s descriptor
			        	// gives 0.5, capped at 1.
			        	float timeRatio = owner.animationSequence.RemainingTime()/owner.playerState.CounterAttackQTEDescriptor.Seconds;
			        	float sizeFactor = Mathf.Min(timeRatio, 1.0f);
			        	
			        	LWPrecisionQTE precisionQTE = LWArenaManager.guiManager.precisionQTE;
			        	precisionQTE.Setup(owner.playerState.CounterAttackQTEDescriptor, owner.IsHealthConsumingTechnique(counterAttackTechnique));
			        	
			        	owner.ActivatePrecisionQTE(precisionQTE, sizeFactor);
					}
					else {
						// With no counter attack allowed, this takes the same path as a failed QTE
						// and also tells the target.
						OnCounterAttackFailed();
						LWArenaManager.combatManager.NotifyTarget(owner, "CounterAttackFailed");
					}
				}
				break;
			case DodgeState.DODGE_EXECUTING_QTE:
				break;
			case DodgeState.BACK_IN_POSITION:
				if(owner.CurrentTechniqueComplete()) {
					// When returning to Sixth Sense, combat stays locked.
					if (owner.GetPreviousState() != owner.SIXTH_SENSE) {
						LWArenaManager.combatManager.Unlock(owner);
					}
					throw new LWChangeStateException(owner.GetPreviousState());
				}
				break;
			}
		}
		
		public override bool AcceptLockRequest(LWFighter unlocker)
		{
			return unlocker != owner; // this assumes that the target of the dodge will unlock first
		}
		
		enum DodgeState
		{
			DODGE,
			DODGE_EXECUTING_QTE,
			BACK_IN_POSITION
		};
		
		DodgeState state;
	}
	
}
