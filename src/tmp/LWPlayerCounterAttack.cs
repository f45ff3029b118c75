/*
 * Plays the counter attack technique chosen by the state that threw into this one, then an
 * optional back-in-position technique. Exit picks what comes next: death, win, IDLE after a clash,
 * or a return to the state before the previous one. OnExit unsets the main weapon.
 */
using UnityEngine;

public partial class LWPlayer
{
	private class CounterAttack : LWPlayerState
	{
		private enum CounterAttackSubState {
			COUNTER_ATTACK,
			BACK_IN_POSITION
		}
		
		public override void OnEnter()
		{
     		Log.LogInfo("PLAYER: enter COUNTER ATTACK");
			this.state = CounterAttackSubState.COUNTER_ATTACK;
			// currentTechnique was already set by Clash or Dodge before they threw into this
			// state.
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		public CounterAttack(LWPlayer owner) : base(owner) {}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			switch(state) {
			case CounterAttackSubState.COUNTER_ATTACK:
				if(owner.CurrentTechniqueComplete()) 
				{
					// Notify End
					if(owner.OnAttackFinished != null)
					{
						owner.OnAttackFinished.Invoke();
					}
					
					// Next
					if(owner.currentTechnique.BackInPosition) {
						state = CounterAttackSubState.BACK_IN_POSITION;
						owner.SetBackInPositionTechnique();
						// The second argument is true unless the target's defense marks the attack
						// as mortal, and it is always true against a GUNZAR target.
						owner.ApplyTechnique(owner.currentTechnique, !owner.Target.skirmishData.defenseData.isMortalAttack || owner.Target.GetType() == EnemyType.GUNZAR);
					}
					else {
						Exit();
					}
				}
				break;
			case CounterAttackSubState.BACK_IN_POSITION:
				if(owner.CurrentTechniqueComplete()) {
					Exit();
				}
				break;
			}
		}
	
		/// <summary>
		/// Running out of health does not change state here; Exit checks IsDead instead.
		/// </summary>
		public override void OnHealthFinished() {
		}
		
		public override void OnWin() {
			// Don't transit to game over
		}
	
		public override bool AcceptLockRequest(LWFighter unlocker)
		{
			return unlocker != owner;
		}
	
		CounterAttackSubState state;
	
		private void Exit() {
			if(owner.IsDead()) {
				// Check if dead
				throw new LWChangeStateException(owner.DEATH);
			}
			
			if (owner.win) {
				throw new LWChangeStateException(owner.WIN);
			}
			
			// After a clash, the player always unlocks and goes to IDLE.
			if(owner.GetPreviousState() == owner.CLASH) {
				// Unlock and back to idle
				LWArenaManager.combatManager.Unlock(owner);
				throw new LWChangeStateException(owner.IDLE);
			}
			// For a dodge reached from Sixth Sense, combat stays locked and the player crossfades
			// to idle before returning to that state.
			if (owner.GetNextToLastState() != owner.SIXTH_SENSE) {
				LWArenaManager.combatManager.Unlock(owner);
			}
			else {
				owner.CrossFadeToIdle();
			}
			throw new LWChangeStateException(owner.GetNextToLastState());
		}
		
		public override void OnExit()
		{
			owner.UnsetMainWeapon();
		}
			
	}
}
