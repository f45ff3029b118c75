/*
 * Runs the player's quick-time events (QTEs) and the combat effects of their results, and also
 * handles weapon visibility and mounting, telekinesis throws and ranged ammo bookkeeping. The
 * Activate methods set executingQte, fade time into slow motion, point the QTE widget's
 * resultTarget at this player's object, store it in currentQTE and enable it. Each result handler
 * first calls OnQTEInputResult to undo that setup. It then branches on successPercentage to start
 * techniques, set the skirmish response type, apply debuffs or notify the target through the
 * combat manager. Projectile hits use up ammo slots in projectilesInfo, may switch to a new ammo
 * level, refresh the ranged GUI, then notify and damage the target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class LWPlayer : LWFighter
{
	/*
	 * QTEs
	 */
	void ActivateCurvedSwipeQTE(float slowMotion = 0f) {
		// The flag stays true until a result handler clears it in OnQTEInputResult.
		executingQte = true;

		TimeManager tm = TimeManager.Instance;
		// A positive slowMotion overrides the default. ActivateCurvedSwipeQTE(0.2f) fades to 0.2,
		// while a call with no argument, zero or a negative value fades to slowMotionTimeScale.
		if (slowMotion > 0f) {
			tm.FadeTo(slowMotion, 0f, 0f);
		} else {
			tm.FadeTo(slowMotionTimeScale, 0f, 0f);
		}
		
		// The curved swipe widget is the single instance held by the arena GUI manager, while the
		// other two Activate methods receive their widget as an argument.
		LWCurvedSwipeQTE curvedSwipeQTE = LWArenaManager.guiManager.curvedSwipeQTE;
		curvedSwipeQTE.resultTarget = gameObject;
		currentQTE = curvedSwipeQTE;

		curvedSwipeQTE.Enable();
		// Pause stays hidden for the whole QTE; OnQTEInputResult enables it again.
		gui.HidePause();
	}

	void ActivateSwipeQTE(LWSwipeQTE swipeQTE, float slowMotion = 0f)
	{
		executingQte = true;

		TimeManager tm = TimeManager.Instance;
		if (slowMotion > 0f) {
			tm.FadeTo(slowMotion, 0f, 0f);
		}
		else {
			tm.FadeTo(slowMotionTimeScale, 0f, 0f);
		}
		
		swipeQTE.resultTarget = gameObject;
		currentQTE = swipeQTE;
		swipeQTE.Enable();
		gui.HidePause();
	}

	public void ActivateChargeQTE(LWChargeQTE chargeQTE, float slowMotion = 0f) {
		executingQte = true;

		TimeManager tm = TimeManager.Instance;
		// Unlike the swipe variants, there is no fallback to slowMotionTimeScale here, so with
		// slowMotion of zero the current time scale is left unchanged.
		if (slowMotion > 0f) {
			tm.FadeTo(slowMotion, 0f, 0f);
		}
		
		chargeQTE.resultTarget = gameObject;
		currentQTE = chargeQTE;
		chargeQTE.Enable();
		gui.HidePause();
	}

	void SetSuccessfulAttack(LWItemTechnique technique, float successPercentage) {
		// Both modifiers multiply by the QTE score under the "Global" key. A successPercentage of
		// 0.6 scales the technique's damage multiplier and its debuff probability to 60%.
		technique.ModifierManager.AddModifier("Global",
			CreateOneShotModifier(LWTargetAttribute.TECHNIQUE_DAMAGE_MULTIPLIER, LWBlendMode.MULTIPLY, successPercentage));
		technique.ModifierManager.AddModifier("Global",
			CreateOneShotModifier(LWTargetAttribute.TECHNIQUE_DEBUFF_PROBABILITY, LWBlendMode.MULTIPLY, successPercentage));
	}

	float ComputeDamagePoints(float qteMultiplier = 1f)
	{
		// Offensive weapon damage
		float offensiveWeaponDamage;
		if (attackingWeapon != null)
		{
			// The weapon's damage factor falls with wear: DamageMod 5 with a durability factor of
			// 0.8 gives 4.
			offensiveWeaponDamage = attackingWeapon.weaponData.DamageMod * attackingWeapon.weaponData.GetDurabilityFactor();
		}
		else
		{
			offensiveWeaponDamage = 1f;
		}

		// Damage is (player DamageMod + weapon factor × technique multiplier) × QTE multiplier.
		// With DamageMod 10, weapon factor 4 and technique multiplier 1.5: (10 + 6) × 1 = 16, or
		// 9.6 with a QTE multiplier of 0.6. With no attacking weapon the factor is 1, so the
		// technique multiplier is added on its own.
		float damage =
			(playerState.DamageMod +
			offensiveWeaponDamage * currentTechnique.DamageMultiplierMod) *
			qteMultiplier;

		return damage;
	}

	void OnQTEInputResult()
	{
		// Shared teardown that every result handler calls before branching: it clears the QTE
		// flag, resets the camera, restores pause and leaves slow motion.
		executingQte = false;
		playerCamera.ResetRotation();
		gui.EnablePause();
		OnEndSlowMotion();
	}

	void OnAttackQTEResult(float successPercentage) {
		OnQTEInputResult();
		// Any nonzero score, even a partial one, triggers the combo; a zero only runs the
		// teardown.
		if (successPercentage > 0f) {
			OnExecuteCombo();
		}
	}

	void OnCounterAttackQTEResult(float successPercentage) {
		OnQTEInputResult();
		if (successPercentage > 0f) {
			OnCounterAttack();
		}
		else {
			// Local failure handling runs first, then the target is told so it can react.
			OnCounterAttackFailed();
			LWArenaManager.combatManager.NotifyTarget(this, "CounterAttackFailed");
		}
	}

	void OnStrangleHoldCounterAttackQTEResult(float successPercentage) {
		OnQTEInputResult();

		if (successPercentage > 0f) {
			// A successful break-out always uses the main weapon for the child counter technique,
			// whatever weapon was attacking before.
			attackingWeapon = mainWeapon;
			StartTechnique(currentTechnique.ChildTechniques[0]);
			NotifyAttack();
			StateTransition(COUNTER_ATTACK);
		}
		else {
			// On failure the hold's modifiers and health drain are stopped, and the player plays
			// the target's Stranglehold_GetPushed technique while the target is told to push.
			playerState.ModifierManager.RemoveModifierSet(
				playerState.StrangleHoldModifierSet.name);
			healthUpdater.Pause();
			gui.healthBar.SetPulseState(false);
			StartTechnique(GetTechniqueFromTarget(LWItemTechniqueTags.Stranglehold_GetPushed));
			LWArenaManager.combatManager.NotifyTarget(this, "PushAfterStrangleHold");
		}
	}

	void OnClashQTEResult(float successPercentage) {
		OnQTEInputResult();
		// A clash needs a perfect score; any partial result counts as a loss. The winner's local
		// action and the message sent are paired: pushing locally tells the target to stagger, and
		// staggering locally tells the target to push.
		if (successPercentage == 1f) {
			OnPushAfterClash();
			LWArenaManager.combatManager.NotifyTarget(this, "Stagger");
		}
		else {
			OnStagger();
			LWArenaManager.combatManager.NotifyTarget(this, "PushAfterClash");
		}
	}
	
	void OnStrangleHoldQTEResult(float successPercentage) {
		OnQTEInputResult();

		// A perfect score is required here. Both branches remove the strangle hold modifier set,
		// pause the health updater and stop the pulse, so the hold's drain ends either way.
		if (successPercentage == 1f) {
			playerState.ModifierManager.RemoveModifierSet(
				playerState.StrangleHoldModifierSet.name);
			healthUpdater.Pause();
			gui.healthBar.SetPulseState(false);
			StartTechnique(currentTechnique.ChildTechniques[0]);
			List<string> tutorialPopups = new List<string>();
			tutorialPopups.Add("CombatPrecisionQTE");
			LWItemTechnique technique = currentTechnique.ChildTechniques[0];
			// The sacrifice popup is added only when the child technique consumes health; the
			// precision popup is always shown on success.
			if (IsHealthConsumingTechnique(technique)) {
				tutorialPopups.Add("CombatSacrificeQTE");
			}
			LWArenaManager.guiManager.ShowTutorialPopup(tutorialPopups);
			LWArenaManager.combatManager.NotifyTarget(this, "GetPushedAfterStrangleHold");
		}
		else {
			playerState.ModifierManager.RemoveModifierSet(
				playerState.StrangleHoldModifierSet.name);
			healthUpdater.Pause();
			gui.healthBar.SetPulseState(false);
			StartTechnique(GetTechniqueFromTarget(LWItemTechniqueTags.Stranglehold_GetPushed));
			LWArenaManager.combatManager.NotifyTarget(this, "PushAfterStrangleHold");
		}
	}
	
	void OnCryQTEResult(float successPercentage) {
		OnQTEInputResult();
		// Anything below a perfect score fails. Both branches end the cry defense modifiers and
		// kai drain, but only failure restores the environment colour and falls back to the
		// back-in-position technique.
		if (successPercentage < 1f) {
			lonewolfFx.RestoreEnvironmentColor(0.5f);
			playerState.ModifierManager.RemoveModifierSet(
				playerState.CryDefenseModifierSet.name);
			kaiUpdater.Pause();
			gui.kaiBar.SetPulseState(false);
			StartTechnique(currentTechnique.BackInPositionTechnique);
		} else {
			playerState.ModifierManager.RemoveModifierSet(
				playerState.CryDefenseModifierSet.name);
			kaiUpdater.Pause();
			gui.kaiBar.SetPulseState(false);
			StartTechnique(currentTechnique.ChildTechniques[0]);
		}
	}
	
	void OnIceBreakQTEResult(float successPercentage) {
		OnQTEInputResult();
		lonewolfFx.RestoreEnvironmentColor(0.5f);
		// The sense is the reverse of the cry QTE: only an exact zero fails, and any partial input
		// breaks the ice.
		if (successPercentage == 0f) {
			StartTechnique(currentTechnique.BackInPositionTechnique);
		}
		else {
			// Reads the first gfx descriptor of the player's PETRIFIED buff, hides its petrify
			// effect and stops its loop before the child technique starts.
			string gfxName = GetBuffByType(BuffId.PETRIFIED).gfxDescriptors[0].gfx;
			GetGfx(gfxName).GetComponentInChildren<PetrifyFx>().Hide();
			StopLoopingGfx(gfxName);
			StartTechnique(currentTechnique.ChildTechniques[0]);
		}
	}

	void OnMindBlastDefenseQTEResult(float successPercentage) {
		OnQTEInputResult();
		// Any score below 1 stuns the player, yet the defense modifiers are removed in either
		// case.
		if (successPercentage < 1f) {
			ApplyDebuff(BuffId.STUNNED, true);
		}
		playerState.ModifierManager.RemoveModifierSet(playerState.MindBlastDefenseModifierSet.name);
		healthUpdater.Pause();
		gui.healthBar.SetPulseState(false);

		LWArenaManager.combatManager.NotifyTarget(this, "EndMindBlastDefense");
		// The death check comes after the modifiers are removed and the target is notified, so
		// drain damage taken during the QTE can still end in DEATH.
		if (IsDead()) {
			StateTransition(DEATH);
		}
	}	
	
	void OnDrainDefenseQTEResult(float successPercentage) {
		OnQTEInputResult();
		// The running animation sequence is stopped before either outcome starts a new technique.
		animationSequence.Stop(false);
		if (successPercentage == 1f) {
			// Both branches end the drain on both fighters: the player's defense set and the
			// target's attack set are removed, and both health updaters and bars are paused.
			playerState.ModifierManager.RemoveModifierSet(playerState.DrainDefenseModifierSet.name);
			healthUpdater.Pause();
			Target.RemoveModifierSet(playerState.DrainAttackModifierSet.name);
			Target.healthUpdater.Pause();
			gui.healthBar.SetPulseState(false);
			gui.enemyHealthBar.SetPulseState(false);
			StartTechnique(currentTechnique.ChildTechniques[0]);
			LWArenaManager.combatManager.NotifyTarget(this, "DrainDefenseSucceeded");
		}
		else {
			lonewolfFx.RestoreEnvironmentColor(0.5f);
			DisableDrainFx();
			playerState.ModifierManager.RemoveModifierSet(playerState.DrainDefenseModifierSet.name);
			healthUpdater.Pause();
			Target.RemoveModifierSet(playerState.DrainAttackModifierSet.name);
			Target.healthUpdater.Pause();
			gui.healthBar.SetPulseState(false);
			gui.enemyHealthBar.SetPulseState(false);
			// On failure, death takes priority; the back-in-position technique and the failure
			// message only follow if the player survived.
			if (IsDead()) {
				StateTransition(DEATH);
			}
			else {
				StartTechnique(
					currentTechnique.BackInPositionTechnique);
				LWArenaManager.combatManager.NotifyTarget(this, "DrainDefenseFailed");
			}
		}
	}

	void OnDrainBreakQTEResult(float successPercentage) {
		OnQTEInputResult();
		animationSequence.Stop(false);
		// Only an exact zero fails. The player then plays the first child of the target's
		// Drain_Defense technique while the target is told the break failed.
		if (successPercentage == 0f) {
			StartTechnique(GetTechniqueFromTarget(LWItemTechniqueTags.Drain_Defense).ChildTechniques[0]);
			LWArenaManager.combatManager.NotifyTarget(this, "DrainBreakFailed");
		}
		else {
			lonewolfFx.RestoreEnvironmentColor(0.5f);
			DisableDrainFx();
			StartTechnique(currentTechnique.ChildTechniques[0]);
			LWArenaManager.combatManager.NotifyTarget(this, "DrainBreakSucceeded");
		}
	}

	void OnDodgeQTEResult(float successPercentage)
	{
		OnQTEInputResult();
		// Any nonzero score dodges and makes the target stagger.
		if (successPercentage > 0f)
		{
			OnDodge();
			LWArenaManager.combatManager.NotifyTarget(this, "Stagger");
		}
		else {
			OnDodgeFailed();
		}
	}

	void OnDefenseQTEResult(float successPercentage)
	{
		OnQTEInputResult();
		// Fallback chain: any success dodges; a failure is turned into a parry when the incoming
		// technique allows one, otherwise into full damage.
		if (successPercentage > 0f)
		{
			OnDodge();
			LWArenaManager.combatManager.NotifyTarget(this, "Stagger");
		}
		else if (skirmishData.attackData.attackTechnique.AllowParry)
		{
			OnParry();
        }
		else {
			skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
		}
	}

	void OnParryQTEResult(float successPercentage) {
		OnQTEInputResult();
		// A clash needs all three: a perfect score, a technique that allows clashing, and an armed
		// target. Any other nonzero score parries, and zero fails.
		if (successPercentage == 1f &&
			skirmishData.attackData.attackTechnique.AllowClash &&
			!Target.IsDisarmed()) {
			OnClash();
			LWArenaManager.combatManager.NotifyTarget(this, "Clash");
		}
		else if (successPercentage > 0f) {
			OnParry();
		}
		else {
			OnParryFailed();
		}
	}

	void OnDodgeFailed() {
		// A failed dodge against a strangle hold attack leaves the response NOT_DEFINED rather
		// than DAMAGE, so the hold path handles it.
		if (skirmishData.attackData.attackTechnique.HasTag(
			LWItemTechniqueTags.Stranglehold_Attack)) {
			skirmishData.defenseData.responseType = AttackResponseType.NOT_DEFINED;
		} else {
			skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
		}
	}

	void OnParryFailed()
	{
		skirmishData.defenseData.responseType = AttackResponseType.DAMAGE;
	}

	void OnWindBladeQTEResult(float successPercentage)
	{
		OnQTEInputResult();
		bool qteSucceeded = true;

		// Scores below 1 become 0.6 and are marked as failed, so the combo runs at either 0.6 or
		// the given perfect score.
		if (successPercentage < 1f) {
			qteSucceeded = false;
			successPercentage = 0.6f;
		}

		OnExecuteCombo(successPercentage, qteSucceeded);
	}

	void OnRisingSun01QTEResult(float successPercentage)
	{
		OnQTEInputResult();
		// Only a perfect score queues the follow-up QTE. The child technique is applied either
		// way, and without a follow-up the attack goes out at once at 0.6, marked as failed.
		activateNextQte = successPercentage < 1f ? false : true;
		SetCurrentTechnique(currentTechnique.ChildTechniques[0]);
		ApplyTechnique(currentTechnique, true);

		if (!activateNextQte) {
			NotifyAttackToAll(0.6f, false);
		}
	}

	void OnRisingSun02QTEResult(float successPercentage) {
		OnQTEInputResult();
		bool qteSucceeded = true;

		// The second stage snaps the score: zero becomes 0.6 and failed, while any partial input
		// counts as a full 1.
		if (successPercentage == 0f) {
			qteSucceeded = false;
			successPercentage = 0.6f;
		}
		else {
			successPercentage = 1f;
		}

		NotifyAttackToAll(successPercentage, qteSucceeded);
	}

	void OnSunStorm01QTEResult(float successPercentage)
	{
		OnQTEInputResult();
		// Unlike Rising Sun, any nonzero score here is enough to queue the follow-up QTE.
		activateNextQte = successPercentage == 0f ? false : true;
		SetCurrentTechnique(currentTechnique.ChildTechniques[0]);
		ApplyTechnique(currentTechnique, true);

		if (!activateNextQte) {
			NotifyAttackToAll(0.6f, false);
		}
	}

	void OnSunStorm02QTEResult(float successPercentage) {
		OnQTEInputResult();
		bool qteSucceeded = true;

		// The second Sun Storm stage requires a perfect score; anything less falls to 0.6 and
		// failed.
		if (successPercentage < 1f) {
			qteSucceeded = false;
			successPercentage = 0.6f;
		}
		
		NotifyAttackToAll(successPercentage, qteSucceeded);
	}

	void OnMindBlastQTEResult(float successPercentage) {
		OnQTEInputResult();
		// Only a perfect score launches the blast; anything else ends it.
		if (successPercentage == 1f) {
			OnMindBlastAttack();
		} else {
			OnMindBlastEnd();
		}
	}
	
	void OnCrossbowQTEResult(float successPercentage)
	{
		OnQTEInputResult();
		// Hit or miss is binary: any nonzero score becomes a certain hit. The burning flag comes
		// from the technique's debuff.
		rangedWeapon.AddShotDescriptor(
			Target,
			successPercentage > 0f ? 1f : 0f,
			0f,
			currentTechnique.Debuff == BuffId.BURNING);
		Log.LogDebug("QTE RESULT! " + Time.timeSinceLevelLoad);
	}

	void OnKnifeMultipleQTEResult(List<float> successPercentages)
	{
		OnQTEInputResult();
		float timeOffset = 0f;
		// One shot per result, spaced 0.15 s apart: three results give offsets 0, 0.15 and 0.30,
		// each a hit only if its score was above zero.
		foreach (float percentage in successPercentages) {
			rangedWeapon.AddShotDescriptor(
				Target,
				percentage > 0f ? 1f : 0f,
				timeOffset,
				false);
			timeOffset += 0.15f;
		}
	}

	void OnKnifeAreaQTEResult(List<float> successPercentages) {
		OnQTEInputResult();

		// The row is addressed by slots 0 to 2.
		LWFighter[] enemiesInRow = LWArenaManager.combatManager.GetEnemiesInRow();

		// Remove targets at the extremities of the wide attack if they are out of the qte range
		if (successPercentages.Count < LWArenaManager.combatManager.GetEnemyCount()) {

			// When there are fewer results than enemies, the extremity away from the target is
			// dropped. With row [A,B,C] and target B or A, slot 2 (C) is cleared; with target C,
			// slot 0 (A) is cleared.
			for (int i = 0; i < enemiesInRow.Length; ++i) {
				if (enemiesInRow[i] == Target) {
					if (i == 2) {
						enemiesInRow[0] = null;
					} else {
						enemiesInRow[2] = null;
					}
				}
			}
		}

		float timeOffset = 0f;
		int j = 0;
		// Index j advances only on non-null slots, so results map onto the remaining enemies in
		// row order. For [A,null,C], A gets result 0 at offset 0 and C gets result 1 at offset
		// 0.2.
		for (int i = 0; i < enemiesInRow.Length; ++i) {

			if (enemiesInRow[i] == null) {
				continue;
			}

			rangedWeapon.AddShotDescriptor(
				enemiesInRow[i],
				successPercentages[j] > 0f ? 1f : 0f,
				timeOffset,
				false);

			++j;
			timeOffset += 0.2f;
		}
	}

	void OnOffHandQTEResult(float successPercentage) {
		OnQTEInputResult();
		bool qteSucceeded = true;
		
		// The score snaps as in Rising Sun 02, zero to 0.6 and failed, anything else to 1, but
		// only the current target is notified.
		if (successPercentage == 0f) {
			qteSucceeded = false;
			successPercentage = 0.6f;
		}
		else {
			successPercentage = 1f;
		}
		
		NotifyAttack(successPercentage, qteSucceeded);
	}

	void OnFinishingQTEResult(float successPercentage)
	{
		OnQTEInputResult();
		// Any nonzero score starts the finisher; the target is told first in both outcomes.
		if (successPercentage > 0f) {
			LWArenaManager.combatManager.NotifyTarget(this, "StartFinishing");
            OnFinishing();
		}
		else {
			LWArenaManager.combatManager.NotifyTarget(this, "FinishingFailed");
        }
	}

	void OnWakeUpQTEResult(float successPercentage)
	{
		OnQTEInputResult();
		if (successPercentage > 0f) {
			OnWakeUpSuccess();
		} else {
			OnWakeUpFailed();
		}
	}

	void OnImpaleQTEResult(float successPercentage)
	{
		OnQTEInputResult();
		// Only zero is handled: the target wins the impale and the player returns to position. A
		// nonzero score runs only the teardown.
		if (successPercentage == 0f) {
			LWArenaManager.combatManager.NotifyTarget(this, "ImpaleWin");
			StartTechnique(currentTechnique.BackInPositionTechnique);
		}
	}

	void OnBiteQTEResult(float successPercentage) {
		OnQTEInputResult();

		// Whatever the score, the bite's modifiers, health drain, pulse and the first technique
		// gfx loop are stopped before the outcome is decided.
		playerState.ModifierManager.RemoveModifierSet(
			playerState.StrangleHoldModifierSet.name);
		healthUpdater.Pause();
		gui.healthBar.SetPulseState(false);
		StopLoopingGfx(currentTechnique.GfxDescs[0].gfx);

		// Death is checked before the infection roll, so a killed player never gets the debuff.
		if (IsDead()) {
			StateTransition(DEATH);
		} else {
			if (successPercentage < 1f) {
				ApplyDebuff(BuffId.INFECTION, true);
			}
			LWArenaManager.combatManager.NotifyTarget(this, "EndBiteIdle");
			StartTechnique(
				currentTechnique.ChildTechniques[0]);
		}
	}

	/*
	*
	*   EXECUTING STATE
	*
	*/
	Vector3 GetQTESwipeDirection()
	{
		// Picks a screen-horizontal swipe from the sign of the dot product of player forward and
		// camera right, negated. When the player faces along the camera's right the dot is
		// positive and the result is Vector3.left; when facing the other way it is Vector3.right.
		// Mathf.Sign treats 0 as positive, so a perpendicular facing gives left.
		Vector3 cameraDirection = LWArenaManager.cameraManager.CurrentCamera.transform.right.normalized;
		Vector3 playerDirection = transform.forward.normalized;
		
		float dotResult = Vector3.Dot(playerDirection, cameraDirection);
		float horizontalDirection =  -Mathf.Sign (dotResult);
		
		Vector3 slideDirection = horizontalDirection * Vector3.right;
		
		return slideDirection;
	}

	bool ShouldDirectionalQTEBeFlipped() {
		// Without a target, the QTE is never flipped.
		if (Target == null) {
			return false;
		}

		Vector3 playerPos = transform.position;
		Vector3 targetPos = Target.transform.position;

		Camera gameCamera = LWArenaManager.cameraManager.CurrentCamera;
		Camera uiCamera = LWArenaManager.guiManager.GetUICamera().camera;

		Vector3 playerGameScreenPos = gameCamera.WorldToScreenPoint(playerPos);
		Vector3 targetGameScreenPos = gameCamera.WorldToScreenPoint(targetPos);

		Vector3 playerUIWorldPos = uiCamera.ScreenToWorldPoint(playerGameScreenPos);
		Vector3 targetUIWorldPos = uiCamera.ScreenToWorldPoint(targetGameScreenPos);
		Vector3 guiScale = LWArenaManager.guiManager.transform.localScale;

		playerUIWorldPos.x /= guiScale.x;
		playerUIWorldPos.y /= guiScale.y;

		targetUIWorldPos.x /= guiScale.x;
		targetUIWorldPos.y /= guiScale.y;

		// The answer depends only on game-camera screen x. The QTE is flipped when the player is
		// drawn strictly right of the target, and equal x counts as not flipped.
		if (playerGameScreenPos.x <= targetGameScreenPos.x) {
			return false;
		}

		return true;
	}

	/*
	*
	*	WEAPONS
	*
	*/
	void ShowMainWeapon()
	{
		// Subscribers to the standard equipment events are notified even though only the main
		// weapon is toggled here. The null check covers the case with no subscribers.
		if (OnShowStandardEquipment != null) {
			OnShowStandardEquipment();
		}
		mainWeapon.gameObject.SetActive(true);
	}

	void HideMainWeapon()
	{
		if (OnHideStandardEquipment != null) {
			OnHideStandardEquipment();
		}
		mainWeapon.gameObject.SetActive(false);
	}

	void HideSecondaryWeapon()
	{
		secondaryWeapon.gameObject.SetActive(false);
	}

	void SetSecondaryWeaponInvisible()
	{
		// Disabling only the renderer keeps the object active, unlike HideSecondaryWeapon, which
		// deactivates it.
		secondaryWeapon.rendererComponent.enabled = false;
	}

	void SetSecondaryWeaponVisible()
	{
		secondaryWeapon.rendererComponent.enabled = true;
	}

	void ShowSecondaryWeapon()
	{
		secondaryWeapon.gameObject.SetActive(true);
	}

	void ShowStandardEquipment()
	{
		if (OnShowStandardEquipment != null) {
			OnShowStandardEquipment();
		}
		mainWeapon.gameObject.SetActive(true);
		secondaryWeapon.gameObject.SetActive(true);
	}

	void HideStandardEquipment()
	{
		if (OnHideStandardEquipment != null) {
			OnHideStandardEquipment();
		}
		mainWeapon.gameObject.SetActive(false);
		secondaryWeapon.gameObject.SetActive(false);
	}

	void EquipSwordOfTheSun(int resetTransform)
	{
		// Any nonzero resetTransform resets the sword's local transform when mounting it in the
		// main hand.
		SetMountPoint(swordOfTheSun.transform, mountPoints.mainHand, resetTransform != 0);
	}

	void HideSwordOfTheSun()
	{
		swordOfTheSun.gameObject.SetActive(false);
	}

	void ShowSwordOfTheSun()
	{
		swordOfTheSun.gameObject.SetActive(true);
	}

	void EquipRangedWeapon() {
		// Standard equipment is hidden before the ranged weapon takes the main hand, so both are
		// never shown together.
		HideStandardEquipment();
		SetMountPoint(rangedWeapon.transform, mountPoints.mainHand, true);
	}

	void UnsetMainWeapon() {
		// attackingWeapon must be set. The Sword of the Sun and the ranged weapon go back to their
		// slots, restoring the standard equipment; any other weapon is only cleared.
		if (attackingWeapon.HasTag(LWInteractiveWeapon.swordOfTheSunTag))
		{
			ShowStandardEquipment();
			SetMountPoint(swordOfTheSun.transform, mountPoints.swordOfTheSunSlot, true);
		}
		else if(attackingWeapon.HasTag(LWInteractiveWeapon.rangedWeaponTag))
		{
			ShowStandardEquipment();
			SetMountPoint(rangedWeapon.transform, mountPoints.rangedWeaponSlot, true);
			(attackingWeapon as LWInteractiveRangedWeapon).Unset();
		}
		
		attackingWeapon = null;
	}

	LWInteractiveWeapon GetWeaponByRole(string role) {
		// The first weapon carrying the tag wins, in the order main, secondary, Sword of the Sun,
		// ranged; null when none matches.
		if (mainWeapon.HasTag(role)) {
			return mainWeapon;
		} else if (secondaryWeapon.HasTag(role)) {
			return secondaryWeapon;
		} else if (swordOfTheSun.HasTag(role)) {
			return swordOfTheSun;
		} else if (rangedWeapon.HasTag(role)) {
			return rangedWeapon;
		}

		return null;
	}

	/*
	*
	*	TELEKINESIS
	*
	*/
	void OnTelekinesisObjectThrown(LWTelekinesisThrowable telekinesisObject) {
		DisableTelekinesisObjects();
		// Counts the thrown object plus its linked throwables: one with two links adds 3.
		telekinesisObjectThrownCount += telekinesisObject.linkedThrowables.Length + 1;
		OnEndSlowMotion();

		// Kai is spent by passing a negative amount to Increase.
		playerState.KaiPower.Increase(-telekinesisKaiCost);

		PauseTimers();

		gui.DisableKai();

		// The combat manager is locked on this player and a random telekinesis camera frames the
		// target's spawn point before subscribers receive the thrown object's transform.
		LWArenaManager.combatManager.Lock(this);
		lonewolfFx.TurnFullScreenFxOff();

		LWArenaManager.cameraManager.ActivateRandomCamera(
			LWCameraType.TELEKINESIS,
			Target.SpawnPoint,
			false);

		if (OnTelekinesisObjectThrownEvent != null) {
			OnTelekinesisObjectThrownEvent(telekinesisObject.transform);
		}
	}

	/*
	*
	*	PROJECTILES
	*
	*/
	void ChangeProjectileLevel()
	{
		// Crossbows use Arrow items; any other ranged weapon uses Knife.
		ItemTag specificAmmoTag =
			rangedWeapon.weaponData.HasTag(ItemTag.CrossBow) ? ItemTag.Arrow : ItemTag.Knife;
		// The level is read before FixRangedWeaponAmmoLevel, so the count is written back under
		// the old level. The item is then fetched at the level read after the fix.
		int fourArrowCount = playerState.Equipment.GetProjectileLevel(
			rangedWeapon.weaponData.WeaponClassId);
		int newPack = playerState.Equipment.FixRangedWeaponAmmoLevel(true);
		// When newPack is not positive, slot 0 is left as it is, with no new item and a zero
		// count.
		if (newPack > 0) {
			playerState.Equipment.UpdateItemCount<LWProjectileItem>(
				specificAmmoTag,
				fourArrowCount,
				projectilesInfo[0].count,
				false);
			
			projectilesInfo[0].projectile =
				playerState.Equipment.GetItem<LWProjectileItem>(
					specificAmmoTag,
					playerState.Equipment.GetProjectileLevel(
						rangedWeapon.weaponData.WeaponClassId),
					false);
			projectilesInfo[0].count = newPack;
			gui.rangedWeaponGui.UpdateProjectileLevel();
			gui.rangedWeaponGui.UpdateCounters(projectilesInfo);
		}
	}

	void UpdateProjectileCountInInventory() {
		// Crossbow slots map as 0 to standard arrows at the current level, 1 to poisoned and 2 to
		// explosive arrows at level 0. A scabbard syncs only knives from slot 0, and any other
		// weapon syncs nothing.
		if (rangedWeapon.weaponData.HasTag(ItemTag.CrossBow)) {
			playerState.Equipment.UpdateItemCount<LWProjectileItem>(
				ItemTag.Arrow,
				playerState.Equipment.GetProjectileLevel(
					rangedWeapon.weaponData.WeaponClassId),
				projectilesInfo[0].count,
				false);
			playerState.Equipment.UpdateItemCount<LWProjectileItem>(
				ItemTag.PoisonedArrow,
				0,
				projectilesInfo[1].count,
				false);
			playerState.Equipment.UpdateItemCount<LWProjectileItem>(
				ItemTag.ExplosiveArrow,
				0,
				projectilesInfo[2].count,
				false);
		} else if (rangedWeapon.weaponData.HasTag(ItemTag.Scabbard)) {
			playerState.Equipment.UpdateItemCount<LWProjectileItem>(
				ItemTag.Knife,
				playerState.Equipment.GetProjectileLevel(
					rangedWeapon.weaponData.WeaponClassId),
				projectilesInfo[0].count,
				false);
		}
	}

	void SetRangedWeaponSelectorVisibility() {
		// The selector is hidden only when every ammo slot is empty; nothing here shows it again.
		bool showSelector = true;
		foreach (ProjectileInfo projectileInfo in projectilesInfo) {
			if (projectileInfo.count > 0) {
				showSelector = false;
				break;
			}
		}
		if (showSelector) {
			gui.rangedActionSelector.gameObject.SetActive(false);
		}
		
	}
	
	void OnProjectileHit(LWProjectile projectile)
	{
		LWProjectileItem projectileItem;
		if (rangedWeapon.weaponData.HasTag(ItemTag.CrossBow)) {
			// The ammo slot follows the technique's debuff: POISONED uses slot 1, BURNING slot 2,
			// anything else slot 0. Only slot 0 moves to a new ammo level when it reaches zero.
			if (currentTechnique.Debuff == BuffId.POISONED) {
				projectileItem = projectilesInfo[1].projectile;
				projectilesInfo[1].count--;
			}
			else if (currentTechnique.Debuff == BuffId.BURNING) {
				projectileItem = projectilesInfo[2].projectile;
				projectilesInfo[2].count--;
			}
			else {
				projectileItem = projectilesInfo[0].projectile;
				projectilesInfo[0].count -= 1;
				if (projectilesInfo[0].count == 0) {
					ChangeProjectileLevel();
				}
			}
		}
		else {
			projectileItem = projectilesInfo[0].projectile;
			projectilesInfo[0].count -= 1;
			if (projectilesInfo[0].count == 0) {
				ChangeProjectileLevel();
			}
		}
		
		// Ammo is spent and the GUI refreshed before the target check, so a projectile reaching a
		// dead target still uses up its shot.
		gui.rangedWeaponGui.UpdateCounters(projectilesInfo);
		SetRangedWeaponSelectorVisibility();

		if (!projectile.Target.IsDead())
		{
			if (projectile.SuccessPercentage > 0f)
			{
				if (projectile.IsExplosive) {
					gfxManager.ExecuteGfx(currentTechnique.GfxDescs[0].gfx, projectile.transform.position);
					NotifyExplosiveArrowAttack(projectileItem, projectile.SuccessPercentage, projectile.Target);
				} else {
					NotifyCrossbowAttack(projectileItem, projectile.SuccessPercentage, projectile.Target);
				}
				// The parry reaction is sent only when the target parried an attack that is not
				// mortal.
				if (projectile.Target.skirmishData.defenseData.responseType == AttackResponseType.PARRY &&
					!projectile.Target.skirmishData.defenseData.isMortalAttack) {
					NotifyParryToFighter(projectile.Target);
				}
				DamageTarget(projectile.Target);
			} else {
				LWArenaManager.combatManager.NotifyFighter(projectile.Target, "ArrowMiss", null);
			}
		}
	}

	void NotifyDebuffs(AttackData attackData)
	{
		// One random roll is shared by every check below. With a roll of 0.3, a sunder chance of
		// 0.5 adds SUNDER_ARMOR; a weapon-specific chance of 0.2 fails; a weapon mod of 0.1 plus a
		// technique mod of 0.25 gives 0.35, so the technique debuff is added.
		float debuffProbability = UnityEngine.Random.value;
		float weaponDebuffProbabilityMod = 0f;

		if (attackData.attackTechnique.SunderArmorProbability > 0f &&
		      debuffProbability <= attackData.attackTechnique.SunderArmorProbability) {
			attackData.buffs.Add(BuffId.SUNDER_ARMOR);
		}

		// Attack buffs
		if (attackingWeapon != null) {
			LWWeapon weaponData = attackingWeapon.weaponData;
			if (weaponData.WeaponSpecificDebuff != BuffId.NONE &&
			    debuffProbability <= weaponData.WeaponSpecificDebuffProbabilityMod) {
				attackData.buffs.Add(weaponData.WeaponSpecificDebuff);
				// A weapon-specific debuff ends the method early, so the technique's own debuff is
				// skipped; sunder armor may already have been added.
				return;
			} else {
				weaponDebuffProbabilityMod = weaponData.DebuffProbabilityMod;
			}
		}
		if (attackData.attackTechnique.Debuff != BuffId.NONE) {

			weaponDebuffProbabilityMod += attackData.attackTechnique.DebuffProbabilityMod;

			if (debuffProbability <= weaponDebuffProbabilityMod) {
				attackData.buffs.Add(attackData.attackTechnique.Debuff);
			}
		}
	}

	void NotifyTelekinesisiDebuffs(LWTelekinesisThrowable throwable, AttackData attackData) {
		if (throwable.Debuff != BuffId.NONE) {
			// Each throwable rolls on its own, against only its own debuff probability.
			float debuffProbability = UnityEngine.Random.value;
			if (debuffProbability <= throwable.DebuffProbability) {
				attackData.buffs.Add(throwable.Debuff);
			}
		}
	}

	void DamageWeapon() {
		// The weapon wears only when the target took damage or parried. It loses 10% of the
		// target's outfit armor or parry armor, so an outfit armor of 20 costs 2 durability.
		if (Target.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE ||
		    Target.skirmishData.defenseData.responseType == AttackResponseType.PARRY) {
			if (IsDamageableWeapon(attackingWeapon)) {
				float damage = 0f;
				if (Target.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE) {
					damage = Target.GetOutfitArmor() * 0.1f;
				} else if (Target.skirmishData.defenseData.responseType == AttackResponseType.PARRY) {
					damage = Target.GetParryArmor() * 0.1f;
				}
				attackingWeapon.weaponData.Durability -= damage;
			}
		}
	}

	int GetMinDurabilityStep() {
		int outfitDurability = playerState.Equipment.Outfit.GetDurabilityStep();
		int mainWeaponDurability = playerState.Equipment.MainWeapon.GetDurabilityStep();
		int secondaryWeaponDurability = playerState.Equipment.SecondaryWeapon.GetDurabilityStep();

		// Returns the lowest durability step among the outfit and both equipped weapons.
		return Mathf.Min(outfitDurability, Mathf.Min(mainWeaponDurability, secondaryWeaponDurability));
	}
}
