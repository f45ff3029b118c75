/*
 * Decides and performs the Vordak enemy's special techniques, and drives its effects. Each Can
 * method sets enemy.canExecuteSpecialTechnique from health fractions and from buff or behaviour
 * checks on the target and allies, and each Apply method carries out a technique's effect. Awake
 * creates a hearth object parented under this enemy, which the animation handlers play and hide.
 * Setting the barrier subscribes ShowBarrierHit to the static enemy damage event, and OnDestroy
 * removes that subscription. The firstMindBlastExecution flag is shared by CanDoMindBlast and the
 * two mind blast transition handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LWVordakHandlers : LWEnemyHandlers {
	public GameObject vordakHearthPrefab;

	private VordakHearth vordakHearth;

	// Techniques
	private bool firstMindBlastExecution = true;

	// Calls
	private void Awake() {
		base.Awake ();

		// vordakHearthPrefab must be assigned before Awake runs; parenting the instance to this
		// transform makes it move with the enemy.
		GameObject vordakHearthGo = Instantiate (vordakHearthPrefab) as GameObject;
		vordakHearth = vordakHearthGo.GetComponent<VordakHearth> ();
		vordakHearth.transform.parent = this.transform;
	}
	
	private void Start() {
		base.Start ();
	}
	
	private void OnDestroy () {
		// Drops the static subscription added in OnBarrierSet, so the event no longer reaches this
		// handler once it is destroyed.
		LWEnemy.OnEnemyDamageEvent -= ShowBarrierHit;
	}
	
	// Behaviour
	// Refill
	private void CanApplyRefill () {
		// Enables the technique as soon as one ally other than this enemy is below half health, is
		// not a Vordak and has no active REFILL; for example, an ally at 0.4 without REFILL
		// enables it. With no such ally it ends false.
		List<LWFighter> targets = LWArenaManager.combatManager.GetAllEnemies ();
		foreach (LWFighter target in targets) {
			if (target != enemy && target.GetHealth().Amount < 0.5f
				&& target.GetType() != EnemyType.VORDAK
				&& !target.HasActiveBuff(BuffId.REFILL)) {
				enemy.canExecuteSpecialTechnique = true;
				return;
			}
		}
		
		enemy.canExecuteSpecialTechnique = false;
	}

	// Cure All
	private void ApplyCureAll () {
		foreach (LWFighter target in LWArenaManager.combatManager.GetAllEnemies()) {
			if (target != enemy) {
				(target as LWEnemy).ApplyDebuff(BuffId.REFILL, true);
			}
		}
	}
	
	private void CanApplyCureAll () {
		// Needs at least one ally, and every ally must be at or below 0.75 health without REFILL.
		// For example, allies at 0.6 and 0.7 give true, while one at 0.8 gives false.
		if (LWArenaManager.combatManager.GetAllEnemies ().Count > 1) {
			foreach (LWFighter target in LWArenaManager.combatManager.GetAllEnemies ()) {
				if (target != enemy) {
					if (target.GetHealth().Amount > 0.75f || target.HasActiveBuff(BuffId.REFILL)) {
						enemy.canExecuteSpecialTechnique = false;
						return;
					}
				}
			}
			
			enemy.canExecuteSpecialTechnique = true;
		} else {
			enemy.canExecuteSpecialTechnique = false;
		}
	}

	// Silence
	private void ApplySilence () {
		// The silence is sent as the "BeginSilenceDefense" notification to this enemy's target.
		LWArenaManager.combatManager.NotifyTarget (enemy, "BeginSilenceDefense");
	}
	
	// Curse
	private void CanApplyCurse () {
		// Allowed only with more than one enemy and this enemy below 15% health. It is blocked if
		// the target is already cursed or another ally is preparing a curse.
		if (LWArenaManager.combatManager.GetEnemyCount () > 1 && enemy.GetHealth ().Amount < 0.15f) {
			if (enemy.Target.HasActiveDebuff (BuffId.CURSED)) {
				enemy.canExecuteSpecialTechnique = false;
				return;
			}

			foreach (LWFighter target in LWArenaManager.combatManager.GetAllEnemies ()) {
				if (target != enemy && target.HasBehaviour (BuffId.PREPAIRING_CURSE)) {
					enemy.canExecuteSpecialTechnique = false;
					return;
				}
			}
		} else {
			enemy.canExecuteSpecialTechnique = false;
			return;
		}
		
		enemy.canExecuteSpecialTechnique = true;
	}
	
	private void ApplyCurse () {
		// Increasing by the negated current value brings health to zero before OnApplyCurse runs.
		enemy.enemyState.Health.Increase (-enemy.enemyState.Health.Value);
		
		enemy.OnApplyCurse ();
	}

	// Drain
	private void CanDrain () {
		// For example, enemy at 0.5 and player at 0.3 with the target neither petrified nor
		// stunned gives true.
		enemy.canExecuteSpecialTechnique = enemy.GetHealth ().Amount < 0.75f 
			&& LWArenaManager.combatManager.GetPlayer ().GetHealth ().Amount > 0.25f
			&& !enemy.Target.HasBehaviour (BuffId.PETRIFIED) 
			&& !enemy.Target.HasBehaviour (BuffId.STUNNED);
	}

	// Scream
	private void CanScream () {
		enemy.canExecuteSpecialTechnique = !enemy.Target.HasBehaviour (BuffId.STUNNED)
			&& !enemy.Target.HasActiveBuff(BuffId.CAMOUFLAGE)
			&& !enemy.Target.HasActiveBuff(BuffId.SURVIVAL)
			&& !enemy.Target.HasActiveBuff(BuffId.WEAPON_SKILL)
			&& !enemy.Target.HasActiveBuff(BuffId.ANIMAL_KINSHIP);
	}

	// Mind Blast/Silence
	private void CanApplySilence () {
		enemy.canExecuteSpecialTechnique = !enemy.Target.HasBehaviour (BuffId.PETRIFIED) 
			&& !enemy.Target.HasBehaviour (BuffId.STUNNED);
	}

	private void CanDoMindBlast () {
		CanApplySilence ();

		// The first mind blast skips the immunity check. Once the flag is cleared, an immune
		// target blocks it.
		if (enemy.canExecuteSpecialTechnique && !firstMindBlastExecution) {
			enemy.canExecuteSpecialTechnique = !enemy.Target.MindBlastImmune ();
		}
	}

	private void EndGoToMindBlast () {
		firstMindBlastExecution = false;
	}

	// Common
	private void OnCurseUnset () {
		// This is the looping effect from the first gfx descriptor of the CurseWarning technique,
		// the same one the energy sphere handlers grow and explode.
		enemy.StopLoopingGfx (enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.CurseWarning).technique.GfxDescs[0].gfx);
		RestoreEnvironmentColor (0.5f);
		LWArenaManager.combatManager.UnsetBlock ();
	}
	
	// Animations
	private void PlayMaceSparks (string sound) {
		enemy.PlaySound (sound);

		ParticleSystem particleSystem = enemy.mainHandSlot.GetComponentInChildren<ParticleSystem> ();
		particleSystem.enableEmission = true;
		particleSystem.Play ();

		// Only emission is switched off after one second, so particles already emitted can finish.
		StartCoroutine (StopMaceSparks ());
	}

	IEnumerator StopMaceSparks () {
		yield return new WaitForSeconds (1f);
		ParticleSystem particleSystem = enemy.mainHandSlot.GetComponentInChildren<ParticleSystem> ();
		particleSystem.enableEmission = false;
	}
	
	private void StartEnergySphereGrowing () {
		enemy.GetGfx (enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.CurseWarning).technique.GfxDescs[0].gfx).GetComponentInChildren<SphereEnergyFx> ().StartGrowing ();
	}

	private void StartEnergySphereExploding () {
		enemy.GetGfx (enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.CurseWarning).technique.GfxDescs[0].gfx).GetComponentInChildren<SphereEnergyFx> ().StartExploding ();
	}

	private void PlayVordakHearthAnimation (string animationName) {
		vordakHearth.PlayAnimation (animationName, enemy);
	}

	private void HideVordakHearth () {
		vordakHearth.Hide ();
	}

	// Buffs
	private void OnBarrierSet (LWFighter.OnSetHandlerArgs args) {
		EnableGfx (args);

		LWEnemy.OnEnemyDamageEvent += ShowBarrierHit;
	}

	private void ShowBarrierHit (LWFighter fighter) {
		if (fighter == enemy) {
			var barrierBuff = enemy.GetBuffByType (BuffId.BARRIER);
			// The barrier may be gone while the subscription remains; then a hit does nothing.
			if (barrierBuff == null) {
				return;
			}
			string barrierGfx = barrierBuff.gfxDescriptors[1].gfx;

			// Descriptor 1 is the hit effect; deactivating it first lets each hit show it again.
			enemy.DeactivateAllGfx (barrierGfx);
			enemy.ActivateGfx (barrierGfx);
		}
	}

	private void OnRingRefillSet (LWFighter.OnSetHandlerArgs args) {
		// Besides activating descriptor 0, its EnableOnIdleFx component is enabled.
		enemy.ActivateGfx (args.buff.gfxDescriptors [0].gfx);
		(enemy.GetGfx (args.buff.gfxDescriptors [0].gfx).GetComponent<EnableOnIdleFx> ()).enabled = true;
	}

	private void StartGoToMindBlast () {
		// Clears the same flag as EndGoToMindBlast, so whichever runs first ends the
		// first-execution exemption.
		firstMindBlastExecution = false;
	}
}
