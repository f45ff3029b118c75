/*
 * Keeps named per-animation delays. GetDelay returns the first entry with the name, or 0 when
 * there is none. SetDelay overwrites that entry or appends a new one, so names set through
 * SetDelay stay unique.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Extra delays, by animation name, for the content animations on this object
/// and under it.
/// </summary>
public class ContentAnimationDelay : MonoBehaviour
{
	[Serializable]
	public class AnimationDelay
	{
		public string animationName;
		public float delay;
	}
	
	public List<AnimationDelay> delays = new List<AnimationDelay>();
	
	public float GetDelay(string animationName)
	{
		foreach (AnimationDelay animationDelay in delays)
		{
			if (animationDelay.animationName == animationName)
			{
				return animationDelay.delay;
			}
		}
		return 0f;
	}
	
	public void SetDelay(string animationName, float delay)
	{
		foreach (AnimationDelay animationDelay in delays)
		{
			if (animationDelay.animationName == animationName)
			{
				animationDelay.delay = delay;
				return;
			}
		}
		
		// Only reached when no entry has this name.
		AnimationDelay newDelay = new AnimationDelay();
		newDelay.animationName = animationName;
		newDelay.delay = delay;
		delays.Add(newDelay);
	}
}
