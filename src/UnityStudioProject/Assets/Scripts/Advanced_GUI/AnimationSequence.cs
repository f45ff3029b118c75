using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[RequireComponent (typeof(Animation))]
public class AnimationSequence : MonoBehaviour
{
	public bool animationEnded
	{
		get
		{
			// Ended only when not updating itself, not driven by a parent and not looping.
			return !enabled && !synchronized && !looping;
		}
	}
	
	void Awake()
	{
		// Update stays off until Play fills currentStates, because it indexes the first state.
		enabled = false;
		parentSequence = null;
		childSequences = new List<AnimationSequence>();
		currentStates = new List<AnimationState>();
	}
	
	public void AddClip(AnimationClip clip)
	{
		if (clip != null)
		{
			animation.AddClip(clip, clip.name);
		}
	}
	
	public void AddClips(IEnumerable<AnimationClip> clips)
	{
		foreach (AnimationClip clip in clips)
		{
			animation.AddClip(clip, clip.name);
		}
	}
	
	public void Play(AnimationClip clip, System.Action onAnimationEnded = null, AnimationSequence attachToParent = null)
	{
		Play(Enumerable.Repeat(clip, 1), false, onAnimationEnded, attachToParent);
	}
	
	public void Play(IEnumerable<AnimationClip> clips, System.Action onAnimationEnded = null, AnimationSequence attachToParent = null)
	{
		Play(clips, false, onAnimationEnded, attachToParent);
	}
	
	public void CrossFade(AnimationClip clip, System.Action onAnimationEnded = null, AnimationSequence attachToParent = null)
	{
		Play(Enumerable.Repeat(clip, 1), true, onAnimationEnded, attachToParent);
	}
	
	public void CrossFade(IEnumerable<AnimationClip> clips, System.Action onAnimationEnded = null, AnimationSequence attachToParent = null)
	{
		Play(clips, true, onAnimationEnded, attachToParent);
	}

	public void Play(AnimationClip clip, bool crossFade, System.Action onAnimationEnded = null, AnimationSequence attachToParent = null)
	{
		Play(Enumerable.Repeat(clip, 1), crossFade, onAnimationEnded, attachToParent);
	}
	
	public void Play(IEnumerable<AnimationClip> clips, bool crossFade, System.Action notification = null, AnimationSequence attachToParent = null)
	{
		// First we notify the end of the previous animation sequence
		if (this.onAnimationEnded != null)
		{
			// The field is cleared before the old callback runs, so a callback that starts a new
			// Play or calls Stop does not fire it a second time.
			System.Action oldOnAnimationEnded = this.onAnimationEnded;
			this.onAnimationEnded = null;
			oldOnAnimationEnded();
		}
		
		// Then we take all AnimationStates of clips whose animation section needs to be played
		currentStates = clips.Select(cl => animation[cl.name]).ToList();

		// Then we call animation to Play first of them, rest will be played one by one after first will end
		if (crossFade)
		{
			// Clips must be non-empty and already added through AddClip, since the first state is
			// indexed directly.
			animation.CrossFade(currentStates[0].name);
		}
		else
		{
			animation.Play(currentStates[0].name);
		}

		looping = (currentStates[0].wrapMode == WrapMode.Loop);
		if (looping && currentStates.Count > 1)
		{
			Log.LogWarning("Playing animation sequence and the first clip has Loop wrap mode");
		}

		// If we watch one animation sequence in some other, we don't want to set current sequence onEnded notification,
		// because it would screw up our local Update computation process in the case
		// ex. "complex_breath_in" - "still" animation sequence inside "complex" animation sequence.
		parentSequence = attachToParent;
		
		if (parentSequence == null)
		{
			this.onAnimationEnded += notification;
			// A looping first clip never ends by itself, so Update stays off and the sequence runs
			// until Stop or the next Play.
			enabled = !looping;
			synchronized = false;
		}
		else
		{
			// An attached sequence hands its callback to the parent and stays disabled; the
			// parent's Update advances it.
			parentSequence.onAnimationEnded += notification;
			parentSequence.childSequences.Add(this);
			enabled = false;
			synchronized = true;
		}
	}
	
	void Update()
	{
		// The parent waits until every child has also finished its current clip, so both sequences
		// switch clips together.
		if (currentStates[0].normalizedTime >= 1.0f)
		{
			foreach (AnimationSequence child in childSequences)
			{
				if (child.currentStates.Count > 0 && child.currentStates[0].normalizedTime < 1.0f)
				{
					return;
				}
			}
			
			// Changing animation if there is another one
			if (!PlayNextClip())
			{
				// It must be the last clip, so we stop our animation sequence
				Stop();
			}
		}
	}
	
	// returns if there are any more clips to play
	private bool PlayNextClip()
	{
		// Current state over. Forgeting it and switching to the next one
		if (currentStates.Count > 0)
		{
			currentStates.RemoveAt(0);
		}
		
		if (currentStates.Count > 0)
		{
			// Playing next clip
			animation.Play(currentStates[0].name);
			
			looping = (currentStates[0].wrapMode == WrapMode.Loop);
			if (looping && currentStates.Count > 1)
			{
				Log.LogWarning("Playing animation sequence and a middle clip has Loop wrap mode");
			}

			foreach (AnimationSequence child in childSequences)
			{
				// Children move to their next clip in step with the parent.
				child.PlayNextClip();
			}
			
			return true;
		}
		
		return false;
	}
	
	public void Stop(bool stopAnimation = false)
	{
		if (stopAnimation)
		{
			animation.Stop();
		}

		// Setting things up so no lingering data remains
		enabled = false;
		synchronized = false;
		looping = false;

		currentStates.Clear();
		
		foreach (AnimationSequence child in childSequences)
		{
			// A child's own callback is normally null here, since its notification was given to
			// the parent.
			child.Stop();
		}
		childSequences.Clear();

		if (onAnimationEnded != null)
		{
			System.Action oldOnAnimationEnded = onAnimationEnded;
			onAnimationEnded = null;
			oldOnAnimationEnded();
		}
	}

	public float RemainingTime()
	{
		float time = 0f;

		if (currentStates.Count > 0)
		{
			// Example: current clip length 2 s at time 0.5 s, then a 3 s clip, gives 4.5 s.
			time += currentStates[0].length - currentStates[0].time;

			foreach (AnimationState state in currentStates.Skip(1))
			{
				time += state.length;
			}
		}

		return time;
	}

	public float GetLength()
	{
		float length = 0f;

		if (currentStates.Count > 0)
		{
			length += currentStates[0].length;

			foreach (AnimationState state in currentStates.Skip(1))
			{
				length += state.length;
			}
		}
		
		return length;
	}

	private AnimationSequence parentSequence;
	private List<AnimationSequence> childSequences;
	private List<AnimationState> currentStates;
	
	private System.Action onAnimationEnded;
	
	private bool synchronized;
	private bool looping;
}
