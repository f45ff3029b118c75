/*
 * Buff that carries heal and defense probability curves, idle, wait and entry animations, a
 * priority and a string; the two properties return the same curves as the public fields.
 */
using UnityEngine;

public class LWCombatBehaviour : LWBuff
{
	public AnimationCurve healProbability;
	public AnimationCurve defenseProbability;
	public AnimationClip idleAnimation;
	public AnimationClip[] waitAnimations;
	public AnimationClip onEnterAnimation;
	public int priority;
	public string OnLowPrioritySetFailed;

	public AnimationCurve HealProbability
	{
		get { return healProbability; }
	}

	public AnimationCurve DefenseProbability
	{
		get { return defenseProbability; }
	}
}
