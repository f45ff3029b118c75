/*
 * Plays one clip of this object's Animation by hand, advancing it each frame by unscaled time
 * times a speed, so it moves whatever the time scale. A play call stops the previous clip and
 * samples the new one at its start; Update then samples each step, and a non-looping clip ends on
 * its last frame before its callback runs.
 */
using UnityEngine;
using System;

/// <summary>
/// Plays the clips of the Animation on this object in real time, whatever the
/// time scale is (the GUI keeps moving while the game is slowed or paused).
/// </summary>
public class UnscaledAnimationPlayer : MonoBehaviour
{
    private AnimationState currentState;
    private bool loop;
    private float speed;
    private Action<UnscaledAnimationPlayer> onEnded;

    public void PlayUnscaledAnimation(string animationName, bool loop, Action<UnscaledAnimationPlayer> onEnded = null, float speed = 1.0f)
    {
        StopAnimation();

        this.loop = loop;
        this.speed = speed;
        this.onEnded = onEnded;

        animation.Play(animationName);
        currentState = animation[animationName];
        // A zero speed keeps Unity from advancing the state itself, so only Update moves it.
        currentState.speed = 0.0f;
        SampleCurrentAnimation(0.0f);
    }

    /// <summary>
    /// Plays the animation so that it lasts the given time.
    /// </summary>
    public void PlayUnscaledAnimationForceLength(string animationName, bool loop, float length)
    {
        // The speed stretches the clip to the given length: a 2 s clip forced to 0.5 s plays at
        // speed 4.
        PlayUnscaledAnimation(animationName, loop, null, animation[animationName].length / length);
    }

    public bool IsPlaying()
    {
        return currentState != null;
    }

    public void SampleCurrentAnimation(float time)
    {
        currentState.time = time;
        animation.Sample();
    }

    public void SampleCurrentAnimationNormalized(float normalizedTime)
    {
        SampleCurrentAnimation(normalizedTime * currentState.length);
    }

    public void StopAnimation()
    {
        if (currentState != null)
        {
            currentState.enabled = false;
            currentState = null;
        }
        onEnded = null;
    }

    private void Update()
    {
        if (currentState == null)
        {
            return;
        }

        float length = currentState.length;
        float time = currentState.time + Time.unscaledDeltaTime * speed;
        if (time < length)
        {
            SampleCurrentAnimation(time);
        }
        else if (loop)
        {
            // Wraps past the end: a 1 s clip at 1.3 s shows 0.3 s, and a zero-length clip stays at
            // 0.
            SampleCurrentAnimation(length > 0.0f ? time % length : 0.0f);
        }
        else
        {
            SampleCurrentAnimation(length);
            // The callback is kept before StopAnimation clears it, and called last so it can start
            // another clip.
            Action<UnscaledAnimationPlayer> ended = onEnded;
            StopAnimation();
            if (ended != null)
            {
                ended(this);
            }
        }
    }
}
