using UnityEngine;
using GameSpecific;
using LWGUI;

public partial class LWPlayer
{
	private class KaiFocus : LWPlayerState
	{
		
		public override void OnEnter()
		{
			state = KaiFocusState.INTRO;

			owner.telekinesisKaiCost = owner.currentTechnique.KaiMod;

      // Telekinesis processing
      // Assigns a TelekinesisTarget to each telekinesis object
      // This TelekinesisTarget is the LWFighter s transform or its TelekinesisTargetTransform
      // That can be attached to it if this custom transform exists
      owner.ApplyTelekinesis(owner.currentTechnique);

      LWArenaManager.combatManager.Lock(owner);
      owner.SetTelekinesisObjectsTarget();

			owner.playerCamera.SetTarget(owner.telekinesisCameraTarget);
			owner.playerCamera.BackwardTarget = owner.Target.transform;
			owner.playerCamera.ApplyTelekinesisSettings(false);
      
      // Just for the wendigos who see their weapons disappear on telekinesis...
      owner.HideStandardEquipment();
      owner.PauseActiveBuffs();
		}
		
		private void Exit(bool smoothTransition)
		{
			owner.playerCamera.BackwardTarget = null;
			owner.playerCamera.SetTarget(owner.cameraTarget, smoothTransition);
			owner.playerCamera.RestoreLastSettings(smoothTransition);
			
			if(owner.IsDead()) {
				throw new LWChangeStateException(owner.DEATH);
			}
			
			throw new LWChangeStateException(owner.IDLE);
			
		}
		
		public KaiFocus(LWPlayer owner) : base(owner)
		{
		}
		
		public override void OnTacticalCountdownComplete() {
			base.OnTacticalCountdownComplete();
			Exit(true);
		}

		public override void OnUpdate()
		{
			switch(state) {
			case KaiFocusState.INTRO:
				if(owner.CurrentTechniqueComplete()) {
					state = KaiFocusState.IDLE;
					
					// Set Target Selector GUIs on target affected by telekinesis
					foreach (LWFighter enemy in LWArenaManager.combatManager.GetAllEnemies()) {
						// Determine target and reset it
						Transform target = enemy.telekinesisTargetTransform;
						if(target == null) {
							target = enemy.bodyTransform;
						}
						owner.gui.ShowGenericSelector(target, owner.OnFighterClickedCallback, enemy);
					}

					LWArenaManager.combatManager.Unlock(owner);
					owner.DisableGui("kai");
					
					// telekinesis objects
					owner.EnableTelekinesisObjects();

					owner.OnBeginSlowMotion();

          owner.lonewolfFx.TurnFullScreenFxOn();
          owner.RestartTimers();
					owner.SetCurrentTechnique(owner.currentTechnique.ChildTechniques[0]);
					owner.ApplyTechnique(owner.currentTechnique);
          owner.ResumeActiveBuffs();
				}
				break;
			case KaiFocusState.IDLE:
				break;
			}
		}
	
		public override void OnLateUpdate() {
			switch(state) {
			case KaiFocusState.INTRO:
				break;
			case KaiFocusState.IDLE:
				owner.lookAtDir = Vector3.Lerp(owner.lookAtDir, owner.desiredLookAtDir, 8 * Time.deltaTime);
				owner.transform.LookAt(owner.lookAtDir);
				break;
			}
		}

		public override void OnTelekinesisTargetHit(LWTelekinesisThrowable throwable) {
			// Bookkeeping
			--owner.telekinesisObjectThrownCount;
			
			if(owner.OnTelekinesisObjectHitEvent != null) {
				owner.OnTelekinesisObjectHitEvent();
			}
			
			// Notify End
			if(owner.OnAttackFinished != null)
			{
				owner.OnAttackFinished();
			}
			
		  	owner.NotifyTelekinesisAttack(throwable);
		  	
			// Damage Enemy
			owner.DamageEnemy();
			
			// If all objects have been thrown, start hands sequence
			if(owner.telekinesisObjectThrownCount == 0) {
				LWArenaManager.combatManager.Unlock(owner);
				Exit(false);
			}
		}
	
		public override bool CanWaitAnimationBeExecuted()
		{
			return false;
		}
		
		public override bool CanFighterBeenSpawned()
		{
			// Don't Allow to be spawned while a QTE is running that can open their para
			return false;
		}
		
		public override bool CanFighterDefence()
		{
			return false;
		}
		
		public override void OnFighterClicked(LWFighter fighter) {
		}
		
		public override void OnSetTarget() {
			LWArenaManager.combatManager.ApplyDebuffToTarget(owner, BuffId.CRIPPLE);
			LWArenaManager.combatManager.NotifyTarget(owner, "TelekinesisTouch");
			LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.TELEKINESIS_TOUCH, owner.Target.SpawnPoint, false);
			
			// Spend Kai Points
			owner.playerState.KaiPower.Increase(-owner.telekinesisKaiCost);
			Exit(false);
		}
		
		public override void OnCombatLocked(LWFighter locker) {
			base.OnCombatLocked(locker);
			if(locker != owner) {
				Exit(false);
			}
		}
		
		public override void OnHealthFinished() {
		}
		
		public override void OnExit()
		{
			owner.gui.HideAllGenericSelectors();
			owner.OnEndSlowMotion();
      		owner.lonewolfFx.TurnFullScreenFxOff();
      
      owner.ShowStandardEquipment();
			
			if(owner.target != null) {
				// Set appropriate technique depending on the selected target
				owner.OnSetTarget();
			}
			
			owner.DisableTelekinesisObjects();
		}
		
		enum KaiFocusState
		{
			INTRO,
			IDLE,
			EXIT
		}
		
		private KaiFocusState state;
	}
	
}
