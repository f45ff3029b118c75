using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one animation on every content animation under the given objects, and
/// tells when all of them have ended.
/// </summary>
public class ContentAnimationPlayer
{
    /// <summary>
    /// The animation played.
    /// </summary>
    private string animationName;

    /// <summary>
    /// Called once all the played animations have ended.
    /// </summary>
    private Action onEnded;

    /// <summary>
    /// The content animations still playing our animation.
    /// </summary>
    private List<ContentAnimation> playing = new List<ContentAnimation>();

    public ContentAnimationPlayer(GameObject root, string animationName,
        Action onEnded = null, float delay = 0.0f, float speed = 1.0f)
        : this(new GameObject[] { root }, animationName, onEnded, delay, speed)
    {
    }

    public ContentAnimationPlayer(IEnumerable<GameObject> roots,
        string animationName, Action onEnded = null, float delay = 0.0f,
        float speed = 1.0f)
    {
        this.animationName = animationName;
        this.onEnded = onEnded;

        List<ContentAnimation> animations = new List<ContentAnimation>();
        foreach (GameObject root in roots)
        {
            foreach (ContentAnimation animation in
                root.GetComponentsInChildren<ContentAnimation>())
            {
                if (!animations.Contains(animation))
                {
                    animations.Add(animation);
                }
            }
        }

        foreach (ContentAnimation animation in animations)
        {
            if (animation.PlayAnimation(animationName, OnAnimationEnded,
                delay, speed))
            {
                playing.Add(animation);
            }
        }
    }

    /// <summary>
    /// True when no animation is playing anymore (or none could be played).
    /// </summary>
    public bool HasFinished()
    {
        return playing.Count == 0;
    }

    /// <summary>
    /// A coroutine that ends when all the animations have ended.
    /// </summary>
    public IEnumerator RunUntilFinished()
    {
        while (!HasFinished())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Brings all the playing animations to their end at once.
    /// </summary>
    public void SkipAnimation()
    {
        foreach (ContentAnimation animation in playing.ToArray())
        {
            animation.SkipAnimation(animationName);
        }
    }

    private void OnAnimationEnded(ContentAnimation caller)
    {
        playing.Remove(caller);
        if (playing.Count == 0 && onEnded != null)
        {
            onEnded();
        }
    }
}
