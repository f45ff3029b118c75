/*
 * LWModifier variant that carries a serializable AnimationClip.
 */
using System;
using UnityEngine;

[Serializable]
public class LWAnimationModifier : LWModifier
{
    public AnimationClip animation;
}
