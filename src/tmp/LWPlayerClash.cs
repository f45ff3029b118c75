/*
 * Runs the player's side of a clash of blades as a small sub-state machine. OnEnter picks an
 * approach technique. OnUpdate then moves through the clash loop, the push and the counter-attack
 * QTE, each step waiting for the current technique's animation to finish. Callbacks for stagger,
 * push, counter attack and failed counter either jump to another phase or leave by throwing
 * LWChangeStateException. Each phase expects the next technique at ChildTechniques[0] of the
 * current one. The loop sound and gfx started when entering CLASH_IDLE are stopped again by the
 * stagger and push handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using LWGUI;

public partial class LWPlayer
{
	private partial class Clash : LWPlayerState
	{
		
		public override void OnEnter()
		{
     		Log.LogInfo("PLAYER: enter CLASH");
			// OnUpdate stays in TO_CLASH until the approach technique's animation completes.
			state = ClashState.TO_CLASH;
			LWArenaManager.combatManager.NotifyTarget(owner, "GoToClash");
			// A technique the target supplies for this transition takes priority, and the player
			// state's default is used only when the target returns null.
			if(owner.GetPreviousState() == owner.IDLE) {
				LWItemTechnique technique = owner.GetTechniqueFromTarget(LWItemTechniqueTags.Idle_to_Clash);
				if(technique == null) {
	   				technique = owner.playerState.IdleToClashTechnique;
	   			}
				owner.SetCurrentTechnique(technique);
			}
			else {
				LWItemTechnique technique = owner.GetTechniqueFromTarget(LWItemTechniqueTags.Attack_To_Clash);
				if(technique == null) {
	   				technique = owner.playerState.AttackToClashTechnique;
	   			}
				owner.SetCurrentTechnique(technique);
			}
			// Applied after both branches, so whichever technique was set plays.
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		public override void OnStagger()
		{
			// Safety
			owner.StopSound("sfx_clash_of_blades_loop");
			// Index 0 is the gfx that OnUpdate activated when entering CLASH_IDLE, and it is only
			// touched when the technique has any gfx descriptors.
			if(owner.currentTechnique.GfxDescs.Length > 0) {
				owner.StopLoopingGfx(owner.currentTechnique.GfxDescs[0].gfx);
			}
			
			LWItemTechnique technique = owner.GetTechniqueFromTarget(LWItemTechniqueTags.Get_Pushed);
			if(technique == null) {
   				technique = owner.playerState.GetPushedTechnique;
   			}
			owner.SetCurrentTechnique(technique);
			
			// Throwing leaves Clash immediately, carrying the next state, so nothing after this
			// line runs.
			throw new LWChangeStateException(owner.STAGGER);
		}
		
		public override void OnPushAfterClash()
		{
			// Safety
			owner.StopSound("sfx_clash_of_blades_loop");
			if(owner.currentTechnique.GfxDescs.Length > 0) {
				owner.StopLoopingGfx(owner.currentTechnique.GfxDescs[0].gfx);
			}
			
			state = ClashState.PUSH;
			// Moves from the clash loop to its first child, the push technique, which OnUpdate
			// watches in PUSH.
			owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
			owner.ApplyTechnique(owner.currentTechnique);
			
			// Activate first Counter Attack QTE
			List<string> tutorialList = new List<string>();
			tutorialList.Add("CombatPrecisionQTE");
			
			LWItemTechnique counterAttackTechnique = owner.playerState.GetCounterAttackFromClashTechnique(owner.mainWeapon.weaponData);
			if(owner.IsHealthConsumingTechnique(counterAttackTechnique)) {
				tutorialList.Add("CombatSacrificeQTE");
			}
			
			// Show tutorial
			LWArenaManager.guiManager.ShowTutorialPopup(tutorialList);
			
		}
		
		public override void OnCounterAttack(float successPercentage, bool qteSuccess)
		{
			// Counted on every counter attack from a clash, whether or not the QTE succeeded.
			Achievements.IncreaseTotalClashOfBlades();
			
			owner.attackingWeapon = owner.mainWeapon;
			LWItemTechnique technique = owner.GetTechniqueFromTarget(LWItemTechniqueTags.Clash_Counter_Attack);
			if(technique == null) {
				technique = owner.playerState.GetCounterAttackFromClashTechnique(owner.mainWeapon.weaponData);
			}
			owner.SetCurrentTechnique(technique);
			// CounterAttack.OnEnter applies currentTechnique, so it must be set before the throw.
			owner.NotifyAttack(successPercentage, qteSuccess);
			
			throw new LWChangeStateException(owner.COUNTER_ATTACK);
		}
		
		public override void OnCounterAttackFailed()
		{
			// OnUpdate unlocks combat and returns to IDLE once this back-in-position technique
			// completes.
			state = ClashState.BACK_IN_POSITION;
			owner.SetBackInPositionTechnique();
			owner.ApplyTechnique(owner.currentTechnique);
			
		}
		
		public override bool AcceptLockRequest(LWFighter unlocker)
		{
			// Returns false only when the request comes from the player itself.
			return unlocker != owner; // this assumes that the target of the clash will unlock first
		}
		
		/// <summary>
		/// Damage is ignored for the whole clash.
		/// </summary>
		public override void OnDamage(float damagePoints) {}
	
		public override void OnUpdate()
		{
			base.OnUpdate();
			switch(state) {
			case ClashState.TO_CLASH:
				if(owner.CurrentTechniqueComplete()) {
					state = ClashState.CLASH_IDLE;
					owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
					owner.ApplyTechnique(owner.currentTechnique);
					owner.PlaySound("sfx_clash_of_blades_loop");
					if(owner.currentTechnique.GfxDescs.Length > 0) {
						owner.ActivateGfx(owner.currentTechnique.GfxDescs[0].gfx);
					}
					
					// The QTE difficulty comes from the target, and the charge QTE starts with 0
					// as its second argument.
					LWChargeQTEDescriptor QTEDescriptor = owner.playerState.GetClashQTEDescriptor(owner.Target.GetClashDifficulty());
					LWChargeQTE chargeQTE = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(QTEDescriptor);
					chargeQTE.Setup(QTEDescriptor, false);
					owner.ActivateChargeQTE(chargeQTE, 0);
				}
				break;
			case ClashState.CLASH_IDLE:
				// Waits here until OnPushAfterClash or OnStagger is called.
				break;
			case ClashState.PUSH:
			
				if(owner.CurrentTechniqueComplete()) {
					state = ClashState.EXECUTING_COUNTER_ATTACK_QTE;
					owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
					owner.ApplyTechnique(owner.currentTechnique);
					
		        	// Activate first Counter Attack QTE
		        	LWItemTechnique counterAttackTechnique = owner.playerState.GetCounterAttackFromClashTechnique(owner.mainWeapon.weaponData);
		        	// Scales the QTE to the animation time left, capped at 1: 1.5 s remaining with
		        	// a 3 s descriptor gives 0.5, and 4 s remaining gives 1.
		        	float timeRatio = owner.animationSequence.RemainingTime()/owner.playerState.CounterAttackQTEDescriptor.Seconds;
		        	float sizeFactor = Mathf.Min(timeRatio, 1.0f);
		        	
		        	LWPrecisionQTE precisionQTE = LWArenaManager.guiManager.precisionQTE;
		        	precisionQTE.Setup(owner.playerState.CounterAttackQTEDescriptor, owner.IsHealthConsumingTechnique(counterAttackTechnique));
		        	
		        	owner.ActivatePrecisionQTE(precisionQTE, sizeFactor);
				}
				break;
			case ClashState.EXECUTING_COUNTER_ATTACK_QTE:
				break;
			case ClashState.BACK_IN_POSITION:
				if(owner.CurrentTechniqueComplete()) {
					// Unlocked before the throw, since nothing after it runs.
					LWArenaManager.combatManager.Unlock(owner);
					
					throw new LWChangeStateException(owner.IDLE);
				}
				break;
			}
		}
		
		enum ClashState
		{
			TO_CLASH,
			CLASH_IDLE,
			PUSH,
			EXECUTING_COUNTER_ATTACK_QTE,
			BACK_IN_POSITION
		};
	}
	
}
