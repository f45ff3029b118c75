/*
 * Gourgaz handlers set canExecuteSpecialTechnique for each special technique. The venom spit runs
 * in two steps. The warning step leaves only the ranged attack selectable and adds the spit
 * warning buff, whose set and unset handlers show and stop its gfx. The spit step then restores
 * the other techniques and removes the warning.
 */
using UnityEngine;

public class LWGourgazHandlers : LWEnemyHandlers
{
    void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        base.Start();
    }

    // state enter conditions
    void CanExecuteStrangleHold()
    {
        enemy.canExecuteSpecialTechnique = !enemy.Target.HasActiveDebuff(BuffId.PETRIFIED);
    }

    // Special Techniques
    void OnSpitWarningSet(LWFighter.OnSetHandlerArgs args)
    {
        enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
    }

    void OnSpitWarningUnset(LWBuff buff)
    {
        enemy.StopLoopingGfx(buff.gfxDescriptors[0].gfx);
    }

    void CanApplyFrenzy()
    {
        // This is true only with exactly two GIAK fighting; one or three gives false.
        enemy.canExecuteSpecialTechnique = LWArenaManager.combatManager.GetFightingEnemyCount(EnemyType.GIAK) == 2;
    }

    void ApplyFrenzy()
    {
        enemy.tacticalTime.ResetCooldown(true);
        LWArenaManager.combatManager.ApplyDebuffToAllies(enemy, BuffId.FRENZY);
    }

    void VenomSpitWarning()
    {
        foreach (LWEnemySpecialTechnique technique in enemy.enemyState.SpecialTechniques)
        {
            // Every technique is disabled first, so the ranged attack re-enabled next is the only
            // choice.
            technique.selectable = false;
        }

        LWEnemySpecialTechnique rangedAttack = enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Ranged_Attack);
        rangedAttack.selectable = true;

        enemy.AddBuff(enemy.GetBuffByType(BuffId.GOURGAZ_SPIT_WARNING), false);
        enemy.tacticalTime.ResetCooldown(true);
    }

    void VenomSpit()
    {
        foreach (LWEnemySpecialTechnique technique in enemy.enemyState.SpecialTechniques)
        {
            technique.selectable = true;
        }

        // This is the inverse of the warning step: every technique except the ranged attack
        // becomes selectable.
        LWEnemySpecialTechnique rangedAttack = enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Ranged_Attack);
        rangedAttack.selectable = false;

        enemy.RemoveBuff(enemy.GetBuffByType(BuffId.GOURGAZ_SPIT_WARNING), true);
        enemy.ActivateGfx(rangedAttack.technique.GfxDescs[0].gfx);
    }

    void CanExecuteEarthQuake()
    {
        enemy.canExecuteSpecialTechnique = enemy.enemyState.Health.Amount <= 1;
    }
}
