/*
 * Runs a mind blast. An intro technique plays under a combat lock, then its child runs with a
 * charge QTE. OnMindBlastAttack plays the attack child technique, and when that completes the
 * player unlocks and goes to DEATH or IDLE. OnMindBlastEnd instead tells the target and returns to
 * IDLE early.
 */
using UnityEngine;
using LWGUI;

public partial class LWPlayer
{
	private class MindBlast : LWPlayerState
	{
		public override void OnEnter()
		{
			state = MindBlastState.INTRO;

			LWArenaManager.guiManager.ShowTutorialPopup("CombatChargeQTE");

			owner.ApplyTechnique(owner.currentTechnique);

			LWArenaManager.combatManager.Lock(owner);

			owner.HideStandardEquipment();
			owner.PauseActiveBuffs();
		}

		public override void OnMindBlastEnd() {
			owner.Target.OnNotification("MindBlastEnd", null);

			// Unlock and back to idle
			LWArenaManager.combatManager.Unlock(owner);
			throw new LWChangeStateException(owner.IDLE);
		}

		public override void OnHealthFinished() {
		}

		public override void OnMindBlastAttack(float successPercentage, bool qteSuccess)
		{
			state = MindBlastState.MIND_BLAST_ATTACK;
			// Takes the child of the charge technique, giving the chain intro, then charge, then
			// attack.
			owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
			owner.NotifyMindBlastAttack(successPercentage, qteSuccess);
			owner.ApplyTechnique(owner.currentTechnique);
		}
		
		public MindBlast(LWPlayer owner) : base(owner)
		{
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			switch(state) {
			case MindBlastState.INTRO:
				if(owner.CurrentTechniqueComplete()) {
          state = MindBlastState.MIND_BLAST;
					owner.Target.OnNotification("MindBlastStart", null);

					owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
					owner.ApplyTechnique(owner.currentTechnique);

					// Activate Charge QTE
					LWChargeQTEDescriptor QTEDescriptor = owner.currentTechnique.QTEDescriptor as LWChargeQTEDescriptor;
					LWArenaManager.guiManager.chargeQTE.Setup(QTEDescriptor, false);
					owner.ActivateChargeQTE(LWArenaManager.guiManager.GetQTE<LWChargeQTE>(QTEDescriptor), 0);
				}
				break;
			case MindBlastState.MIND_BLAST:
				break;
			case MindBlastState.MIND_BLAST_ATTACK:
				if(owner.CurrentTechniqueComplete()) {

					// Notify End
					if(owner.OnAttackFinished != null)
					{
						owner.OnAttackFinished();
					}

					// Unlock and back to idle
					LWArenaManager.combatManager.Unlock(owner);
					if(owner.IsDead())
					{
						throw new LWChangeStateException(owner.DEATH);
					}
					throw new LWChangeStateException(owner.IDLE);
				}
				break;
			}
		}
		
		enum MindBlastState
		{
			INTRO,
			MIND_BLAST,
			MIND_BLAST_ATTACK
		}
		
		private MindBlastState state;

		public override void OnExit()
		{
			// Stops any camera animation and restores what OnEnter hid and paused.
			owner.playerCamera.StopAnimation();
			owner.ShowStandardEquipment();
			owner.ResumeActiveBuffs();
		}

	}
}
