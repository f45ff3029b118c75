/*
 * Plays one kai technique under a combat lock with standard equipment hidden and buffs paused. It
 * then unlocks and returns to IDLE, and OnExit restores equipment and buffs.
 */
using UnityEngine;

public partial class LWPlayer
{
	private class KaiAction : LWPlayerState
	{
		
		public override void OnEnter()
		{
			owner.ResetOrientation();
			owner.ApplyTechnique(owner.currentTechnique);
      
      		LWArenaManager.combatManager.Lock(owner);
      
      		owner.HideStandardEquipment();
      		owner.PauseActiveBuffs();
		}
		
		public KaiAction(LWPlayer owner) : base(owner)
		{
		}
		
		public override void OnHealthFinished() {
		}

		public override void OnUpdate()
		{
			if(owner.CurrentTechniqueComplete()) {
				// Unlocks before the throw, since nothing after it runs.
				LWArenaManager.combatManager.Unlock(owner);
				throw new LWChangeStateException(owner.IDLE);
			}
		}
		
		public override void OnExit()
		{
			owner.ShowStandardEquipment();
      		owner.ResumeActiveBuffs();
		}
	}
}
