/*
 * Builds attack data for the player's melee, ranged, kai and item attacks and hands it to the
 * arena combat manager. After a hit it updates technique and weapon skill, mastery unlocks and
 * weapon durability. It fills the powers wheel buttons for the main weapon, kai, crossbow, knives
 * and the Sword of the Sun. It forwards input, combat, timer and notification callbacks to the
 * current state cast to LWPlayerState. A state asks for a change of state by throwing
 * LWChangeStateException, which most wrappers catch and pass to StateTransition. The methods share
 * Target, currentTechnique, attackingWeapon, playerState and gui, so these must describe the
 * current exchange before any of them runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class LWPlayer : LWFighter
{
    //************************************************
    // CALLABLE BY CALLBACKS
    //************************************************

    private void UpgradeTechnique()
    {
        // The target's recorded response to this exchange decides whether the hit counts: only a
        // DAMAGE or NOT_DEFINED response earns skill, so parried or dodged hits never advance a
        // technique or weapon.
        DefenseData defenseData = Target.skirmishData.defenseData;
        if (IsUpgradableTechnique(currentTechnique, attackingWeapon)) {
            if (defenseData.responseType == AttackResponseType.DAMAGE || defenseData.responseType == AttackResponseType.NOT_DEFINED)
            {
                // Weapons tagged as the Sun sword use their own skill increment; every other
                // weapon uses the standard one from playerState.
                int skillIncrement = attackingWeapon.HasTag(LWInteractiveWeapon.swordOfTheSunTag) ? playerState.SwordOfTheSunSkillIncrement : playerState.SkillIncrement;
                // techniqueUpgraded keeps whatever UpdateSkillPoints reports; only a true result
                // leads to the mastery notice and the saved unlock below.
                techniqueUpgraded = currentTechnique.UpdateSkillPoints(skillIncrement);
                if (techniqueUpgraded) {
                    // techniqueToUpgrade keeps the technique that just reached mastery, and
                    // GetTechniqueIndex below looks it up for the notifier.
                    techniqueToUpgrade = currentTechnique;
                    // The tag checks run in order, so a weapon carrying several of these tags is
                    // handled only by the first one it matches; a weapon with none of them is
                    // counted as upgraded but nothing is notified or saved.
                    if (attackingWeapon.weaponData.HasTag(ItemTag.Sword)) {
                        gui.achievementNotifier.NotifyTechniqueMastery(ItemTag.Sword, playerState.GetTechniqueIndex(attackingWeapon.weaponData, techniqueToUpgrade));
                        LWApplication.GetInstance().CurrentSave.SetTechniqueUnlocked(ItemTag.Sword, techniqueToUpgrade);
                    }
                    else if (attackingWeapon.weaponData.HasTag(ItemTag.Axe)) {
                        gui.achievementNotifier.NotifyTechniqueMastery(ItemTag.Axe, playerState.GetTechniqueIndex(attackingWeapon.weaponData, techniqueToUpgrade));
                        LWApplication.GetInstance().CurrentSave.SetTechniqueUnlocked(ItemTag.Axe, techniqueToUpgrade);
                    }
                    else if (attackingWeapon.weaponData.HasTag(ItemTag.Mace)) {
                        gui.achievementNotifier.NotifyTechniqueMastery(ItemTag.Mace, playerState.GetTechniqueIndex(attackingWeapon.weaponData, techniqueToUpgrade));
                        LWApplication.GetInstance().CurrentSave.SetTechniqueUnlocked(ItemTag.Mace, techniqueToUpgrade);
                    }
                    else if (attackingWeapon.weaponData.HasTag(ItemTag.SwordOfTheSun)) {
                        gui.achievementNotifier.NotifyTechniqueMastery(ItemTag.SwordOfTheSun, playerState.GetTechniqueIndex(attackingWeapon.weaponData, techniqueToUpgrade));
                        LWApplication.GetInstance().CurrentSave.SetTechniqueUnlocked(ItemTag.SwordOfTheSun, techniqueToUpgrade);

                        // The count is read just after the unlock is saved, so the achievement
                        // fires on the hit that brings the class to exactly three unlocked
                        // techniques.
                        if (playerState.GetWeaponClass(attackingWeapon.weaponData.WeaponClassId).NumUnlockedTechniques == 3)
                        {
                            Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.051", true);
                        }
                    }
                }
                // Weapon skill is updated whether or not the technique was upgraded, but still
                // only inside the DAMAGE or NOT_DEFINED branch.
                if (IsUpgradableWeapon(attackingWeapon)) {
                    // weaponUpgraded holds the result of UpdateSkillPoints; the achievement,
                    // notifier and save calls below depend on it being true.
                    weaponUpgraded = playerState.UpdateSkillPoints(attackingWeapon.weaponData);
                    if (weaponUpgraded)
                    {
                        // Sword
                        if (attackingWeapon.weaponData.HasTag(ItemTag.Sword))
                        {
                            Log.LogDebug("ACHIEVEMENT 13 UNLOCKED! SWORD MASTER!");
                            Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.033", true);
                            gui.achievementNotifier.NotifyWeaponMastery(ItemTag.Sword);
                            LWApplication.GetInstance().CurrentSave.SetWeaponMasteryUnlocked(ItemTag.Sword);
                        }
                        else if (attackingWeapon.weaponData.HasTag(ItemTag.Axe))
                        {
                            Log.LogDebug("ACHIEVEMENT 14 UNLOCKED! AXE MASTER!");
                            Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.034", true);
                            gui.achievementNotifier.NotifyWeaponMastery(ItemTag.Axe);
                            LWApplication.GetInstance().CurrentSave.SetWeaponMasteryUnlocked(ItemTag.Axe);
                        }
                        else if (attackingWeapon.weaponData.HasTag(ItemTag.Mace))
                        {
                            Log.LogDebug("ACHIEVEMENT 15 UNLOCKED! MACE MASTER!");
                            Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.035", true);
                            gui.achievementNotifier.NotifyWeaponMastery(ItemTag.Mace);
                            LWApplication.GetInstance().CurrentSave.SetWeaponMasteryUnlocked(ItemTag.Mace);
                        }
                        // This flag is set for any weapon upgrade, even one whose weapon matched
                        // none of the three tags above.
                        LWApplication.GetInstance().CurrentGame.WeaponMasteryUnlocked = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wears the attacking weapon down after a hit, by an amount taken from the defender's armor.
    /// </summary>
    private void UpdateWeaponState() {
        DefenseData defenseData = Target.skirmishData.defenseData;
        // Only DAMAGE and PARRY responses wear the weapon; any other response leaves durability
        // unchanged.
        if (defenseData.responseType == AttackResponseType.DAMAGE || defenseData.responseType == AttackResponseType.PARRY)
        {
            // The null check comes first, so an exchange with no attacking weapon skips the
            // durability step.
            if (attackingWeapon != null && IsDamageableWeapon(attackingWeapon) ) {
                float weaponDurabilityDecrement;
                if (defenseData.responseType == AttackResponseType.DAMAGE)
                {
                    // A damaging hit uses the target's outfit armor, for example armor 20 takes 20
                    // × 0.1 = 2 points of durability; a parry uses the parry armor in the same
                    // way.
                    weaponDurabilityDecrement = Target.GetOutfitArmor() * 0.1f;
                }
                else
                {
                    weaponDurabilityDecrement = Target.GetParryArmor() * 0.1f;
                }
                // Durability is only decreased here; it is not clamped, and nothing here reacts to
                // it reaching zero.
                attackingWeapon.weaponData.Durability -= weaponDurabilityDecrement;
            }
        }
    }

    /// <summary>
    /// Builds the AttackData for a melee hit. When fighter is null the current Target is attacked;
    /// NotifyAttackToAll passes each enemy instead.
    /// </summary>
    private AttackData CreateAttackData(float qteMultiplier, bool qteSuccess, LWFighter fighter = null)
    {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = currentTechnique;

        LWFighter attackedFighter = null;
        if (fighter == null)
        {
            attackedFighter = Target;
        }
            else {
            attackedFighter = fighter;
        }

        // Base damage comes from ComputeDamagePoints scaled by the QTE result.
        attackData.damagePoints = ComputeDamagePoints(qteMultiplier);

        // This is a reference comparison with the swordOfTheSun field. For example base 10 with a
        // multiplier mod of 1.5 and a target factor of 2 gives 10 × 1.5 × 2 = 30.
        if (attackingWeapon == swordOfTheSun)
        {
            attackData.damagePoints *= playerState.SwordOfTheSunDamageMultiplierMod * attackedFighter.SwordOfTheSunDamageFactor;
        }

        // Criticalness is rolled against the attacked fighter, not always against Target, so each
        // enemy in an area attack gets its own roll.
        attackData.isCritic = ComputeAttackCriticalness(attackedFighter);

        // Heavy damage immunity wins over ForceHeavyDamage, so an immune fighter never takes heavy
        // damage from this path.
        if (attackedFighter.HeavyDamageImmune)
        {
            attackData.causeHeavyDamage = false;
        }
        else
        {
            // ForceHeavyDamage makes heavy damage certain; otherwise AttackCauseHeavyDamage
            // decides from the crit result and the defender.
            attackData.causeHeavyDamage = currentTechnique.ForceHeavyDamage ? true : AttackCauseHeavyDamage(attackData.isCritic, attackedFighter);
        }

        // Debuffs are attached only when the QTE succeeded; a failed QTE still deals the damage
        // computed above.
        if (qteSuccess)
        {
            NotifyDebuffs(attackData);
        }
        return attackData;
    }

    /// <summary>
    /// Sends one attack to the current Target and then calls DamageWeapon; the area version below
    /// does not call DamageWeapon.
    /// </summary>
    private void NotifyAttack(float qteMultiplier, bool qteSuccess) {
        AttackData attackData = CreateAttackData(qteMultiplier, qteSuccess);
        LWArenaManager.combatManager.NotifyAttackToFighter(Target, attackData);
        DamageWeapon();
    }

    private void NotifyAttackToAll(float qteMultiplier, bool qteSuccess)
    {
        // The enemy list is fetched once, and each enemy gets a separately built AttackData, so
        // damage, crit and heavy damage rolls are independent per enemy.
        foreach (LWFighter enemy in LWArenaManager.combatManager.GetAllEnemies())
        {
            AttackData attackData = CreateAttackData(qteMultiplier, qteSuccess, enemy);            
            LWArenaManager.combatManager.NotifyAttackToFighter(enemy, attackData);
        }
    }

    /// <summary>
    /// The petard direct hit uses the technique's DamageMultiplier as its damage and involves no
    /// weapon.
    /// </summary>
    private void NotifyPetardAttack()
    {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = currentTechnique;
        attackData.damagePoints = currentTechnique.DamageMultiplier;
        // Random.value lies in [0, 1], so with a probability mod of 0.25 about a quarter of throws
        // crit; a target whose ForceCriticAttack returns true skips the roll.
        attackData.isCritic = Target.ForceCriticAttack() ? true : UnityEngine.Random.value <= currentTechnique.CriticProbabilityMod;
        if (Target.HeavyDamageImmune)
        {
            attackData.causeHeavyDamage = false;
        }
        else
        {
            attackData.causeHeavyDamage = currentTechnique.ForceHeavyDamage ? true : AttackCauseHeavyDamage(attackData.isCritic, Target);
        }
        // Unlike melee hits, petard debuffs are always attached because there is no QTE.
        NotifyDebuffs(attackData);
        LWArenaManager.combatManager.NotifyAttackToFighter(Target, attackData);
    }

    /// <summary>
    /// The explosion around the target deals a quarter of the technique damage, for example 40 ×
    /// 0.25 = 10, never crits, never causes heavy damage, and goes to the combat manager as an area
    /// attack centred on Target.
    /// </summary>
    private void NotifyPetardExplosionAttack() {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = currentTechnique;
        attackData.damagePoints = currentTechnique.DamageMultiplier * 0.25f;
        attackData.isCritic = false;
        attackData.causeHeavyDamage = false;
        NotifyDebuffs(attackData);
        LWArenaManager.combatManager.NotifyAttackToAreaTarget(Target, attackData);
    }

    /// <summary>
    /// Dust deals no damage and never crits; it exists to carry the technique's debuffs to every
    /// enemy at once.
    /// </summary>
    private void NotifyDustAttack()
    {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = currentTechnique;
        attackData.damagePoints = 0;
        attackData.isCritic = false;
        attackData.causeHeavyDamage = false;
        NotifyDebuffs(attackData);
        LWArenaManager.combatManager.NotifyAttackToAllEnemies(attackData);
    }

    /// <summary>
    /// The damage, crit and heavy damage values come from the thrown object, not from a technique
    /// or weapon.
    /// </summary>
    private void NotifyTelekinesisAttack(LWTelekinesisThrowable throwable)
    {
        AttackData attackData = new AttackData();
        // attackTechnique is null, so CanFinishingBeExecuted returns false while this attack is
        // the one recorded on the target.
        attackData.attackTechnique = null;
        attackData.damagePoints = throwable.damagePoints;
        if (Target.ForceCriticAttack())
        {
            attackData.isCritic = true;
        }
        else
        { 
            attackData.isCritic = UnityEngine.Random.value <= throwable.criticProbability;
        }

        if (throwable.forceHeavyDamage)
        {
            attackData.causeHeavyDamage = true;
        }
        else
        {
            // Heavy damage needs a crit first; then the roll is a strict less-than against the
            // product, for example 0.5 × 0.4 gives a 20% chance.
            attackData.causeHeavyDamage = attackData.isCritic && UnityEngine.Random.value < throwable.heavyDamageProbability * Target.GetHeavyDamageProbability();
        }
        // Telekinesis uses its own debuff routine, which is given the throwable.
        NotifyTelekinesisiDebuffs(throwable, attackData);
        LWArenaManager.combatManager.NotifyAttackToFighter(Target, attackData);
    }

    /// <summary>
    /// The optional fighter only changes who receives the attack; crit and heavy damage are still
    /// computed against Target.
    /// </summary>
    private void NotifyCrossbowAttack(LWProjectileItem projectileItem, float qteMultiplier, LWFighter fighter = null)
    {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = currentTechnique;
        // Damage is the ranged weapon mod plus the projectile damage, scaled by the QTE; for
        // example (5 + 10) × 0.8 = 12.
        attackData.damagePoints = (rangedWeapon.weaponData.DamageMod + projectileItem.Damage) * qteMultiplier;
        attackData.isCritic = ComputeAttackCriticalness(Target);
        if (Target.HeavyDamageImmune)
        {
            attackData.causeHeavyDamage = false;
        }
        else
        {
            attackData.causeHeavyDamage = currentTechnique.ForceHeavyDamage ? true : AttackCauseHeavyDamage(attackData.isCritic, Target);
        }
        NotifyDebuffs(attackData);

        // The receiver defaults to Target only after the attack data is built.
        if (fighter == null) {
            fighter = Target;
        }
        LWArenaManager.combatManager.NotifyAttackToFighter(fighter, attackData);
    }

    /// <summary>
    /// Same as the crossbow attack, plus armor sunder on a crit.
    /// </summary>
    private void NotifyExplosiveArrowAttack(LWProjectileItem projectileItem, float qteMultiplier, LWFighter fighter = null)
    {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = currentTechnique;
        attackData.damagePoints = (rangedWeapon.weaponData.DamageMod + projectileItem.Damage) * qteMultiplier;
        attackData.isCritic = ComputeAttackCriticalness(Target);
        if (Target.HeavyDamageImmune)
        {
            attackData.causeHeavyDamage = false;
        }
        else
        {
            attackData.causeHeavyDamage = currentTechnique.ForceHeavyDamage ? true : AttackCauseHeavyDamage(attackData.isCritic, Target);
        }
        NotifyDebuffs(attackData);

        // SUNDER_ARMOR is added after NotifyDebuffs, so it joins whatever debuffs NotifyDebuffs
        // put on the list, and only on a crit.
        if (attackData.isCritic)
        {
            attackData.buffs.Add(BuffId.SUNDER_ARMOR);
        }

        if (fighter == null)
        {
            fighter = Target;
        }
        LWArenaManager.combatManager.NotifyAttackToFighter(fighter, attackData);
    }

    /// <summary>
    /// Mind blast damage comes from playerState rather than from a weapon, scaled by the QTE;
    /// debuffs are added only on QTE success.
    /// </summary>
    private void NotifyMindBlastAttack(float qteMultiplier, bool qteSuccess) {
        AttackData attackData = new AttackData();
        attackData.attackTechnique = currentTechnique;
        attackData.damagePoints = playerState.MindBlastDamageMod * qteMultiplier;
        attackData.isCritic = ComputeAttackCriticalness(Target);
        if (Target.HeavyDamageImmune)
        {
            attackData.causeHeavyDamage = false;
        }
        else
        {
            attackData.causeHeavyDamage = currentTechnique.ForceHeavyDamage ? true : AttackCauseHeavyDamage(attackData.isCritic, Target);
        }
        if (qteSuccess)
        {
            NotifyDebuffs(attackData);
        }
        LWArenaManager.combatManager.NotifyAttackToFighter(Target, attackData);
    }

    /// <summary>
    /// Reads the exchange recorded on the target, so it is meaningful only after the target has
    /// responded to the attack.
    /// </summary>
    private void NotifyCritic() {
        // The critic camera needs both a crit and a damaging response; a parried or dodged crit
        // gets no camera.
        if (Target.skirmishData.attackData.isCritic && Target.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE) {
            LWArenaManager.cameraManager.ActivateRandomCamera(LWCameraType.LW_CRITIC, target.SpawnPoint);
        }
    }

    public override bool CanFinishingBeExecuted()
    {
        // A finishing needs: finishing not blocked, the Sun sword not disabled, a non-null
        // technique in the target's last attack that is not tagged as a counter attack, and an
        // attacking weapon tagged as main or secondary.
        return !finishingBlocked && !swordOfTheSunDisabled && Target.skirmishData.attackData.attackTechnique != null && !Target.skirmishData.attackData.attackTechnique.HasTag(LWItemTechniqueTags.Counter_Attack) && attackingWeapon != null && (attackingWeapon.HasTag(LWInteractiveWeapon.mainWeaponTag) || attackingWeapon.HasTag(LWInteractiveWeapon.secondaryWeaponTag));
    }

    private void ActivateFinishingQTE()
    {
        // The time left in the current animation sequence sets the size of the finishing QTE.
        float remainingTime = animationSequence.RemainingTime();

        // The ratio of remaining time to the QTE duration is capped at 1; for example 0.6 s left
        // with a 1.2 s QTE gives 0.5.
        float qteMultiplier = Mathf.Min(remainingTime / playerState.FinishingQTEDescriptor.Seconds, 1.0f);

        // The QTE is fetched from the GUI manager by descriptor and set up with that same
        // descriptor before it is activated.
        LWChargeQTE playerQTE = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(playerState.FinishingQTEDescriptor);
        playerQTE.Setup(playerState.FinishingQTEDescriptor);
        ActivateChargeQTE(playerQTE, qteMultiplier);
    }

    private bool MainWeaponButtonEnabled(LWTechniqueButton button)
    {
        // A technique button is enabled only when both endurance and kai cover its costs; a cost
        // equal to the current value passes.
        return button.Technique.EnduranceMod <= playerState.Endurance.Value && button.Technique.KaiMod <= playerState.KaiPower.Value;
    }

    private void MainWeaponButtonPressOnDisabled(LWTechniqueButton button)
    {
        // Endurance is checked first, so when both resources fall short only the endurance bar
        // warns.
        if (button.Technique.EnduranceMod > playerState.Endurance.Value)
        {
            EnduranceWarning(button);
        }
        else if (button.Technique.KaiMod > playerState.KaiPower.Value)
        {
            KaiWarning(button);
        }
    }

    /// <summary>
    /// Blinks the endurance bar and shows a thumb at the technique's cost as a fraction of the
    /// bar's maximum.
    /// </summary>
    private void EnduranceWarning(LWTechniqueButton button)
    {
        gui.enduranceBar.Blink();
        // For example a cost of 30 on a bar whose max is 120 puts the thumb at 0.25.
        gui.enduranceBar.thumb.SetValue(button.Technique.EnduranceMod / gui.enduranceBar.GetMaxValueMod());
        gui.enduranceBar.thumb.FadeIn();
    }

    private void KaiWarning(LWTechniqueButton button)
    {
        gui.kaiBar.Blink();
        // Same fraction as the endurance warning, for example a kai cost of 15 with a maximum of
        // 60 puts the thumb at 0.25.
        gui.kaiBar.thumb.SetValue(button.Technique.KaiMod / gui.kaiBar.GetMaxValueMod());
        gui.kaiBar.thumb.FadeIn();
    }

    /// <summary>
    /// Fills the wheel with main weapon techniques from slot 0 and off-hand techniques from slot 3,
    /// then opens it with the weapon's skill progress.
    /// </summary>
    private void OpenMainWeaponWheel()
    {        
        LWPowersWheel wheel = LWArenaManager.guiManager.powersWheel;

        List<LWItemTechnique> techniques = playerState.GetTechniques(mainWeapon.weaponData);
        for (int i = 0; i < techniques.Count; i++)
        {
            LWTechniqueButton button = wheel.GetButton(i);
            // Each button gets the weapon's cooldown for its technique and the shared endurance
            // and kai checks; the final true marks main weapon buttons, false marks off-hand ones.
            button.Setup(OnWeaponActionButtonPressed, mainWeapon.GetTechniqueCooldown(techniques[i]), MainWeaponButtonEnabled, MainWeaponButtonPressOnDisabled, true);
        }

        techniques = playerState.GetOffHandTechniques(secondaryWeapon.weaponData);
        for (int i = 0; i < techniques.Count; i++)
        {
            // Off-hand buttons always start at slot 3, whatever the number of main weapon
            // techniques.
            LWTechniqueButton button = wheel.GetButton(i + 3);
            button.Setup(OnWeaponActionButtonPressed, secondaryWeapon.GetTechniqueCooldown(techniques[i]), MainWeaponButtonEnabled, MainWeaponButtonPressOnDisabled, false);
        }

        // Both operands are cast to float so the ratio keeps its fraction, for example 45 of 60
        // skill points gives 0.75 instead of 0.
        float skillPointsPercentage = (float)playerState.GetSkillPoints(mainWeapon.weaponData) / (float)playerState.GetMaxSkillPoints(mainWeapon.weaponData);
        bool weaponUpgraded = playerState.Upgraded(mainWeapon.weaponData);

        wheel.OpenMainWeapon(skillPointsPercentage, weaponUpgraded);
    }

    private void OpenKaiWheel()
    {
        LWPowersWheel wheel = LWArenaManager.guiManager.powersWheel;

        // i indexes both the wheel slot and kaiTechniquesCooldown, so that array must follow the
        // order of playerState.KaiTechniques.
        int i = 0;
        foreach (LWItemTechnique ki in playerState.KaiTechniques)
        {
            LWTechniqueButton button = wheel.GetButton(i);
            button.Setup(OnKaiActionButtonPressed, kaiTechniquesCooldown[i], MainWeaponButtonEnabled, MainWeaponButtonPressOnDisabled);
            i++;
        }

        // The list stays null when nothing is blocked; only a locked Animal Kinship puts a tag in
        // it.
        List<LWItemTechniqueTags> blockedTechnicTags = null;
        if (animalKinshipLocked)
        {
            blockedTechnicTags = new List<LWItemTechniqueTags>();
            blockedTechnicTags.Add(LWItemTechniqueTags.Animal_Kinship);
        }

        wheel.OpenKai(blockedTechnicTags);
    }

    /// <summary>
    /// Each crossbow button is enabled only while its projectile entry still has ammunition; the
    /// entry is fixed per method, not read from the button.
    /// </summary>
    private bool CrossbowButtonEnabled(LWTechniqueButton button)
    {
        return projectilesInfo[0].count > 0;
    }

    private bool CrossbowPoisonButtonEnabled(LWTechniqueButton button)
    {
        return projectilesInfo[1].count > 0;
    }

    private bool CrossbowFireButtonEnabled(LWTechniqueButton button)
    {
        return projectilesInfo[2].count > 0;
    }

    /// <summary>
    /// Slot 0 uses technique 0 and projectile entry 0, slot 2 uses technique 1 and entry 2, and
    /// slot 1 uses technique 2 and entry 1.
    /// </summary>
    private void OpenCrossbowWheel()
    {
        LWPowersWheel wheel = LWArenaManager.guiManager.powersWheel;

        List<LWItemTechnique> techniques = playerState.GetTechniques(rangedWeapon.weaponData);

        LWTechniqueButton button = wheel.GetButton(0);
        button.Setup(OnWeaponActionButtonPressed, rangedWeapon.GetTechniqueCooldown(techniques[0]), CrossbowButtonEnabled);

        button = wheel.GetButton(2);
        button.Setup(OnWeaponActionButtonPressed, rangedWeapon.GetTechniqueCooldown(techniques[1]), CrossbowFireButtonEnabled);

        button = wheel.GetButton(1);
        button.Setup(OnWeaponActionButtonPressed, rangedWeapon.GetTechniqueCooldown(techniques[2]), CrossbowPoisonButtonEnabled);

        wheel.OpenRangedWeapon();
    }

    /// <summary>
    /// All three knife buttons draw on projectile entry 0, and each needs a different number of
    /// knives.
    /// </summary>
    private bool SingleKnifeButtonEnabled(LWTechniqueButton button)
    {
        return projectilesInfo[0].count > 0;
    }

    private bool MultipleKnifeButtonEnabled(LWTechniqueButton button)
    {
        // The multiple throw needs at least 3 knives.
        return projectilesInfo[0].count >= 3;
    }

    private bool AreaKnifeButtonEnabled(LWTechniqueButton button)
    {
        // The area throw needs at least 2 knives and more than one enemy alive in the combat
        // manager's list.
        return projectilesInfo[0].count >= 2 && LWArenaManager.combatManager.GetAllEnemies().Count > 1;
    }

    private void OpenKnivesWheel()
    {
        LWPowersWheel wheel = LWArenaManager.guiManager.powersWheel;

        LWTechniqueButton button;

        List<LWItemTechnique> techniques = playerState.GetTechniques(rangedWeapon.weaponData);

        button = wheel.GetButton(0);
        // Slot 0 uses technique 0, slot 1 uses technique 2 and slot 2 uses technique 1, each
        // paired with its own enable rule.
        button.Setup(OnWeaponActionButtonPressed, rangedWeapon.GetTechniqueCooldown(techniques[0]), SingleKnifeButtonEnabled);

        button = wheel.GetButton(1); 
        button.Setup(OnWeaponActionButtonPressed, rangedWeapon.GetTechniqueCooldown(techniques[2]), MultipleKnifeButtonEnabled);

        button = wheel.GetButton(2);
        button.Setup(OnWeaponActionButtonPressed, rangedWeapon.GetTechniqueCooldown(techniques[1]), AreaKnifeButtonEnabled);
        wheel.OpenRangedWeapon();
    }

    private void OpenSwordOfTheSunWheel()
    {
        LWPowersWheel wheel = LWArenaManager.guiManager.powersWheel;

        int i = 0;
        List<LWItemTechnique> techniques = playerState.GetTechniques(swordOfTheSun.weaponData);
        // One button per Sun sword technique from slot 0, using the same endurance and kai checks
        // as the main weapon.
        for (i = 0; i < techniques.Count; i++)
        {
            LWTechniqueButton button = wheel.GetButton(i); 
            button.Setup(OnWeaponActionButtonPressed, swordOfTheSun.GetTechniqueCooldown(techniques[i]), MainWeaponButtonEnabled, MainWeaponButtonPressOnDisabled, true);
        }

        // The wheel is told how many of the sword's techniques are unlocked.
        wheel.OpenSwordOfTheSun(playerState.GetNumUnlockedTechniques(swordOfTheSun.weaponData));
    }

    public void OnFighterClickedCallback(System.Object sender, EventArgs args)
    {
        // The as cast yields null for a sender that is not an LWFighter, which clears Target.
        Target = sender as LWFighter;
    }

    private void FinishCombat()
    {
        // Ends the combat through the arena combat manager.
        LWArenaManager.combatManager.OnCombatFinished();
    }

    //************************************************
    // PLAYER INPUT PROCESSING CALLBACKS
    //************************************************

    private void OnClick()
    {
        // Each input callback forwards to the current state; a state that wants to change throws
        // LWChangeStateException, and the next state it carries is applied through
        // StateTransition.
        try
        {
            (currentState as LWPlayerState).OnClick();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnTacticalCooldownComplete()
    {
        // Same forwarding pattern: a transition requested while the tactical cooldown completes is
        // applied here.
        try
        {
            (currentState as LWPlayerState).OnTacticalCooldownComplete();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnTacticalCountdownComplete()
    {
        try
        {
            (currentState as LWPlayerState).OnTacticalCountdownComplete();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnHealthFinished()
    {
        // Health running out is routed through the state, which decides any transition such as
        // death handling.
        try
        {
            (currentState as LWPlayerState).OnHealthFinished();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnKaiButtonPressed(LWGameButton button)
    {
        try
        {
            (currentState as LWPlayerState).OnKaiButtonPressed();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnBeltActionButtonPressed(LWGameButton button)
    {
        // The button is passed on with an as cast, so any other button type reaches the state as
        // null.
        try
        {
            (currentState as LWPlayerState).OnBeltActionButtonPressed(button as LWBeltActionButton);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnWeaponActionButtonPressed(LWGameButton button)
    {
        // Technique buttons from every wheel end here, and the state receives the pressed button
        // as an LWTechniqueButton.
        try
        {
            (currentState as LWPlayerState).OnWeaponActionButtonPressed(button as LWTechniqueButton);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnKaiActionButtonPressed(LWGameButton button)
    {
        try
        {
            (currentState as LWPlayerState).OnKaiActionButtonPressed(button as LWTechniqueButton);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnExecuteCombo(float successPercentage, bool qteSuccess)
    {
        // The combo's success percentage and QTE result are passed to the state unchanged.
        try
        {
            (currentState as LWPlayerState).OnExecuteCombo(successPercentage, qteSuccess);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public override void OnAttackNotification(AttackData attackData)
    {
        // Incoming attacks from enemies reach the player here and are resolved by the current
        // state.
        try
        {
            (currentState as LWPlayerState).OnAttackNotification(attackData);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }


    //************************************************
    // LOCK ACTION CALLBACKS
    //************************************************

    public override void OnCombatLocked(LWFighter locker)
    {
        try
        {
            (currentState as LWPlayerState).OnCombatLocked(locker);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public override bool AcceptLockRequest(LWFighter unlocker)
    {
        // Lock requests are answered directly by the state, with no transition handling around the
        // call.
        return (currentState as LWPlayerState).AcceptLockRequest(unlocker);
    }

    public override void OnCombatUnlocked(LWFighter unlocker)
    {
        (currentState as LWPlayerState).OnCombatUnlocked(unlocker);
    }

    public void OnSetTarget()
    {
        try
        {
            (currentState as LWPlayerState).OnSetTarget();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    //************************************************
    // DAMAGE ACTION CALLBACKS
    //************************************************

    public override void OnDamage(float damagePoints = 0)
    {
        // Damage passes through the state, so the same hit can be handled differently in each
        // state.
        try
        {
            (currentState as LWPlayerState).OnDamage(damagePoints);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void ForceDeath()
    {
        // Forced death still goes through the state, so the state chooses the resulting
        // transition.
        try
        {
            (currentState as LWPlayerState).ForceDeath();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnDodge()
    {
        try
        {
            (currentState as LWPlayerState).OnDodge();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnParry()
    {
        try
        {
            (currentState as LWPlayerState).OnParry();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnClash()
    {
        // Clash, clash end and the pushes that follow it each go to the state in turn.
        try
        {
            (currentState as LWPlayerState).OnClash();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnClashEnd()
    {
        try
        {
            (currentState as LWPlayerState).OnClashEnd();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnPushAfterClash()
    {
        try
        {
            (currentState as LWPlayerState).OnPushAfterClash();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnPushAfterStrangleHold()
    {
        try
        {
            (currentState as LWPlayerState).OnPushAfterStrangleHold();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }
    
    public void OnCounterAttack(float successPercentage, bool qteSuccess)
    {
        // The counter attack forwards the QTE percentage and success flag like a combo does.
        try
        {
            (currentState as LWPlayerState).OnCounterAttack(successPercentage, qteSuccess);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnCounterAttackFailed()
    {
        try
        {
            (currentState as LWPlayerState).OnCounterAttackFailed();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnStagger()
    {
        try
        {
            (currentState as LWPlayerState).OnStagger();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void OnStaggerEnd()
    {
        try
        {
            (currentState as LWPlayerState).OnStaggerEnd();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void NotifyDodge()
    {
        try
        {
            (currentState as LWPlayerState).NotifyDodge();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    //************************************************
    // COMBAT ACTION CALLBACKS
    //************************************************
    public void FinishTechnique()
    {
        // Technique start and finish both route through the state, which can throw to change state
        // at either point.
        try
        {
            (currentState as LWPlayerState).FinishTechnique();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void StartTechnique(LWItemTechnique technique)
    {
        try
        {
            (currentState as LWPlayerState).StartTechnique(technique);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    //************************************************
    // VICTORY ACTION CALLBACK
    //************************************************
    public void OnWin()
    {
        // win is set before the state is called, so it is already true even when the state throws
        // to change state.
        win = true;
        
        try
        {
            (currentState as LWPlayerState).OnWin();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    //************************************************
    // TIMER CALLBACKS
    //************************************************
    public void OnBeginImmediateSlowMotion(float timeScale)
    {
        // Fades straight to the given time scale with zero durations, unlike the fading slow
        // motion calls below, which go through the state.
        TimeManager.Instance.FadeTo(timeScale, 0f, 0f);
    }

    public void OnBeginSlowMotion(float fadeTime)
    {
        (currentState as LWPlayerState).OnBeginSlowMotion(fadeTime, 0f);
    }
    public void OnEndSlowMotion(float fadeTime = 0f)
    {
        (currentState as LWPlayerState).OnEndSlowMotion(fadeTime);
    }


    //************************************************
    // STANDARD NOTIFICATIONS CALLBACKS
    //************************************************

    public override void OnParryNotification()
    {
        try
        {
            (currentState as LWPlayerState).OnParryNotification();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public override void OnDodgeNotification()
    {
        try
        {
            (currentState as LWPlayerState).OnDodgeNotification();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }


    //************************************************
    // OTHER NOTIFICATIONS CALLBACKS
    //************************************************

    public virtual void OnTelekinesisTargetHit(LWTelekinesisThrowable throwable)
    {
        try
        {
            (currentState as LWPlayerState).OnTelekinesisTargetHit(throwable);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public virtual void OnMindBlastEnd()
    {
        // Mind blast end and attack are forwarded like the other callbacks; the attack passes its
        // QTE values on to the state.
        try
        {
            (currentState as LWPlayerState).OnMindBlastEnd();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public virtual void OnMindBlastAttack(float successPercentage, bool qteSuccess)
    {
        try
        {
            (currentState as LWPlayerState).OnMindBlastAttack(successPercentage, qteSuccess);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public virtual void OnFinishing()
    {
        try
        {
            (currentState as LWPlayerState).OnFinishing();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    //************************************************
    // CLICK NOTIFICATIONS CALLBACKS
    //************************************************

    public override void OnFighterClicked(LWFighter fighter)
    {
        (currentState as LWPlayerState).OnFighterClicked(fighter);
    }

    public virtual void OnWakeUpSuccess()
    {
        (currentState as LWPlayerState).OnWakeUpSuccess();
    }

    public virtual void OnWakeUpFailed()
    {
        // A failed wake up can change state, while a successful one is forwarded without
        // transition handling.
        try
        {
            (currentState as LWPlayerState).OnWakeUpFailed();
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public override void OnNotification(string message, LWFighter sender = null)
    {
        // Generic messages, with the optional sending fighter, are handled by the current state.
        try
        {
            (currentState as LWPlayerState).OnNotification(message, sender);
        }
        catch (LWChangeStateException changeStateException)
        {
            StateTransition(changeStateException.GetNextState());
        }
    }

    public void PlayStandardIdleAnimation()
    {
        (currentState as LWPlayerState).PlayStandardIdleAnimation();
    }

    public override bool CanWaitAnimationBeExecuted()
    {
        // These checks only ask the current state and return its answer.
        return (currentState as LWPlayerState).CanWaitAnimationBeExecuted();
    }

    public override bool CanFighterBeenSpawned()
    {
        return (currentState as LWPlayerState).CanFighterBeenSpawned();
    }

    public override bool CanFighterDefence()
    {
        return (currentState as LWPlayerState).CanFighterDefence();
    }

    private void ActivateHealing()
    {
        // The cure is recorded for achievement tracking before the effect plays.
        GetAchievementsInfo().cureAction = true;
        ActivateGfx(currentTechnique.GfxDescs[0].gfx);
        // Health is restored to full by the rounded gap, for example a max of 100 with 62.4 left
        // gives 38, and the popup shows that same amount.
        int diff = Mathf.RoundToInt(playerState.Health.MaxValueMod - playerState.Health.Value);
        playerState.Health.Increase(diff);
        gui.ShowPlayerCurePoints(headTransform, headTransform.position.y, diff);
        // Endurance is also refilled to its modified maximum, but no popup is shown for it.
        diff = Mathf.RoundToInt(playerState.Endurance.MaxValueMod - playerState.Endurance.Value);
        playerState.Endurance.Increase(diff);
    }

    private void DeactivateHealing()
    {
        // Stops the first gfx of currentTechnique, the one ActivateHealing started, so
        // currentTechnique must not change between the two calls.
        StopLoopingGfx(currentTechnique.GfxDescs[0].gfx);
    }

    public void ShowBeltItem()
    {
        // The belt slot of the selected item indexes beltItemsObjects, so both must use the same
        // slot order.
        int slot = playerState.Equipment.Belt.GetSlotOf(selectedBeltItem);
        GameObject beltItem = beltItemsObjects[slot];
        // A missing object or a missing BeltItemFX component only skips the step it affects;
        // OnShow runs before the object is activated.
        BeltItemFX fx = beltItem != null ? beltItem.GetComponent<BeltItemFX>() : null;
        if (fx != null)
        {
            fx.OnShow(selectedBeltItem);
        }
        if (beltItem != null) { 
            beltItem.SetActive(true);
        }
    }
}
