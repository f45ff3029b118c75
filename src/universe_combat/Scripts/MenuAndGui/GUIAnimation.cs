/*
 * Drives the visibility, from 0 to 1, of every GUIAnimation under a target. Show and Hide do it at
 * once, and AnimateShow and AnimateHide fade it in a coroutine over unscaled time. Each element
 * stores its current visibility and an animationId. Every show, hide or fade start raises that id,
 * so a running fade only moves elements whose id still matches the one it recorded, and the newest
 * request wins. The target is activated before showing and deactivated after a hide ends.
 * Subclasses draw the value through ApplyVisibility.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A GUI element that can be shown and hidden, at once or fading over real time.
/// The static methods show or hide every GUIAnimation under an object; each kind
/// of element applies its own visibility (0 hidden, 1 shown).
/// </summary>
public abstract class GUIAnimation : MonoBehaviour
{
    private float visibility = 1.0f;
    /// <summary>
    /// A fade compares this with the value it set to tell whether it still owns the element.
    /// </summary>
    private int animationId;

    protected abstract void ApplyVisibility(float visibility);

    private void SetVisibility(float value)
    {
        visibility = value;
        ApplyVisibility(value);
    }

    public static void Show(GameObject target)
    {
        target.SetActive(true);
        // The true argument includes inactive children, so elements under disabled objects are set
        // too.
        foreach (GUIAnimation animation in target.GetComponentsInChildren<GUIAnimation>(true))
        {
            animation.animationId++;
            animation.SetVisibility(1.0f);
        }
    }

    public static void Hide(GameObject target)
    {
        foreach (GUIAnimation animation in target.GetComponentsInChildren<GUIAnimation>(true))
        {
            animation.animationId++;
            animation.SetVisibility(0.0f);
        }
        target.SetActive(false);
    }

    public static YieldInstruction AnimateShow(GameObject target, float duration = 1.0f, Action onEnded = null)
    {
        target.SetActive(true);
        return Animate(target, 1.0f, duration, onEnded);
    }

    public static YieldInstruction AnimateHide(GameObject target, float duration = 1.0f, Action onEnded = null)
    {
        return Animate(target, 0.0f, duration, onEnded);
    }

    private static YieldInstruction Animate(GameObject target, float visibility, float duration, Action onEnded)
    {
        // Unlike Show and Hide, this collects only components on active objects.
        GUIAnimation[] animations = target.GetComponentsInChildren<GUIAnimation>();
        if (animations.Length == 0)
        {
            // With nothing to fade, the hide or show finishes at once and onEnded runs before
            // returning null.
            if (visibility == 0.0f)
            {
                target.SetActive(false);
            }
            if (onEnded != null)
            {
                onEnded();
            }
            return null;
        }
        // The coroutine runs on the first element, so deactivating that element's object stops the
        // fade.
        return animations[0].StartCoroutine(Run(target, animations, visibility, duration, onEnded));
    }

    private static IEnumerator Run(GameObject target, GUIAnimation[] animations, float visibility, float duration, Action onEnded)
    {
        int[] ids = new int[animations.Length];
        float[] from = new float[animations.Length];
        for (int i = 0; i < animations.Length; ++i)
        {
            ids[i] = ++animations[i].animationId;
            // Each fade starts from the element's current value, so a reversal mid-fade continues
            // smoothly: hiding from 0.4 over 1 s gives 0.2 after 0.5 s.
            from[i] = animations[i].visibility;
        }

        float elapsed = 0.0f;
        while (elapsed < duration)
        {
            yield return null;
            // Unscaled time keeps the fade running while Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            for (int i = 0; i < animations.Length; ++i)
            {
                if (animations[i].animationId == ids[i])
                {
                    animations[i].SetVisibility(Mathf.Lerp(from[i], visibility, t));
                }
            }
        }

        // An element animated again meanwhile belongs to that newer animation.
        bool superseded = false;
        for (int i = 0; i < animations.Length; ++i)
        {
            if (animations[i].animationId == ids[i])
            {
                animations[i].SetVisibility(visibility);
            }
            else
            {
                superseded = true;
            }
        }

        // A show started during this hide keeps the target active, but onEnded is still called.
        if (visibility == 0.0f && !superseded)
        {
            target.SetActive(false);
        }
        if (onEnded != null)
        {
            onEnded();
        }
    }
}
