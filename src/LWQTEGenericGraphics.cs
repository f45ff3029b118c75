/*
 * Drives a QTE's visuals through the required UnscaledAnimationPlayer: an optional intro, a main
 * animation, and a success or fail result shown either by a spawned feedback object or by a clip
 * on this object. The intro and result calls store one caller callback in EndedDelegate. Both the
 * clip-end and feedback-end handlers forward to that callback, so only the most recently stored
 * one is ever fired.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UnscaledAnimationPlayer))]
public class LWQTEGenericGraphics : MonoBehaviour
{
    public string introAnimation;
    public string mainAnimation;

    public string successAnimation;
    public string failAnimation;

    public GameObject resultFeedbackPrefab;
    public Transform resultFeedbackSpawnPoint;

    protected Action<LWQTEGenericGraphics> EndedDelegate;
    protected UnscaledAnimationPlayer animPlayer;

    private void Awake()
    {
        EndedDelegate = null;
        animPlayer = GetComponent<UnscaledAnimationPlayer>();
    }

    /// <summary>
    /// Returns false without touching the stored callback when no intro clip is named; otherwise
    /// the clip's end is routed through InternalAnimationEnded.
    /// </summary>
    public bool PlayIntroAnimation(System.Action<LWQTEGenericGraphics> endedDelegate = null)
    {
        if (string.IsNullOrEmpty(introAnimation))
            return false;

        EndedDelegate = endedDelegate;

        System.Action<UnscaledAnimationPlayer> del = InternalAnimationEnded;

        animPlayer.PlayUnscaledAnimation(introAnimation, false, del);

        return true;
    }

    /// <summary>
    /// A negative duration (the default) plays the clip at its own length, and any other value,
    /// zero included, forces that length; no end callback is attached here.
    /// </summary>
    public bool PlayMainAnimation(float duration = -1.0f)
    {
        if (string.IsNullOrEmpty(mainAnimation))
            return false;

        if (duration < 0)
            animPlayer.PlayUnscaledAnimation(mainAnimation, true);
        else
            animPlayer.PlayUnscaledAnimationForceLength(mainAnimation, true, duration);

        return true;
    }

    public void SetCurrentTime(float time)
    {
        animPlayer.SampleCurrentAnimation(time);
    }

    public void SetCurrentTimeNormalized(float normalizedTime)
    {
        animPlayer.SampleCurrentAnimationNormalized(normalizedTime);
    }

    public void StopAllAnimations()
    {
        if (animPlayer != null)
        {
            animPlayer.StopAnimation();
        }
    }

    /// <summary>
    /// Returns null when the prefab or spawn point is unset, or when the prefab lacks
    /// LWCombatQTEResultFeedback. The instance becomes a sibling of this object, at the spawn
    /// point's world position with identity local rotation and unit local scale.
    /// </summary>
    LWCombatQTEResultFeedback SpawnFeedback()
    {
        if (resultFeedbackPrefab == null || resultFeedbackSpawnPoint == null)
        {
            return null;
        }

        var obj = Instantiate(resultFeedbackPrefab) as GameObject;
        obj.transform.parent = transform.parent;

        var objTransf = obj.transform;
        objTransf.position = resultFeedbackSpawnPoint.position;
        objTransf.localRotation = Quaternion.identity;
        objTransf.localScale = Vector3.one;

        return obj.GetComponent<LWCombatQTEResultFeedback>();
    }

    /// <summary>
    /// The callback is stored before any check, so even a false return replaces an earlier one. A
    /// spawned feedback takes precedence over failAnimation, and false comes back only when neither
    /// exists.
    /// </summary>
    public bool PlayFailAnimation(System.Action<LWQTEGenericGraphics> endedDelegate = null)
    {
        EndedDelegate = endedDelegate;

        System.Action<UnscaledAnimationPlayer> del = InternalAnimationEnded;

        var feedback = SpawnFeedback();

        if (string.IsNullOrEmpty(failAnimation) && feedback == null)
            return false;

        if (feedback != null)
        {
            feedback.PlayFailAnimation(InternalFeedbackEnded);
        }
        else if (!string.IsNullOrEmpty(failAnimation))
        {
            animPlayer.PlayUnscaledAnimation(failAnimation, false, del);
        }

        return true;
    }

    /// <summary>
    /// Same flow as PlayFailAnimation: when a feedback object spawns, successAnimation is not
    /// played even if set.
    /// </summary>
    public bool PlaySuccessAnimation(System.Action<LWQTEGenericGraphics> endedDelegate = null)
    {
        EndedDelegate = endedDelegate;

        System.Action<UnscaledAnimationPlayer> del = InternalAnimationEnded;

        var feedback = SpawnFeedback();

        if (string.IsNullOrEmpty(successAnimation) && feedback == null)
            return false;

        if (feedback != null)
        {
            feedback.PlaySuccessAnimation(InternalFeedbackEnded);
        }
        else if (!string.IsNullOrEmpty(successAnimation))
        {
            animPlayer.PlayUnscaledAnimation(successAnimation, false, del);
        }

        return true;
    }

    private void InternalAnimationEnded(UnscaledAnimationPlayer player)
    {
        if (EndedDelegate != null)
        {
            EndedDelegate(this);
        }
    }

    private void InternalFeedbackEnded()
    {
        if (EndedDelegate != null)
        {
            EndedDelegate(this);
        }
    }
}
