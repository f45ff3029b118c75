/*
 * Gives a wolf state's settings from a WolfStatePrototype asset at run time. Most properties
 * return the prototype's own fields, so the list and arrays handed out are the asset's objects,
 * not copies. The intro and exit techniques are the exception: the constructor instantiates each
 * one from its prototype, so every WolfState owns its own technique instances. GetWaitAnimation
 * draws a random wait clip.
 */
using System.Collections.Generic;
using UnityEngine;

public class WolfState
{
    private WolfStatePrototype prototype;
    private LWItemTechnique introTechnique;
    private LWItemTechnique exitTechnique;

    public WolfState(WolfStatePrototype prototype)
    {
        this.prototype = prototype;
        // A missing technique prototype stays null, so IntroTechnique or ExitTechnique then
        // returns null.
        introTechnique = prototype.introTechnique != null ? prototype.introTechnique.Instantiate() : null;
        exitTechnique = prototype.exitTechnique != null ? prototype.exitTechnique.Instantiate() : null;
    }

    public AnimationClip IdleAnimation
    {
        get { return prototype.idleAnimation; }
    }

    public List<AnimationClip> WaitAnimations
    {
        get { return prototype.waitAnimations; }
    }

    public float MinWaitAnimationRate
    {
        get { return prototype.minWaitAnimationRate; }
    }

    public float MaxWaitAnimationRate
    {
        get { return prototype.maxWaitAnimationRate; }
    }

    public float MinActionRate
    {
        get { return prototype.minActionRate; }
    }

    public float MaxActionRate
    {
        get { return prototype.maxActionRate; }
    }

    public LWItemTechnique IntroTechnique
    {
        get { return introTechnique; }
    }

    public LWItemTechnique ExitTechnique
    {
        get { return exitTechnique; }
    }

    public List<GfxDescriptor> GfxDescs
    {
        get { return prototype.gfxDescs; }
    }

    public float CooldownTime
    {
        get { return prototype.cooldownTime; }
    }

    public float[] Damages
    {
        get { return prototype.damages; }
    }

    public float[] CriticProbabilities
    {
        get { return prototype.criticProbabilities; }
    }

    public float[] DebuffProbabilities
    {
        get { return prototype.debuffProbabilities; }
    }

    public BuffId Debuff
    {
        get { return prototype.debuff; }
    }

    public AnimationClip GetWaitAnimation()
    {
        if (prototype.waitAnimations.Count > 0)
        {
            // The integer Random.Range excludes its upper bound: with 3 clips the index is 0, 1 or
            // 2. An empty list gives null.
            return prototype.waitAnimations[Random.Range(0, prototype.waitAnimations.Count)];
        }
        return null;
    }
}
