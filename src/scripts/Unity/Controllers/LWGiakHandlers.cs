/*
 * Enemy handlers for a Giak decide whether the stone throw may start, drop frenzy on stun, and set
 * up and tear down frenzy. A damage subscription added when frenzy is set can end frenzy early and
 * is removed when it is unset.
 */
using UnityEngine;

public class LWGiakHandlers : LWEnemyHandlers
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
    void CanThrowStone()
    {
        // The special technique is blocked while FRENZY is an active debuff.
        enemy.canExecuteSpecialTechnique = !enemy.HasActiveDebuff(BuffId.FRENZY);
    }

    // on state removed
    void RemoveFrenzyOnStun()
    {
        // Only a FRENZY behaviour is unset here; any other current behaviour stays.
        if (enemy.Behaviour.id == BuffId.FRENZY)
        {
            enemy.UnsetBehaviour(enemy.Behaviour, true);
        }
    }

    // Special Techniques
    void OnFrenzySet(LWFighter.OnSetHandlerArgs args)
    {
        if (enemy.HasActiveDebuff(BuffId.DISARMED))
        {
            enemy.RemoveDebuff(enemy.GetActiveDebuffByType(BuffId.DISARMED), true);
        }

        // OnFrenzyUnset must remove this subscription, or later damage would keep unsetting
        // whatever behaviour is current.
        enemy.OnApplyDamageEvent += OnFrenzyApplyDamageEvent;

        LWCombatBehaviour frenzy = args.buff as LWCombatBehaviour;
        enemy.ActivateGfx(frenzy.gfxDescriptors[0].gfx);
        enemy.ActivateGfx(args.buff.gfxDescriptors[1].gfx);
        enemy.ForceDefenseExit();
        enemy.animationSequence.CrossFade(frenzy.onEnterAnimation, OnFrenzyEnterAnimationFinished);
        enemy.tacticalTime.ResetCountdown();

        GetComponent<FrenzyFx>().StartFrenzyFx();
    }

    void OnFrenzyApplyDamageEvent()
    {
        // && binds tighter than ||, so the null check guards only the tag test, and heavy damage
        // alone also ends frenzy.
        if (enemy.skirmishData.attackData.attackTechnique != null && enemy.skirmishData.attackData.attackTechnique.HasTag(LWItemTechniqueTags.Mind_Blast_Attack) ||
            (enemy.skirmishData.attackData.causeHeavyDamage))
        {
            enemy.UnsetBehaviour(enemy.Behaviour, true);
        }
    }

    void OnFrenzyEnterAnimationFinished()
    {
        enemy.PlayIdleAnimation(true);
    }

    void OnFrenzyUnset(LWBuff behaviour)
    {
        enemy.OnApplyDamageEvent -= OnFrenzyApplyDamageEvent;
        GetComponent<FrenzyFx>().EndFrenzyFx();
        enemy.StopLoopingGfx(behaviour.gfxDescriptors[1].gfx);
    }
}
