/*
 * Reacts to buffs and debuffs on the Lone Wolf player. For each effect, handlers turn gfx, sounds
 * and GUI selector locks on or off, subscribe to or drop player and enemy events, and change
 * player flags, timers and cooldowns. Awake caches the player and its fx components, so every
 * handler needs Awake to have run first. Some state is shared across calls: the survival refill
 * points and first target, the infection damage counter, and the shadow counter and shadow power.
 * Set handlers add subscriptions that the matching Unset handlers remove. survivalFlowFxs is
 * filled only in OnSurvivalSet, so survival pause, unset and refill depend on it having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LWPlayerHandlers : MonoBehaviour
{
    private enum SurvivalFxType
    {
        SURVIVAL_LOOP,
        SURVIVAL_EXPLOSION
    }

    /// <summary>
    /// Cached in Awake. Every handler reads and changes player state through this reference.
    /// </summary>
    private LWPlayer player;

    /// <summary>
    /// Fx manager on the same GameObject. It drives the camouflage fades, the weapon skill glow,
    /// the shadow transition and the freeze effect.
    /// </summary>
    private LoneWolfFxManager lonewolfFx;

    /// <summary>
    /// Drives the dark aura gfx, which are created, stopped and played by the shadow handlers.
    /// </summary>
    private LoneWolfShadowFX shadowFx;

    /// <summary>
    /// Multiplier for each infection tick. OnInfectionSet resets it to 1, and each ApplyInfection
    /// tick raises it by one until it reaches maxInfectionDamageCounter.
    /// </summary>
    private int infectionDamageCounter = 1;

    /// <summary>
    /// Upper bound for infectionDamageCounter. If it is 1 or less, the counter never grows and
    /// every tick deals the base amount.
    /// </summary>
    public int maxInfectionDamageCounter;

    public LWPrecisionSwipeQTEDescriptor impalePrecisionQteDescriptor;

    public LWSwipeQTEDescriptor impaleSwipeQteDescriptor;

    /// <summary>
    /// Survival healing gathered from damage the player deals. SurvivalRefill pays it out and sets
    /// it back to zero.
    /// </summary>
    private float survivalRefillPointsCounter;

    /// <summary>
    /// Taken from the fx manager in OnSurvivalSet. It is indexed by enemy spawn-point index, and
    /// the fixed loops over it assume at least three entries.
    /// </summary>
    private SurvivalFlowFx[] survivalFlowFxs;

    /// <summary>
    /// The enemy whose flow effect carries the SurvivalRefill callback. Null means the next hit
    /// starts a new batch; SurvivalRefill clears it after each payout.
    /// </summary>
    private LWFighter survivalFlowFxFirstTarget;

    /// <summary>
    /// Number of times OnShadowSet has run. A value of 1 builds the shadow bar, and the fourth
    /// shadow unset kills the player.
    /// </summary>
    private int shadowCounter;

    /// <summary>
    /// Power shown on the shadow bar and fed to the shadow updater. It is built once, when
    /// shadowCounter first reaches 1.
    /// </summary>
    private LWConsumablePower shadowPower;

    private void OnDestroy()
    {
        // The enemy damage event is static, so the handler must be dropped here or the destroyed
        // component would still be called. Removing a handler that was never added does nothing.
        LWEnemy.OnEnemyDamageEvent -= SurvivalDamage;
    }

    private void Awake()
    {
        player = base.GetComponent<LWPlayer>();
        lonewolfFx = base.GetComponent<LoneWolfFxManager>();
        shadowFx = base.GetComponent<LoneWolfShadowFX>();
    }

    private void OnElixirPaused(LWBuff buff)
    {
        // Pausing the elixir hides the shared elixir effect in the same way unset does.
        OnElixirUnset();
    }

    private void OnElixirResumed(LWBuff buff)
    {
        // Resume shows the fixed "Refill_Elixir_Fx" gfx again and re-enables its idle toggle,
        // matching ActivateElixirFx apart from the drink variant.
        player.ActivateGfx("Refill_Elixir_Fx");
        player.GetGfx("Refill_Elixir_Fx").GetComponent<LoneWolfEnableOnIdleFx>().enabled = true;
    }

    private void OnCamouflageSet(LWFighter.OnSetHandlerArgs args)
    {
        // Enemies get the camouflage debuff first, then every gfx listed on the buff is shown.
        LWArenaManager.combatManager.ApplyDebuffToAllEnemies(BuffId.CAMOUFLAGE);
        LWBuff buff = args.buff;
        foreach (GfxDescriptor gfxDescriptor in buff.gfxDescriptors)
        {
            player.ActivateGfx(gfxDescriptor.gfx);
        }
        // One-second fade in; both colours are black at 80% alpha.
        StartCoroutine(lonewolfFx.StartCamouflageFx(1f, new Color(0f, 0f, 0f, 0.8f), new Color(0f, 0f, 0f, 0.8f)));
    }

    private void OnCamouflageUnset()
    {
        // The buff is looked up rather than passed in, so camouflage must still be active when
        // this runs. Pause reuses this method.
        LWBuff lWBuff = player.GetActiveBuffByType(BuffId.CAMOUFLAGE);
        foreach (GfxDescriptor gfxDescriptor in lWBuff.gfxDescriptors)
        {
            player.StopLoopingGfx(gfxDescriptor.gfx);
        }
        StartCoroutine(lonewolfFx.EndCamouflageFx(1f));
    }

    private void OnCamouflagePause(LWBuff buff)
    {
        OnCamouflageUnset();
    }

    private void OnCamouflageResume(LWBuff buff)
    {
        foreach (GfxDescriptor gfxDescriptor in buff.gfxDescriptors)
        {
            player.ActivateGfx(gfxDescriptor.gfx);
        }
        // The flag stops the fade from starting a second time if it is still running from before
        // the pause.
        if (!lonewolfFx.camouflageFxStarted)
        {
            StartCoroutine(lonewolfFx.StartCamouflageFx(1f, new Color(0f, 0f, 0f, 0.8f), new Color(0f, 0f, 0f, 0.8f)));
        }
    }

    private void OnSixthSenseSet()
    {
        player.lonewolfFx.TurnFullScreenFxOn();
    }

    private void OnSixthSenseUnset()
    {
        player.lonewolfFx.TurnFullScreenFxOff();
    }

    private void OnSurvivalSet(LWFighter.OnSetHandlerArgs args)
    {
        // While survival is active, every enemy damage event goes to SurvivalDamage.
        // OnSurvivalUnset and OnDestroy remove the subscription.
        LWEnemy.OnEnemyDamageEvent += SurvivalDamage;
        LWBuff buff = args.buff;
        string gfxName = buff.gfxDescriptors[0].gfx;
        player.ActivateGfx(gfxName);
        survivalFlowFxs = player.GetComponent<LoneWolfFxManager>().survivalFlowFxs;
        // There are three flow effects, one per enemy spawn point, and each starts following
        // whenever the player finishes an attack.
        for (int i = 0; i < 3; i++)
        {
            player.OnAttackFinished += survivalFlowFxs[i].StartFollow;
        }
        player.GetGfx(gfxName).GetComponent<LoneWolfEnableOnIdleFx>().enabled = true;
    }

    private void OnSurvivalUnset()
    {
        LWEnemy.OnEnemyDamageEvent -= SurvivalDamage;
        // The buff is read before cleanup because it holds the gfx name to deactivate.
        LWBuff activeBuffByType = player.GetActiveBuffByType(BuffId.SURVIVAL);
        for (int i = 0; i < 3; i++)
        {
            player.OnAttackFinished -= survivalFlowFxs[i].StartFollow;
        }
        string gfx = activeBuffByType.gfxDescriptors[0].gfx;
        player.DeactivateAllGfx(gfx);
        player.GetGfx(gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = false;
    }

    private void OnSurvivalPause(LWBuff buff)
    {
        string gfx = buff.gfxDescriptors[0].gfx;
        player.DeactivateAllGfx(gfx);
        player.GetGfx(gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = false;
        // Pause stops only the visuals. The OnAttackFinished subscriptions, the damage
        // subscription and the gathered refill points all stay in place.
        for (int i = 0; i < 3; i++)
        {
            survivalFlowFxs[i].GetComponent<LWGfx>().StopAll();
        }
    }

    private void OnSurvivalResume(LWBuff buff)
    {
        string gfxName = buff.gfxDescriptors[0].gfx;
        player.ActivateGfx(gfxName);
        player.GetGfx(gfxName).GetComponent<LoneWolfEnableOnIdleFx>().enabled = true;
    }

    private void SurvivalDamage(LWFighter enemy)
    {
        // Dodged attacks add nothing, and neither does damage dealt while the player is dead.
        if (enemy.skirmishData.defenseData.responseType != AttackResponseType.DODGE && !player.IsDead())
        {
            // For example, an enemy that took 40 damage with a multiplier of 0.25 adds 10 points.
            survivalRefillPointsCounter += (float)enemy.skirmishData.defenseData.damagePointsTaken * player.playerState.SurvivalRefillMultiplier;
            // The enemy's spawn-point index picks the flow effect, so that index must fall inside
            // the array.
            SurvivalFlowFx survivalFlowFx = survivalFlowFxs[LWArenaManager.combatManager.GetEnemySpawnPointIndex(enemy)];
            Action onTargetReached = null;
            // Only the first enemy hit in a batch gets the refill callback; later hits pass null.
            // Example: hits on A then B add 10 and 6 points, and when A's flow reaches the player,
            // 16 is healed at once.
            if (survivalFlowFxFirstTarget == null || survivalFlowFxFirstTarget == enemy)
            {
                onTargetReached = SurvivalRefill;
                survivalFlowFxFirstTarget = enemy;
            }
            survivalFlowFx.Init(enemy.bodyTransform, player.bodyTransform, onTargetReached, SurvivalFlowStarted);
        }
    }

    private void SurvivalRefill()
    {
        // Read before the death check because the burst gfx needs it. It is null if survival ended
        // before the flow arrived, and then the burst is skipped.
        LWBuff activeBuffByType = player.GetActiveBuffByType(BuffId.SURVIVAL);
        if (!player.IsDead())
        {
            player.GetAchievementsInfo().cureAction = true;
            player.playerState.Health.Increase(survivalRefillPointsCounter);
            // The popup shows the rounded amount, so 16.4 is shown as 16.
            player.gui.ShowPlayerCurePoints(player.headTransform, player.headTransform.position.y, Mathf.RoundToInt(survivalRefillPointsCounter));
            if (activeBuffByType != null)
            {
                player.ActivateGfx(activeBuffByType.gfxDescriptors[1].gfx);
            }
            // The counter is cleared only when healing was applied. If the player is dead, the
            // points stay.
            survivalRefillPointsCounter = 0f;
        }
        // All three flows are stopped whether or not healing happened, and the batch is closed by
        // clearing the first target.
        for (int i = 0; i < 3; i++)
        {
            survivalFlowFxs[i].GetComponent<LWGfx>().StopAll();
        }
        survivalFlowFxFirstTarget = null;
    }

    private void SurvivalFlowStarted()
    {
        player.PlaySound("sfx_lonewolf_kay_survival_02");
    }

    private void AddWeaponSkillModifiersToTechnique(LWItemTechnique technique)
    {
        // The set is keyed "WeaponSkill", which RemoveModifierSet relies on. The recursion reaches
        // child techniques at any depth.
        technique.ModifierManager.AddModifierSet("WeaponSkill", player.playerState.WeaponSkillModifierSet);
        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            AddWeaponSkillModifiersToTechnique(childTechnique);
        }
    }

    private void RemoveWeaponSkillModifiersFromTechnique(LWItemTechnique technique)
    {
        technique.ModifierManager.RemoveModifierSet("WeaponSkill");
        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            RemoveWeaponSkillModifiersFromTechnique(childTechnique);
        }
    }

    private void OnWeaponSkillShowStandardEquipment()
    {
        // Subscribed only while weapon skill is set. It restores the glow and the loop gfx when
        // standard equipment is shown again.
        lonewolfFx.TurnOnWeaponSkill(player.weaponSkillColor);
        LWBuff activeBuffByType = player.GetActiveBuffByType(BuffId.WEAPON_SKILL);
        player.ActivateGfx(activeBuffByType.gfxDescriptors[0].gfx);
    }

    private void OnWeaponSkillHideStandardEquipment()
    {
        // Needs the WEAPON_SKILL buff still active to find the gfx name. OnWeaponSkillUnset calls
        // this last for the same reason.
        lonewolfFx.TurnOffWeaponSkill();
        LWBuff activeBuffByType = player.GetActiveBuffByType(BuffId.WEAPON_SKILL);
        player.StopLoopingGfx(activeBuffByType.gfxDescriptors[0].gfx);
    }

    private void OnWeaponSkillSet(LWFighter.OnSetHandlerArgs args)
    {
        player.OnShowStandardEquipment += OnWeaponSkillShowStandardEquipment;
        player.OnHideStandardEquipment += OnWeaponSkillHideStandardEquipment;
        // The weapon data and every Attack-tagged technique, along with their children, get the
        // same modifier set. Unset removes it by the same key.
        player.mainWeapon.weaponData.ModifierManager.AddModifierSet("WeaponSkill", player.playerState.WeaponSkillModifierSet);
        List<LWItemTechnique> techniques = player.playerState.GetTechniques(player.mainWeapon.weaponData);
        foreach (LWItemTechnique item in techniques)
        {
            if (item.HasTag(LWItemTechniqueTags.Attack))
            {
                AddWeaponSkillModifiersToTechnique(item);
            }
        }
        lonewolfFx.TurnOnWeaponSkill(player.weaponSkillColor);
        LWBuff buff = args.buff;
        player.ActivateGfx(buff.gfxDescriptors[0].gfx);
    }

    private void OnWeaponSkillUnset()
    {
        player.OnShowStandardEquipment -= OnWeaponSkillShowStandardEquipment;
        player.OnHideStandardEquipment -= OnWeaponSkillHideStandardEquipment;
        // Mirrors Set step for step, then reuses the hide handler to turn the visuals off.
        player.mainWeapon.weaponData.ModifierManager.RemoveModifierSet("WeaponSkill");
        List<LWItemTechnique> techniques = player.playerState.GetTechniques(player.mainWeapon.weaponData);
        foreach (LWItemTechnique technique in techniques)
        {
            if (technique.HasTag(LWItemTechniqueTags.Attack))
            {
                RemoveWeaponSkillModifiersFromTechnique(technique);
            }
        }
        OnWeaponSkillHideStandardEquipment();
    }

    private void OnStunningSet(LWFighter.OnSetHandlerArgs args)
    {
        // Stunning forces critical attacks, locks facing and resets the cooldown. The wake-up
        // condition always returns false, so the player does not wake up on their own.
        player.forceCriticAttack = true;
        player.lockOrientation = true;
        player.ResetCooldown();
        // Landing damage, finishing the tactical cooldown or starting a strangle hold each end the
        // behaviour.
        player.OnApplyDamageEvent += OnStunningApplyDamageEvent;
        player.OnTacticalCooldownCompleteEvent += OnStunningCooldownComplete;
        player.OnStrangleHoldStartEvent += OnStunningCooldownComplete;
        player.WakeUpCondition = StunningWakeUpCondition;
        player.GetGfx(args.buff.gfxDescriptors[0].gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = true;
    }

    private void OnStunningApplyDamageEvent()
    {
        // An attack that did not carry STUNNED flags the achievement and ends the behaviour.
        // Attacks that stun keep it running.
        if (!player.skirmishData.attackData.buffs.Contains(BuffId.STUNNED))
        {
            LWArenaManager.combatManager.achievementsInfo.kaiTacticianStarted = true;
            player.UnsetBehaviour(player.playerState.Behaviour, true);
        }
    }

    private void OnStunningCooldownComplete()
    {
        player.UnsetBehaviour(player.Behaviour, true);
    }

    /// <summary>
    /// Always false. Stunning, cripple and petrified all install it as WakeUpCondition and put back
    /// null when they end.
    /// </summary>
    private bool StunningWakeUpCondition()
    {
        return false;
    }

    private void OnStunningReset()
    {
        player.ResetCooldown();
    }

    private void OnStunningUnset()
    {
        player.forceCriticAttack = false;
        player.lockOrientation = false;
        player.OnApplyDamageEvent -= OnStunningApplyDamageEvent;
        player.OnTacticalCooldownCompleteEvent -= OnStunningCooldownComplete;
        player.OnIdleEnter -= EnableStunFx;
        player.OnIdleExit -= DisableStunFx;
        player.OnStrangleHoldStartEvent -= OnStunningCooldownComplete;
        player.WakeUpCondition = null;
        // Reads playerState.Behaviour, so it must still point to the stunning behaviour when unset
        // runs.
        player.DeactivateAllGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx);
        player.GetGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = false;
        player.PlayStandardIdleAnimation();
    }

    private void EnableStunFx()
    {
        player.GetGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx).enabled = true;
        player.ActivateGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx);
    }

    private void DisableStunFx()
    {
        player.GetGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx).enabled = false;
        player.DeactivateAllGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx);
    }

    private void OnCrippleSet(LWFighter.OnSetHandlerArgs args)
    {
        player.lockOrientation = true;
        player.WakeUpCondition = StunningWakeUpCondition;
        // Entering idle fades the cripple effect in and leaving idle fades it out. Unset removes
        // both handlers after asking for a final fade out.
        player.OnIdleEnter += EnebleCrippleFx;
        player.OnIdleExit += DisableCrippleFx;
        player.GetGfx(args.buff.gfxDescriptors[0].gfx).gameObject.SetActive(true);
    }

    private void OnCrippleUnset()
    {
        player.lockOrientation = false;
        player.WakeUpCondition = null;
        StopCrippleFx();
        player.OnIdleEnter -= EnebleCrippleFx;
        player.OnIdleExit -= DisableCrippleFx;
        player.PlayStandardIdleAnimation();
    }

    private void EnebleCrippleFx()
    {
        // Plays the cripple sound every time the player enters idle while crippled.
        player.PlaySound("sfx_debuff_cripple");
        player.GetGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx).GetComponent<DissolverFx>().FadeIn();
    }

    private void DisableCrippleFx()
    {
        player.GetGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx).GetComponent<DissolverFx>().FadeOut();
    }

    private void StopCrippleFx()
    {
        player.GetGfx(player.playerState.Behaviour.gfxDescriptors[0].gfx).GetComponent<DissolverFx>().DisableAfterFadeOut();
    }

    private void OnPoisonedSet(LWFighter.OnSetHandlerArgs args)
    {
        LWBuff buff = args.buff;
        // The gfx is optional. The timer period comes from the HEALTH_REFILL_RATE modifier, and
        // ApplyBleeding is the tick handler shared by poisoned, bleeding and hemorrhage.
        if (buff.gfxDescriptors.Length > 0)
        {
            player.ActivateGfx(buff.gfxDescriptors[0].gfx);
        }
        player.CreateTimer(buff, buff.GetModifier(LWTargetAttribute.HEALTH_REFILL_RATE).value, ApplyBleeding);
    }

    private void OnDoomFlameSet(LWFighter.OnSetHandlerArgs args)
    {
        LWBuff buff = args.buff;
        if (buff.gfxDescriptors.Length > 0)
        {
            player.ActivateGfx(buff.gfxDescriptors[0].gfx);
        }
        player.GetGfx(buff.gfxDescriptors[0].gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = true;
        StartCoroutine(UpdateBarsOnDoomFlameSet());
    }

    private void ApplyBleeding(object sender, EventArgs args)
    {
        // Each tick restarts its own timer, which keeps it repeating until the timer is removed on
        // unset.
        LWModifierSetTimer lWModifierSetTimer = sender as LWModifierSetTimer;
        lWModifierSetTimer.Restart();
        LWBuff lWBuff = lWModifierSetTimer.ModifierSet as LWBuff;
        // The value is passed to Increase, so a negative value lowers health. Example: -5 on Easy
        // with a DamageFactor of 0.5 gives -2.5, and the popup shows RoundToInt(2.5), which is 2.
        float healthChange = lWBuff.GetModifier(LWTargetAttribute.HEALTH_REFILL_POINTS).value;
        if (LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel == GameState.DifficultyLevel.Easy)
        {
            healthChange *= player.GetDifficultyBasedValue("DamageFactor");
        }
        player.playerState.Health.Increase(healthChange);
        // Any damage tick ends an active stun behaviour.
        if (player.Behaviour != null && player.Behaviour.id == BuffId.STUNNED)
        {
            player.UnsetBehaviour(player.Behaviour, true);
        }
        player.gui.ShowPlayerDebuffDamagePoints(player.headTransform, player.headTransform.position.y, Mathf.RoundToInt(0f - healthChange));
        // An optional second gfx plays on each tick.
        if (lWBuff.gfxDescriptors.Length > 1)
        {
            player.ActivateGfx(lWBuff.gfxDescriptors[1].gfx);
        }
    }

    private void OnHemorrhageSet(LWFighter.OnSetHandlerArgs args)
    {
        // Hemorrhage replaces bleeding: bleeding is removed first, then the poisoned setup runs,
        // and ground bleeding is turned on.
        if (player.HasActiveDebuff(BuffId.BLEEDING))
        {
            player.RemoveDebuff(player.GetActiveDebuffByType(BuffId.BLEEDING), true);
        }
        OnPoisonedSet(args);
        GetComponent<BleedingManager>().EnableGroundBleeding();
    }

    private void OnBleedingSet(LWFighter.OnSetHandlerArgs args)
    {
        // If hemorrhage is already active, a new bleeding only refreshes hemorrhage's timer and
        // shows its icon. skipBuffAddition keeps bleeding itself from being added.
        if (player.HasActiveDebuff(BuffId.HEMORRHAGE))
        {
            player.ResetBuffTimer(player.GetActiveDebuffByType(BuffId.HEMORRHAGE));
            args.skipBuffAddition = true;
            player.ShowBuff(BuffId.HEMORRHAGE, false);
        }
        else
        {
            LWBuff buff = args.buff;
            if (buff.gfxDescriptors.Length > 0)
            {
                player.ActivateGfx(buff.gfxDescriptors[0].gfx);
            }
            player.CreateTimer(buff, buff.GetModifier(LWTargetAttribute.HEALTH_REFILL_RATE).value, ApplyBleeding);
            GetComponent<BleedingManager>().EnableGroundBleeding();
        }
    }

    private void OnBleedingReset(LWFighter.OnSetHandlerArgs args)
    {
        // A reset of an active bleeding escalates it: bleeding is removed, hemorrhage is applied,
        // and the bleeding debuff is not re-added.
        player.RemoveDebuff(args.buff, true);
        player.ApplyDebuff(BuffId.HEMORRHAGE, true);
        GetComponent<BleedingManager>().EnableGroundBleeding();
        args.skipBuffAddition = true;
    }

    private void OnBleedingUnset(LWBuff debuff)
    {
        player.RemoveTimer(debuff, ApplyBleeding);
        if (debuff.gfxDescriptors.Length > 0)
        {
            player.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);
        }
        // Ground bleeding is turned off only when the ending debuff's id is NONE or HEMORRHAGE.
        // Ending a debuff with any other id leaves it on.
        if (debuff.id == BuffId.NONE || debuff.id == BuffId.HEMORRHAGE)
        {
            GetComponent<BleedingManager>().DisableGroundBleeding();
        }
    }

    private void OnBleedingPause(LWBuff debuff)
    {
        player.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);
        // Pause and resume use the same id test as unset for toggling ground bleeding.
        if (debuff.id == BuffId.NONE || debuff.id == BuffId.HEMORRHAGE)
        {
            GetComponent<BleedingManager>().DisableGroundBleeding();
        }
    }

    private void OnBleedingResume(LWBuff debuff)
    {
        player.ActivateGfx(debuff.gfxDescriptors[0].gfx);
        if (debuff.id == BuffId.NONE || debuff.id == BuffId.HEMORRHAGE)
        {
            GetComponent<BleedingManager>().EnableGroundBleeding();
        }
    }

    private void OnDoomFlameUnset(LWBuff debuff)
    {
        if (debuff.gfxDescriptors.Length > 0)
        {
            player.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);
        }
        // The idle toggle is read from the first descriptor even when the length check above
        // skipped stopping its gfx.
        player.GetGfx(debuff.gfxDescriptors[0].gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = false;
        // Refreshing the bars waits one frame; see UpdateBarsOnDoomFlameUnset.
        StartCoroutine(UpdateBarsOnDoomFlameUnset());
    }

    private void OnBlindSet(LWFighter.OnSetHandlerArgs args)
    {
        // Any of these four buffs blocks blindness. The debuff is not added, and ShowBuff is
        // called with true.
        if (player.HasActiveBuff(BuffId.ANIMAL_KINSHIP) || player.HasActiveBuff(BuffId.CAMOUFLAGE) || player.HasActiveBuff(BuffId.SURVIVAL) || player.HasActiveBuff(BuffId.WEAPON_SKILL))
        {
            args.skipBuffAddition = true;
            player.ShowBuff(BuffId.BLIND, true);
        }
        else
        {
            LWBuff buff = args.buff;
            GfxDescriptor[] gfxDescriptors = buff.gfxDescriptors;
            foreach (GfxDescriptor gfxDescriptor in gfxDescriptors)
            {
                player.ActivateGfx(gfxDescriptor.gfx);
            }
            // Choosing a Kai technique removes the blindness. The weapon and ranged selectors stay
            // locked until unset unlocks them.
            player.OnKaiTechniqueSelected += RemoveBlind;
            player.gui.weaponsActionSelector.LockSelector();
            player.gui.rangedActionSelector.LockSelector();
        }
    }

    private void RemoveBlind()
    {
        player.RemoveDebuff(player.GetActiveDebuffByType(BuffId.BLIND), true);
    }

    private void OnBlindUnset(LWBuff debuff)
    {
        player.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);
        player.gui.weaponsActionSelector.UnlockSelector();
        player.gui.rangedActionSelector.UnlockSelector();
        player.OnKaiTechniqueSelected -= RemoveBlind;
    }

    private void OnBlindPause(LWBuff debuff)
    {
        player.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);
    }

    private void OnBlindResume(LWBuff debuff)
    {
        player.ActivateGfx(debuff.gfxDescriptors[0].gfx);
    }

    private void OnSilenceSet(LWFighter.OnSetHandlerArgs args)
    {
        // Silence locks only the Kai button; unset unlocks it.
        player.gui.kaiActionSelector.GetComponent<LWKaiButton>().LockSelector();
    }

    private void OnSilenceUnset()
    {
        player.gui.kaiActionSelector.GetComponent<LWKaiButton>().UnlockSelector();
    }

    private void ActivateElixirFx()
    {
        // Uses the drink variant of activation for the shared "Refill_Elixir_Fx" gfx that the
        // pause, resume and unset handlers control.
        player.ActivateDrinkGfx("Refill_Elixir_Fx");
        player.GetGfx("Refill_Elixir_Fx").GetComponent<LoneWolfEnableOnIdleFx>().enabled = true;
    }

    private void OnElixir01Set(LWFighter.OnSetHandlerArgs args)
    {
        // Elixir 01 ends a cripple behaviour before showing its own gfx and sound.
        if (player.Behaviour != null && player.Behaviour.id == BuffId.CRIPPLE)
        {
            player.UnsetBehaviour(player.Behaviour, true);
        }
        player.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
        player.GetGfx(args.buff.gfxDescriptors[0].gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = true;
        player.PlaySound("sfx_debuff_enhanced_agility");
    }

    private void OnElixir02Set(LWFighter.OnSetHandlerArgs args)
    {
        // Elixir 02 removes the first POISONED debuff and returns at once. In that case no elixir
        // fx plays; the fx plays only when no poison was found.
        foreach (LWBuff activeDebuff in player.ActiveDebuffs)
        {
            if (activeDebuff.id == BuffId.POISONED)
            {
                player.RemoveDebuff(activeDebuff, true);
                return;
            }
        }
        ActivateElixirFx();
    }

    private void OnElixir03Set(LWFighter.OnSetHandlerArgs args)
    {
        // Same pattern for debuffs whose id is NONE or HEMORRHAGE: the first match is removed and
        // the fx is skipped.
        for (int i = 0; i < player.ActiveDebuffs.Count; i++)
        {
            LWBuff lWBuff = player.ActiveDebuffs[i];
            if (lWBuff.id == BuffId.NONE || lWBuff.id == BuffId.HEMORRHAGE)
            {
                player.RemoveDebuff(lWBuff, true);
                return;
            }
        }
        ActivateElixirFx();
    }

    private void OnElixir04Set(LWFighter.OnSetHandlerArgs args)
    {
        // Elixir 04 resets every Kai technique cooldown.
        foreach (LWTacticalCooldown kaiTechniquesCooldown in player.kaiTechniquesCooldown)
        {
            kaiTechniquesCooldown.Reset();
        }
        ActivateElixirFx();
    }

    private void OnElixirUnset()
    {
        player.StopLoopingGfx("Refill_Elixir_Fx");
        player.GetGfx("Refill_Elixir_Fx").GetComponent<LoneWolfEnableOnIdleFx>().enabled = false;
    }

    private void OnElixir01Unset(LWBuff buff)
    {
        player.StopLoopingGfx(buff.gfxDescriptors[0].gfx);
        player.GetGfx(buff.gfxDescriptors[0].gfx).GetComponent<LoneWolfEnableOnIdleFx>().enabled = false;
    }

    private void OnElixir05Set(LWFighter.OnSetHandlerArgs args)
    {
        // The scan goes back to index 0 after every removal in case the list shifted. It ends when
        // a full pass finds only persistent debuffs. Example: [persistent A, B, C] removes B,
        // restarts, removes C, then passes A and stops.
        int i = 0;
        while (i < player.ActiveDebuffs.Count)
        {
            if (!player.ActiveDebuffs[i].persistent)
            {
                player.RemoveDebuff(player.ActiveDebuffs[i], true);
                i = 0;
            }
            else
            {
                i++;
            }
        }
        // The elixir only cleanses; it is never kept as an active buff.
        args.skipBuffAddition = true;
    }

    private void OnPetrifiedSet(LWFighter.OnSetHandlerArgs args)
    {
        // Petrified freezes tactical time, all weapon and technique cooldowns, the timers and the
        // health, endurance and Kai updaters. It also blocks further debuffs.
        player.lockOrientation = true;
        player.HeavyDamageImmune = true;
        player.tacticalTime.Freeze();
        player.mainWeapon.FreezeTechniquesCooldown();
        player.secondaryWeapon.FreezeTechniquesCooldown();
        player.rangedWeapon.FreezeTechniquesCooldown();
        player.swordOfTheSun.FreezeTechniquesCooldown();
        foreach (LWTacticalCooldown kaiTechniquesCooldown in player.kaiTechniquesCooldown)
        {
            kaiTechniquesCooldown.Freeze();
        }
        // Belt cooldown slots may be null and are skipped, both here and on unset.
        foreach (LWTacticalCooldown beltTechniquesCooldown in player.beltTechniquesCooldown)
        {
            if (beltTechniquesCooldown != null)
            {
                beltTechniquesCooldown.Freeze();
            }
        }
        player.kaiGlobalCooldown.Freeze();
        foreach (LWTimer timer in player.timers)
        {
            timer.Freeze();
        }
        player.healthUpdater.Freeze();
        player.enduranceUpdater.Freeze();
        player.kaiUpdater.Freeze();
        player.invulnerableToDebuffs = true;
        player.WakeUpCondition = StunningWakeUpCondition;
        // The same restart-from-zero scan as Elixir 05, except the petrified debuff itself is
        // kept.
        int i = 0;
        while (i < player.ActiveDebuffs.Count)
        {
            if (!player.ActiveDebuffs[i].persistent && player.ActiveDebuffs[i].id != BuffId.PETRIFIED)
            {
                player.RemoveDebuff(player.ActiveDebuffs[i], true);
                i = 0;
            }
            else
            {
                i++;
            }
        }
        // Every non-persistent buff is removed in the same way.
        int j = 0;
        while (j < player.ActiveBuffs.Count)
        {
            if (!player.ActiveBuffs[j].persistent)
            {
                player.RemoveBuff(player.ActiveBuffs[j], true);
                j = 0;
            }
            else
            {
                j++;
            }
        }
        player.gui.weaponsActionSelector.LockSelector();
        player.gui.rangedActionSelector.LockSelector();
        // The sword-of-the-sun selector is locked only when the sword is enabled, and unset checks
        // the same flag.
        if (!player.SwordOfTheSunDisabled)
        {
            player.gui.sosActionSelector.LockSelector();
        }
        player.gui.kaiActionSelector.GetComponent<LWKaiButton>().LockSelector();
        LWBeltGui component = player.gui.beltGui.GetComponent<LWBeltGui>();
        component.LockSelectors();
        string gfx = args.buff.gfxDescriptors[0].gfx;
        player.GetGfx(gfx).GetComponentInChildren<PetrifyFx>().Show();
        player.ActivateGfx(gfx);
        // The damage effect is swapped while petrified; unset restores "Lonewolf_Blood_hit_fx".
        player.damageFx = "Lonewolf_Petrify_Damage_Fx";
    }

    private void OnPetrifiedUnset()
    {
        // If the player died while petrified, the freezes, locks and wake-up condition are left as
        // they are. Only the visual cleanup after this block runs.
        if (!player.IsDead())
        {
            player.lockOrientation = false;
            player.HeavyDamageImmune = false;
            player.tacticalTime.UnFreeze();
            player.mainWeapon.UnFreezeTechniquesCooldown();
            player.secondaryWeapon.UnFreezeTechniquesCooldown();
            player.rangedWeapon.UnFreezeTechniquesCooldown();
            player.swordOfTheSun.UnFreezeTechniquesCooldown();
            foreach (LWTacticalCooldown kaiTechniquesCooldown in player.kaiTechniquesCooldown)
            {
                kaiTechniquesCooldown.UnFreeze();
            }
            foreach (LWTacticalCooldown beltTechniquesCooldown in player.beltTechniquesCooldown)
            {
                if (beltTechniquesCooldown != null)
                {
                    beltTechniquesCooldown.UnFreeze();
                }
            }
            player.kaiGlobalCooldown.UnFreeze();
            foreach (LWTimer timer in player.timers)
            {
                timer.UnFreeze();
            }
            player.healthUpdater.UnFreeze();
            player.enduranceUpdater.UnFreeze();
            player.kaiUpdater.UnFreeze();
            player.invulnerableToDebuffs = false;
            player.WakeUpCondition = null;
            player.gui.weaponsActionSelector.UnlockSelector();
            player.gui.rangedActionSelector.UnlockSelector();
            if (!player.SwordOfTheSunDisabled)
            {
                player.gui.sosActionSelector.UnlockSelector();
            }
            player.gui.kaiActionSelector.GetComponent<LWKaiButton>().UnlockSelector();
            LWBeltGui component = player.gui.beltGui.GetComponent<LWBeltGui>();
            component.UnlockSelectors();
            player.PlayStandardIdleAnimation();
            player.ActivateGfx("Lonewolf_Petrify_Damage_Fx");
            player.PlaySound("sfx_vordak_scream_ice_explode");
        }
        // Uses GetBuffByType rather than the active lookup to find the petrify gfx.
        string gfx = player.GetBuffByType(BuffId.PETRIFIED).gfxDescriptors[0].gfx;
        player.GetGfx(gfx).GetComponentInChildren<PetrifyFx>().Hide();
        player.StopLoopingGfx(gfx);
        lonewolfFx.StopFreezeEffect();
        player.damageFx = "Lonewolf_Blood_hit_fx";
    }

    private void OnCurseSet()
    {
        StartCoroutine(UpdateBarsOnCurseSet());
        // Setting the curse also starts the Curse_Damage technique.
        player.StartTechnique(player.GetTechniqueFromTarget(LWItemTechniqueTags.Curse_Damage));
    }

    private void OnCurseUnset()
    {
        StartCoroutine(UpdateBarsOnCurseUnset());
    }

    private IEnumerator UpdateBarsOnCurseSet()
    {
        // Waits one frame before refreshing. Increase(0) adds nothing but runs the value update
        // path before the bars switch to curse mode with 0.5 and resize.
        yield return null;
        player.GetHealth().Increase(0f);
        player.GetEndurance().Increase(0f);
        player.GetKai().Increase(0f);
        player.gui.healthBar.ActivateCurse(0.5f);
        player.gui.enduranceBar.ActivateCurse(0.5f);
        player.gui.kaiBar.ActivateCurse(0.5f);
        player.gui.healthBar.UpdateBarSize();
        player.gui.enduranceBar.UpdateBarSize();
        player.gui.kaiBar.UpdateBarSize();
    }

    private IEnumerator UpdateBarsOnCurseUnset()
    {
        yield return null;
        player.GetHealth().Increase(0f);
        player.GetEndurance().Increase(0f);
        player.GetKai().Increase(0f);
        player.gui.healthBar.DeactivateCurse();
        player.gui.enduranceBar.DeactivateCurse();
        player.gui.kaiBar.DeactivateCurse();
        player.gui.healthBar.UpdateBarSize();
        player.gui.enduranceBar.UpdateBarSize();
        player.gui.kaiBar.UpdateBarSize();
    }

    private IEnumerator UpdateBarsOnDoomFlameSet()
    {
        yield return null;
        player.GetEndurance().Increase(0f);
        player.gui.enduranceBar.ActivateDoomFlame();
        player.gui.enduranceBar.UpdateBarSize();
    }

    private IEnumerator UpdateBarsOnDoomFlameUnset()
    {
        yield return null;
        player.GetEndurance().Increase(0f);
        player.gui.enduranceBar.DeactivateDoomFlame();
        player.gui.enduranceBar.UpdateBarSize();
    }

    private void OnWolfBleedingSet(LWFighter.OnSetHandlerArgs args)
    {
        // Escalation: with no bleed the player gets bleeding; bleeding becomes hemorrhage;
        // hemorrhage or infection leads to infection. The wolf debuff itself is never added.
        if (player.HasActiveDebuff(BuffId.HEMORRHAGE) || player.HasActiveDebuff(BuffId.INFECTION))
        {
            player.ApplyDebuff(BuffId.INFECTION, true);
        }
        else if (player.HasActiveDebuff(BuffId.BLEEDING))
        {
            player.ApplyDebuff(BuffId.HEMORRHAGE, true);
        }
        else
        {
            player.ApplyDebuff(BuffId.BLEEDING, true);
        }
        args.skipBuffAddition = true;
    }

    private void OnInfectionSet(LWFighter.OnSetHandlerArgs args)
    {
        LWBuff buff = args.buff;
        // Infection replaces bleeding, or hemorrhage if there is no bleeding. At most one of them
        // is removed.
        if (player.HasActiveDebuff(BuffId.BLEEDING))
        {
            player.RemoveDebuff(player.GetBuffByType(BuffId.BLEEDING), true);
        }
        else if (player.HasActiveDebuff(BuffId.HEMORRHAGE))
        {
            player.RemoveDebuff(player.GetBuffByType(BuffId.HEMORRHAGE), true);
        }
        player.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
        player.CreateTimer(buff, buff.GetModifier(LWTargetAttribute.HEALTH_REFILL_RATE).value, ApplyInfection);
        // Each new infection starts from the base tick damage again.
        infectionDamageCounter = 1;
    }

    private void OnInfectionUnset(LWBuff debuff)
    {
        player.RemoveTimer(debuff, ApplyInfection);
        if (debuff.gfxDescriptors.Length > 0)
        {
            player.StopLoopingGfx(debuff.gfxDescriptors[0].gfx);
        }
    }

    private void ApplyInfection(object sender, EventArgs args)
    {
        LWModifierSetTimer lWModifierSetTimer = sender as LWModifierSetTimer;
        lWModifierSetTimer.Restart();
        LWBuff lWBuff = lWModifierSetTimer.ModifierSet as LWBuff;
        // Example: -2 points with the counter at 3 gives -6. On Easy the result is then scaled by
        // DamageFactor, as in ApplyBleeding.
        float healthChange = lWBuff.GetModifier(LWTargetAttribute.HEALTH_REFILL_POINTS).value * (float)infectionDamageCounter;
        if (LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel == GameState.DifficultyLevel.Easy)
        {
            healthChange *= player.GetDifficultyBasedValue("DamageFactor");
        }
        player.playerState.Health.Increase(healthChange);
        if (player.Behaviour != null && player.Behaviour.id == BuffId.STUNNED)
        {
            player.UnsetBehaviour(player.Behaviour, true);
        }
        player.gui.ShowPlayerDebuffDamagePoints(player.headTransform, player.headTransform.position.y, Mathf.RoundToInt(0f - healthChange));
        // The counter is raised after the damage, so the first tick always uses 1.
        if (infectionDamageCounter < maxInfectionDamageCounter)
        {
            infectionDamageCounter++;
        }
    }

    private void OnShadowSet()
    {
        // Every set counts, but only the first one builds the bar and the aura.
        shadowCounter++;
        if (shadowCounter == 1)
        {
            LWBuff lWBuff = player.GetBuffByType(BuffId.SHADOW);
            // One refill step per second of buff time. For example, a time of 8 gives 0.125.
            float refillPoints = 1f / lWBuff.time;
            LWConsumablePowerDesc lWConsumablePowerDesc = new LWConsumablePowerDesc();
            lWConsumablePowerDesc.refillPoints = refillPoints;
            lWConsumablePowerDesc.refillRate = 0f;
            lWConsumablePowerDesc.startValueMalus = 0f;
            shadowPower = new LWConsumablePower(lWConsumablePowerDesc);
            // Max and cap are both 4, matching the four shadow steps after which the player dies.
            shadowPower.GetMaxValue = () => 4f;
            shadowPower.GetMaxValueMod = () => 4f;
            shadowPower.GetRefillPointsMod = () => refillPoints;
            shadowPower.GetRefillRateMod = () => 0f;
            shadowPower.GetCapValue = () => 4f;
            // The counter is 1 here, so the bar starts at 0.
            shadowPower.Value = shadowCounter - 1f;
            player.gui.shadowBar.ConsumablePower = shadowPower;
            player.gui.shadowBar.gameObject.SetActive(true);
            player.gui.shadowBar.GetComponent<UnscaledAnimationPlayer>().PlayUnscaledAnimation("ShadowBarAppear", false, null, 1f);
            player.shadowUpdater.ConsumablePower = shadowPower;
            shadowFx.CreateDarkAuraGfxs();
            // Stop then play restarts the aura gfx that were just created.
            shadowFx.StopDarkAuraGfxs();
            shadowFx.PlayDarkAuraGfxs();
        }
    }

    private void OnShadowUnset()
    {
        // After death or a win, only the aura is stopped.
        if (!player.IsDead() && !player.win)
        {
            // Counts 1 to 3 play a half-second fade, the aura and the step animation at index
            // count minus 1, so shadowSteps needs at least three entries.
            if (shadowCounter < 4)
            {
                StartCoroutine(lonewolfFx.StartCamouflageFx(0.5f, new Color(0f, 0f, 0f, 0.7f), new Color(0f, 0f, 0f, 0.7f)));
                shadowFx.PlayDarkAuraGfxs();
                player.gui.shadowSteps[shadowCounter - 1].GetComponent<UnscaledAnimationPlayer>().PlayUnscaledAnimation("ShadowStepAppear", false, null, 1f);
            }
            // The fourth unset kills the player: the shadow death technique is set, health goes to
            // zero, death is forced and a 2-second dark transition plays.
            if (shadowCounter == 4)
            {
                LWArenaManager.combatManager.deathCameraPanOffset = 0.22f;
                player.SetCurrentTechnique(player.GetTechniqueFromTarget(LWItemTechniqueTags.Lonewolf_ShadowDeath));
                player.GetHealth().Value = 0f;
                player.ForceDeath();
                lonewolfFx.CreateDarkMaterials();
                lonewolfFx.StartShadowTransition(2f, new Color(0f, 0f, 0f, 1f), new Color(0f, 0f, 0f, 1f));
                shadowFx.PlayDarkAuraGfxs();
            }
            else
            {
                // Below four, the shadow rising technique runs. EndShadowRising later applies
                // SHADOW again, which raises the counter.
                player.StartTechnique(player.GetTechniqueFromTarget(LWItemTechniqueTags.Lonewolf_ShadowRising));
            }
        }
        else
        {
            shadowFx.StopDarkAuraGfxs();
        }
    }

    private void EndShadowRising()
    {
        // The debuff is re-applied before the technique finishes, and then the half-second
        // camouflage fade is reversed.
        player.ApplyDebuff(BuffId.SHADOW, true);
        player.FinishTechnique();
        StartCoroutine(lonewolfFx.EndCamouflageFx(0.5f));
    }

    private void RemoveImpaleModifier()
    {
        // Removes the set by its own name. It also pauses health regeneration and stops the health
        // bar pulse.
        player.playerState.ModifierManager.RemoveModifierSet(player.playerState.ImpaleModifierSet.name);
        player.healthUpdater.Pause();
        player.gui.healthBar.SetPulseState(false);
    }

    private void ImpaleLoseEnd()
    {
        player.ForceDeath();
    }

    private void ImpaleDamage()
    {
        // Clears OnFinished before draining health so that reaching zero does not fire the
        // callback that was registered. ImpaleLoseEnd forces the death separately. Example: a
        // Value of 37 becomes Increase(-37), giving 0.
        player.playerState.Health.OnFinished = null;
        player.playerState.Health.Increase(0f - player.playerState.Health.Value);
    }

    private void ExecuteChildTechnique()
    {
        // Always starts the first child, so the current technique must have at least one child
        // technique.
        player.StartTechnique(player.currentTechnique.ChildTechniques[0]);
    }
}
