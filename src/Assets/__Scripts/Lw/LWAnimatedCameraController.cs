/*
 * Drives a camera from animation clips through an AnimationSequence that Awake adds to the object.
 * Awake also snapshots the clips held by the object's legacy Animation component. Play with only a
 * sequence argument replays that snapshot, while AddAnimations and the other Play overload work
 * with clips passed in. AnimationComplete reports the sequence's end flag.
 */
using UnityEngine;

/**
 * Camera using an animation to build the view transformation.
 */
public class LWAnimatedCameraController : MonoBehaviour
{
    public Transform location;

    void Awake()
    {
        animationSequence = this.gameObject.AddComponent<AnimationSequence>();
        // With a single clip, the clip comes from animation.clip. Otherwise every AnimationState
        // is enumerated and its clip is stored in order.
        if (animation.GetClipCount() == 1)
        {
            clips = new AnimationClip[] {animation.clip};
        }
        else
        {
            clips = new AnimationClip[animation.GetClipCount()];
            int ci=0;
            foreach (AnimationState state in animation)
            {
                clips[ci++] = state.clip;
            }
        }
    }
	
	public void AddAnimations(AnimationClip[] clips)
	{
	    animationSequence.AddClips(clips);
	}

    public void Play(AnimationSequence synchWithSequence)
    {
        // Only whether a sequence was supplied reaches AnimationSequence, as a boolean. The
        // sequence object itself is not passed on.
        animationSequence.Play(clips, synchWithSequence != null);
    }
    
    public void Play(AnimationClip[] clips, AnimationSequence synchWithSequence)
    {
        animationSequence.Play(clips, null, synchWithSequence);
    }

    public bool AnimationComplete()
    {
        return animationSequence.animationEnded;
    }

    public void Stop()
    {
        animationSequence.Stop(true);
    }
    

    // --------------------------------------------------------------------
    // Private fields
    // --------------------------------------------------------------------
	
    private AnimationClip[] clips;
    private AnimationSequence animationSequence;
}
