/*
 * Asset that holds a wolf state's settings. WolfState reads every field; it instantiates the two
 * technique prototypes and passes the other fields through unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class WolfStatePrototype : ScriptableObject
{
    public AnimationClip idleAnimation;
    public List<AnimationClip> waitAnimations;
    public float minWaitAnimationRate;
    public float maxWaitAnimationRate;
    public float minActionRate;
    public float maxActionRate;
    public LWItemTechniquePrototype introTechnique;
    public LWItemTechniquePrototype exitTechnique;
    public List<GfxDescriptor> gfxDescs;
    public float cooldownTime;
    public float[] damages;
    public float[] criticProbabilities;
    public float[] debuffProbabilities;
    public BuffId debuff;
}
