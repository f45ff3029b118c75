using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// @cond FULL_DOC_INTERNAL
#region Class Documentation
/// <summary>
/// Enemy actions of special techniques, buffs and debuffs handled separately.
/// </summary>
#endregion
#pragma warning disable 1591
public class LWEnemyHandlers : MonoBehaviour
{
    #region attributes
    /// <summary>
    /// Resolved in Awake from the same GameObject. Every handler below dereferences it without a
    /// null check, so an LWEnemy component must sit beside this one.
    /// </summary>
    protected LWEnemy enemy;
    /// <summary>
    /// The fighter that was attacking when the barrier was set. Only that fighter's death removes
    /// the barrier.
    /// </summary>
    private LWFighter barrierCaster;
    #endregion

    #region methods
    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected virtual void Awake()
    {
        enemy = GetComponent<LWEnemy>();
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected void Start()
    {
        // Plain assignment, so this replaces any handler already stored in OnFinished. It runs in
        // Start so that Awake has already set enemy.
        enemy.enemyState.Health.OnFinished = enemy.OnHealthFinished;
    }

    #region Special Technique Handlers

#region Stunning Blow special technique
    /// <summary>
    /// Handles the actions received when the stunning special technique is activated.
    /// </summary>
    /// <param name="args">Arguments.</param>
    private void OnStunningSet(LWFighter.OnSetHandlerArgs args)
    {
        enemy.forceCriticAttack = true;
        enemy.canExecuteForcedAttack = false;

        // This forbids applying six sense to forced attack
        enemy.canBeSixthSenseTarget = false;

        // This forces the enemy to restart its full 100% time countdown
        enemy.tacticalTime.ResetCooldown();

        if (enemy.HasActiveBuff(BuffId.HOWL))
            enemy.RemoveBuff(enemy.GetActiveBuffByType(BuffId.HOWL));

        // Call AddStunned once damage has been dealt
        enemy.OnApplyDamageEvent += OnStunningApplyDamageEvent;
        // Both subscriptions are removed in OnStunningUnset. Setting stun twice without an unset
        // in between would run each handler twice per event.
        enemy.OnTacticalCooldownCompleteEvent += OnStunningCooldownComplete;

        // Play goggles innert fx
        enemy.GetGfx(args.buff.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = true;
        // Play goggles fx if initially stunned
        if(enemy.enemyState.InitialBuffs.Contains(BuffId.STUNNED))
			enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
    }

    /// <summary>
    /// Sets the target as stunned if damage is dealt and not KO.
    /// </summary>
    private void OnStunningApplyDamageEvent()
    {
        // A damaging attack ends the stun unless that attack itself carries STUNNED.
        if (!enemy.skirmishData.attackData.buffs.Contains(BuffId.STUNNED))
        {
            LWArenaManager.combatManager.achievementsInfo.kaiTacticianStarted = true;

            // Stop stum if damage is applied
            enemy.UnsetBehaviour(enemy.enemyState.Behaviour);
        }
    }

    /// <summary>
    /// Reset the timer without removing the stunned status.
    /// </summary>
    private void OnStunningReset()
    {
        // Restarts the time
        enemy.tacticalTime.ResetCooldown();
    }

    /// <summary>
    /// Ends the stun once the tactical countdown restarted in OnStunningSet has run out.
    /// </summary>
    private void OnStunningCooldownComplete()
    {
        // Stop stun for enemies that have expired their tactical time
        enemy.UnsetBehaviour(enemy.Behaviour);
    }

    /// <summary>
    /// Handles the actions received when the stunning special technique is deactivated.
    /// </summary>
    private void OnStunningUnset()
    {
        // Undoes OnStunningSet. The gfx steps below read the first descriptor of the current
        // Behaviour, so Behaviour must still be the stun buff when this runs.
        enemy.forceCriticAttack = false;
        enemy.canExecuteForcedAttack = true;
        enemy.OnApplyDamageEvent -= OnStunningApplyDamageEvent;
        enemy.OnTacticalCooldownCompleteEvent -= OnStunningCooldownComplete;

        // Stop fx
        enemy.DeactivateAllGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx);

        // Play the idle animation
        enemy.animationSequence.CrossFade(enemy.enemyState.StandardIdleAnimation);

        // Disable goggles innert fx
        enemy.GetGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = false;

        // Enable six sense to stun handler
        enemy.canBeSixthSenseTarget = true;
    }

    /// <summary>
    /// Stunning goggles effect.
    /// </summary>
    private void EnableStunFx()
    {
        enemy.ActivateGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx);
        enemy.GetGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = true;
    }

    /// <summary>
    /// Stunning goggles effect.
    /// </summary>
    private void DisableStunFx()
    {
        enemy.DeactivateAllGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx);
        enemy.GetGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = false;
    }
#endregion

#region Cripple special technique
    /// <summary>
    /// Handles the actions received when the cripple special technique is activated.
    /// </summary>
    /// <param name="args">Arguments.</param>
    private void OnCrippleSet(LWFighter.OnSetHandlerArgs args)
    {
        enemy.forceDodge = true;
        // Each idle entry fades the cripple fx in, and each idle exit fades it out. Both hooks are
        // removed in OnCrippleUnset.
        enemy.OnIdleEnter += EnableCrippleFx;
        enemy.OnIdleExit += DisableCrippleFx;

        // The gfx object is switched on directly. Its DissolverFx then drives visibility from the
        // idle hooks.
        enemy.GetGfx(args.buff.gfxDescriptors[0].gfx).gameObject.SetActive(true);
    }

    /// <summary>
    /// Handles the actions received when the cripple special technique is deactivated.
    /// </summary>
    private void OnCrippleUnset()
    {
        enemy.forceDodge = false;
        // Runs before Behaviour changes, because StopCrippleFx reads the first gfx descriptor of
        // the current Behaviour.
        StopCrippleFx();
        enemy.OnIdleEnter -= EnableCrippleFx;
        enemy.OnIdleExit -= DisableCrippleFx;

        // Play the idle animation
        enemy.animationSequence.CrossFade(enemy.enemyState.StandardIdleAnimation);
    }

    private void EnableCrippleFx()
    {
        enemy.PlaySound("sfx_debuff_cripple");
        enemy.GetGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx).GetComponent<DissolverFx>().FadeIn();
    }

    private void DisableCrippleFx()
    {
        enemy.GetGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx).GetComponent<DissolverFx>().FadeOut();
    }

    private void StopCrippleFx()
    {
        enemy.GetGfx(enemy.enemyState.Behaviour.gfxDescriptors[0].gfx).GetComponent<DissolverFx>().DisableAfterFadeOut();
    }
#endregion

#region Hardened Skin special technique
    /// <summary>
    /// Handles the actions received when the hardened skin special technique is activated.
    /// </summary>
    /// <param name="args">Arguments.</param>
    private void OnSacrificeSet(LWFighter.OnSetHandlerArgs args)
    {
        // Every change made here is reversed in OnSacrificeUnset.
        enemy.canBeSixthSenseTarget = false;
        enemy.HeavyDamageImmune = true;
        foreach (LWEnemySpecialTechnique tech in enemy.enemyState.SpecialTechniques)
            tech.selectable = false;

        // Sets frenzy sprite
        enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);

        GetComponent<FrenzyFx>().StartFrenzyFx();

        // Sets the declaration idle animation
        StartCoroutine(PlayIdleAnimation());

        // Sets timer for continuous healing
        enemy.CreateTimer(args.buff, 1.0f, ApplySacrifice);
    }

    /// <summary>
    /// Applies the sacrifice healing. Called by timer.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="args">Arguments.</param>
    private void ApplySacrifice(object sender, EventArgs args)
    {
        LWModifierSetTimer timer = sender as LWModifierSetTimer;
        // The timer is restarted on each tick, and that restart is what makes it repeat.
        timer.Restart();
        LWBuff buff = timer.ModifierSet as LWBuff;
        float hpPerSecond = buff.GetModifier(LWTargetAttribute.HEALTH_REFILL_POINTS_PER_SECOND).value;

        // Only displays the amount and leaves health unchanged. For example, 12.4 per second shows
        // as -12.
        enemy.gui.ShowDebuffDamagePoints(Mathf.RoundToInt(-hpPerSecond));
    }

    protected IEnumerator PlayIdleAnimation()
    {
        // Waits one frame before acting.
        yield return null;

        enemy.PlayIdleAnimation(true);
    }

    protected IEnumerator PlayStandardIdleAnimation()
    {
        yield return null;

        enemy.PlayStandardIdleAnimation();
    }

    protected IEnumerator ApplyStunAfterSacrifice()
    {
        yield return null;

        enemy.ApplyDebuff(BuffId.STUNNED, true);
        enemy.PlayIdleAnimation(true);
        EnableStunFx();
    }

    /// <summary>
    /// Handles the actions received when the hardened skin special technique is deactivated.
    /// </summary>
    private void OnSacrificeUnset()
    {
        enemy.canBeSixthSenseTarget = true;
        enemy.HeavyDamageImmune = false;
        // Looks the timer up through the current Behaviour, which must be the same buff that
        // OnSacrificeSet passed to CreateTimer.
        enemy.RemoveTimer(enemy.Behaviour, ApplySacrifice);
        foreach (LWEnemySpecialTechnique tech in enemy.enemyState.SpecialTechniques)
            tech.selectable = true;

        enemy.StopLoopingGfx(enemy.Behaviour.gfxDescriptors[0].gfx);
        GetComponent<FrenzyFx>().EndFrenzyFx();

        // Applies stun status after Sacrifice
        if (!enemy.IsDead())
        {
            // A living enemy always ends Sacrifice stunned, one frame later.
            enemy.actionRateTimer = 0;
            StartCoroutine(ApplyStunAfterSacrifice());
        }
    }
#endregion
#endregion

    #region Buff Handlers
    #region Bleeding
    /// <summary>
    /// Handles the actions received when poisoning begins.
    /// </summary>
    private void OnPoisonedSet(LWFighter.OnSetHandlerArgs args)
    {
        LWBuff buff = args.buff as LWBuff;

        // Sets bleedingwound resource
        if (buff.gfxDescriptors.Length > 0)
            enemy.ActivateGfx(buff.gfxDescriptors[0].gfx);

        // Sets timer for continuous healing
        enemy.CreateTimer(buff, buff.GetModifier(LWTargetAttribute.HEALTH_REFILL_RATE).value, ApplyBleeding);
    }

    /// <summary>
    /// Applies the healing given by bleeding. Called by timer.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="args">Arguments.</param>
    private void ApplyBleeding(object sender, EventArgs args)
    {
        LWModifierSetTimer timer = sender as LWModifierSetTimer;
        timer.Restart();
        LWBuff buff = timer.ModifierSet as LWBuff;
        float hpPerPulse = buff.GetModifier(LWTargetAttribute.HEALTH_REFILL_POINTS).value;

        // GUNZAR_ENHANCED_DEFENSE flips the sign of the pulse. With hpPerPulse = -5, health
        // normally changes by -5 and 5 is shown as debuff damage. With that buff, health changes
        // by +5 and 5 is shown as cure points.
        if (enemy.HasActiveBuff(BuffId.GUNZAR_ENHANCED_DEFENSE))
            enemy.enemyState.Health.Increase(-hpPerPulse);
        else
            enemy.enemyState.Health.Increase(hpPerPulse);

        // Any bleeding pulse ends an active stun.
        if (enemy.Behaviour != null && enemy.Behaviour.id == BuffId.STUNNED)
            enemy.UnsetBehaviour(enemy.Behaviour);

        if (enemy.HasActiveBuff(BuffId.GUNZAR_ENHANCED_DEFENSE))
            LWArenaManager.guiManager.playerGui.ShowEnemyCurePoints(enemy.headTransform, enemy.headTransform.position.y, Mathf.RoundToInt(-hpPerPulse));
        else
            enemy.gui.ShowDebuffDamagePoints(Mathf.RoundToInt(-hpPerPulse));

        // Sets bleeding FX
        if (buff.gfxDescriptors.Length > 1)
            enemy.ActivateGfx(buff.gfxDescriptors[1].gfx);
    }

    /// <summary>
    /// Sets the hemorrhage.
    /// </summary>
    /// <param name="args">Arguments.</param>
    private void OnHemorrhageSet(LWFighter.OnSetHandlerArgs args)
    {
        // Removes bleeding if any.
        if (enemy.HasActiveDebuff(BuffId.BLEEDING))
            enemy.RemoveDebuff(enemy.GetActiveDebuffByType(BuffId.BLEEDING));

        // Bleeding is removed first, so hemorrhage never runs alongside it.
        OnPoisonedSet(args);

        GetComponent<BleedingManager>().EnableGroundBleeding();
    }

    /// <summary>
    /// Handles the actions received when bleeding begins.
    /// </summary>
    /// <param name="args">Arguments.</param>
    private void OnBleedingSet(LWFighter.OnSetHandlerArgs args)
    {
        // The effect for hemorrhage has priority
        if (enemy.HasActiveDebuff(BuffId.HEMORRHAGE))
        {
            // While hemorrhage is active, a new bleeding only restarts the hemorrhage timer. The
            // bleeding buff itself is never added.
            enemy.ResetBuffTimer(enemy.GetActiveDebuffByType(BuffId.HEMORRHAGE));
            args.skipBuffAddition = true;
            enemy.ShowBuff(BuffId.HEMORRHAGE, false);
        }
        else
        {
            LWBuff buff = args.buff as LWBuff;

            // Sets bleeding resource
            if (buff.gfxDescriptors.Length > 0)
                enemy.ActivateGfx(buff.gfxDescriptors[0].gfx);

            // Sets timer for continuous healing
            enemy.CreateTimer(buff, buff.GetModifier(LWTargetAttribute.HEALTH_REFILL_RATE).value, ApplyBleeding);

            GetComponent<BleedingManager>().EnableGroundBleeding();
        }
    }

    /// <summary>
    /// Handles the actions received when bleeding resets.
    /// </summary>
    /// <param name="args">Arguments.</param>
    private void OnBleedingReset(LWFighter.OnSetHandlerArgs args)
    {
        // When bleeding resets, it escalates into hemorrhage. skipBuffAddition keeps the old
        // bleeding from being re-added.
        enemy.RemoveDebuff(args.buff);
        enemy.ApplyDebuff(BuffId.HEMORRHAGE);

        GetComponent<BleedingManager>().EnableGroundBleeding();
        args.skipBuffAddition = true;
    }

    /// <summary>
    /// Handles the actions received when bleeding concludes.
    /// </summary>
    private void OnBleedingUnset(LWBuff debuff)
    {
        enemy.RemoveTimer(debuff, ApplyBleeding);

        if (debuff.gfxDescriptors.Length > 0)
            enemy.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);

        // Ground bleeding is switched off only when the id is the default value or HEMORRHAGE.
        // Pause and resume below follow the same rule.
        if (debuff.id == default(BuffId) || debuff.id == BuffId.HEMORRHAGE)
            GetComponent<BleedingManager>().DisableGroundBleeding();
    }

    private void OnBleedingPause(LWBuff debuff)
    {
        enemy.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);

        if (debuff.id == default(BuffId) || debuff.id == BuffId.HEMORRHAGE)
            GetComponent<BleedingManager>().DisableGroundBleeding();
    }

    private void OnBleedingResume(LWBuff debuff)
    {
        enemy.ActivateGfx(debuff.gfxDescriptors[0].gfx);

        if (debuff.id == default(BuffId) || debuff.id == BuffId.HEMORRHAGE)
            GetComponent<BleedingManager>().EnableGroundBleeding();
    }
    #endregion

    #region Refill
    /// <summary>
    /// Sets the refill.
    /// </summary>
    /// <param name="args">Arguments.</param>
    private void OnRefillSet(LWFighter.OnSetHandlerArgs args)
    {
        enemy.PlaySound("sfx_vordak_healing");

        enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
        enemy.GetGfx(args.buff.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = true;

        // Removes debuffs
        for (int i = 0; i < enemy.ActiveDebuffs.Count; )
            if (!enemy.ActiveDebuffs[i].persistent)
            {
                enemy.RemoveDebuff(enemy.ActiveDebuffs[i]);
                i = 0;
            }
            else
                i++;

        // Also clears the current behaviour, such as a stun.
        if (enemy.Behaviour != null)
            enemy.UnsetBehaviour(enemy.Behaviour);
    }

    /// <summary>
    /// Handles the actions received when healing concludes.
    /// </summary>
    /// <param name="buff">Buff.</param>
    private void OnRefillUnset(LWBuff buff)
    {
        enemy.StopLoopingGfx(buff.gfxDescriptors[0].gfx);

        enemy.GetGfx(buff.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = false;
    }
    #endregion

    #region Barrier

    private void OnBarrierSet()
    {
        barrierCaster = LWArenaManager.combatManager.GetAttackingEnemy();
        // The static event holds a reference to this component until OnBarrierUnset removes it.
        // The handler runs for every enemy death.
        LWEnemy.OnEnemyDeathEvent += RemoveBarrier;
    }

    private void OnBarrierUnset()
    {
        LWEnemy.OnEnemyDeathEvent -= RemoveBarrier;
    }

    /// <summary>
    /// The parameter hides the field, so the field is reached through this.enemy.
    /// </summary>
    private void RemoveBarrier(LWFighter enemy, bool isFinishingDeath)
    {
        if (enemy == barrierCaster)
            this.enemy.RemoveBuff(this.enemy.GetBuffByType(BuffId.BARRIER));
    }

    #endregion

#region Disarmed
    private void OnDisarmedSet(LWFighter.OnSetHandlerArgs args)
    {
        // Disarm has no effect while FRENZY is active.
        if (!enemy.HasActiveDebuff(BuffId.FRENZY))
        {
            enemy.canExecuteForcedAttack = false;
            enemy.disarmed = true;
            enemy.mainWeapon.gameObject.AddComponent<PhantomWeaponFX>();
            // Disable innert fxs
            enemy.mainWeapon.GetComponent<LWEnemyWeapon>().DisableFxs();
            enemy.OnIdleEnter += EnableDisarmedFx;
            enemy.OnIdleExit += DisableDisarmedFx;

            enemy.GetGfx(args.buff.gfxDescriptors[0].gfx).gameObject.SetActive(true);
        }
    }

    private void OnDisarmedUnset()
    {
        PhantomWeaponFX phantom = enemy.mainWeapon.GetComponent<PhantomWeaponFX>();
        // No PhantomWeaponFX means the disarm was never applied, for example because frenzy
        // blocked it, so there is nothing to undo.
        if (phantom == null)
            return;
        enemy.canExecuteForcedAttack = true;
        enemy.disarmed = false;
        phantom.RemoveEffect();
        enemy.mainWeapon.GetComponent<LWEnemyWeapon>().EnableFxs();
        StopDisarmedFx();
        enemy.OnIdleEnter -= EnableDisarmedFx;
        enemy.OnIdleExit -= DisableDisarmedFx;
    }
#endregion

#region Frenzy modifier
    private void OnEndlessFrenzySet(LWFighter.OnSetHandlerArgs args)
    {
        GetComponent<FrenzyFx>().StartFrenzyFx();
        // Endless frenzy uses the second gfx descriptor, not the first.
        enemy.ActivateGfx(args.buff.gfxDescriptors[1].gfx);
    }

    private void OnEndlessFrenzyUnset(LWBuff behaviour)
    {
        GetComponent<FrenzyFx>().EndFrenzyFx();
        enemy.StopLoopingGfx(behaviour.gfxDescriptors[1].gfx);        
    }
#endregion

    protected void EnableGfx(LWFighter.OnSetHandlerArgs args)
    {
        enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
    }

    private void DisableGfx(LWBuff debuff)
    {
        enemy.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);
    }
    #endregion

    /// <summary>
    /// Animates the global brightness towards kaiBrightness over the given number of seconds.
    /// </summary>
    public void DarkenEnvironment(float seconds)
    {
        // Darkens environment while doing special technique
        LWShaderGlobals.singleton.AnimateBrightness(LWShaderGlobals.singleton.kaiBrightness, seconds);
    }


    public void RestoreEnvironmentColor(float seconds)
    {
        // Restore environment color to normal after doing special technique attack
        LWShaderGlobals.singleton.RestoreBrightness(seconds);
    }

    #region Disarmed FX
    private void EnableDisarmedFx()
    {
        enemy.PlaySound("sfx_debuff_cripple");
        // Reads the descriptor from the DISARMED buff, not from Behaviour, so that buff must still
        // be present when the idle hooks fire.
        enemy.GetGfx(enemy.GetBuffByType(BuffId.DISARMED).gfxDescriptors[0].gfx).GetComponent<DissolverFx>().FadeIn();
    }

    private void DisableDisarmedFx()
    {
        enemy.GetGfx(enemy.GetBuffByType(BuffId.DISARMED).gfxDescriptors[0].gfx).GetComponent<DissolverFx>().FadeOut();
    }

    private void StopDisarmedFx()
    {
        enemy.GetGfx(enemy.GetBuffByType(BuffId.DISARMED).gfxDescriptors[0].gfx).GetComponent<DissolverFx>().DisableAfterFadeOut();
    }
    #endregion
    #endregion

}
#pragma warning restore 1591
/// @endcond 
