/*
 * Runs a tap-to-charge quick-time event. Setup copies the duration, charge step, thresholds and
 * handler from a descriptor. Enable resets the charge and timer and turns on Update. Each frame,
 * Update drains the charge, advances the timer, redraws the gauges, and ends the event when time
 * is up or the charge is full. OnPress adds one step per press. At the end the charge is sent as
 * the result, success or fail feedback is shown against the first threshold, and the widgets are
 * hidden.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Touch charge QTE: the player taps the button repeatedly to fill the charge
/// before the time runs out. The charge drains while the player does not tap.
/// </summary>
public class LWChargeQTE : LWQTE
{
    public UIFilledSprite chargeSprite;
    public RingFilled chargeRing;

    public RingFilled time;
    public RingGauge timeRing;

    /// <summary>
    /// Charge lost per second while not pressed; each frame counts at most 0.05 s of it.
    /// </summary>
    public float unchargeSpeed;

    /// <summary>
    /// When true, Awake and Disable leave the button shown.
    /// </summary>
    public bool hasAnimations;

    public GameObject resultFeedbackPrefab;
    public Transform resultFeedbackSpawnPoint;

    private LWGameButton button;
    /// <summary>
    /// Holds time if it is assigned, otherwise timeRing; Awake assumes one of the two is set.
    /// </summary>
    private IGauge timeGauge;

    private float seconds;
    private float chargeIncrement;
    /// <summary>
    /// The current charge, from 0 to 1, compared against Thresholds[0].
    /// </summary>
    private float threshold;
    /// <summary>
    /// Seconds elapsed in this run, capped at seconds.
    /// </summary>
    private float timer;

    private float[] thresholds;

    private Action OnQteEndedCallback;

    public float Seconds
    {
        set { seconds = value; }
    }

    public float ChargeIncrement
    {
        set { chargeIncrement = value; }
    }

    /// <summary>
    /// The setter copies the array, and an empty array is ignored, so the old thresholds are kept.
    /// </summary>
    public float[] Thresholds
    {
        get { return thresholds; }
        set
        {
            if (value.Length > 0)
            {
                thresholds = new float[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    thresholds[i] = value[i];
                }
            }
        }
    }

    private void Awake()
    {
        button = GetComponent<LWGameButton>();
        if (!hasAnimations)
        {
            button.Hide();
        }
        if (chargeSprite)
        {
            chargeSprite.enabled = false;
        }
        if (chargeRing)
        {
            chargeRing.enabled = false;
        }
        timeGauge = (IGauge)time ?? (IGauge)timeRing;
        timeGauge.SetEnabled(false);
        OnQteEndedCallback = null;
        // A disabled component gets no Update calls until Enable.
        enabled = false;
    }

    public void Setup(LWChargeQTEDescriptor qteDescriptor, bool healthConsumingQte = false)
    {
        combat = true;
        // Clears any callback from an earlier run, so Enable() without an Action does not reuse
        // it.
        OnQteEndedCallback = null;

        Seconds = qteDescriptor.Seconds;
        OutputHandler = qteDescriptor.Handler;
        ChargeIncrement = qteDescriptor.ChargeIncrement;
        if (qteDescriptor.Thresholds != null)
        {
            Thresholds = qteDescriptor.Thresholds;
        }
        // With no thresholds given, success needs a full charge of 1.
        if (Thresholds == null || Thresholds.Length == 0)
        {
            Thresholds = new[] { 1.0f };
        }

        Vector3 screenPosition = transform.localPosition;
        screenPosition = qteDescriptor.ScreenPosition;
        transform.localPosition = screenPosition;

        // The background may sit directly under this object or under CenterRoot; it turns red for
        // a health-consuming QTE.
        Transform bgTrans = transform.FindChild("Background");
        if (bgTrans == null)
        {
            bgTrans = transform.FindChild("CenterRoot/Background");
        }
        bgTrans.GetComponent<UISprite>().color = healthConsumingQte ? Color.red : Color.white;
    }

    private void Update()
    {
        float deltaTime = TimeManager.Instance.GetUnscaledDeltaTime();
        // The timer is capped at seconds so the exact equality test below can fire.
        timer = Mathf.Min(timer + deltaTime, seconds);

        if (threshold < 1)
        {
            // The drain applies only below full charge, and each frame counts at most 0.05 s. For
            // example, unchargeSpeed 2 with a 0.1 s frame removes 0.1.
            threshold = Mathf.Max(0, threshold - unchargeSpeed * Mathf.Min(deltaTime, 0.05f));
        }
        if (chargeSprite)
        {
            chargeSprite.fillAmount = threshold;
        }
        if (chargeRing)
        {
            chargeRing.fill = threshold;
            chargeRing.UpdateMaterial();
        }
        // Maps elapsed time to the remaining fraction: timer 0 gives 1 and timer seconds gives 0.
        // For example, 1.5 s into 3 s shows 0.5.
        timeGauge.SetFilled(Mathf.InverseLerp(seconds, 0f, timer));

        // The exact tests work because Min clamps both values. A full charge ends the event early,
        // and setting enabled false stops the end from firing again.
        if (timer == seconds || threshold == 1)
        {
            SendResult(threshold);
            enabled = false;
            // For example, Thresholds {0.6} with a final charge of 0.7 succeeds. Success hides the
            // widgets after 0.25 s; failure hides them at once.
            if (threshold >= Thresholds[0])
            {
                PlaySuccessAnimation();
                StartCoroutine(DisableAfterDelay());
            }
            else
            {
                PlayFailAnimation();
                Disable();
            }
        }
    }

    private void OnPress(bool isDown)
    {
        if (!enabled)
        {
            return;
        }

        if (isDown)
        {
            // Charge grows only on press-down and is capped at 1. For example, a 0.15 step needs 7
            // presses from empty without any drain.
            threshold = Mathf.Min(threshold + chargeIncrement, 1);
        }
    }

    /// <summary>
    /// Ends the event with a result of 0 and fail feedback, whatever the charge is.
    /// </summary>
    public void ForceFailure()
    {
        SendResult(0f);
        enabled = false;
        PlayFailAnimation();
        Disable();
    }

    private IEnumerator DisableAfterDelay()
    {
        yield return new WaitForSeconds(0.25f);
        Disable();
    }

    public void Enable(Action onQteEndedCallback)
    {
        // Throws on a null callback; use Enable() to run without one.
        if (onQteEndedCallback == null)
        {
            throw new Exception("Delegate must be non-null");
        }
        OnQteEndedCallback = onQteEndedCallback;
        Enable();
    }

    public void Enable()
    {
        // Resetting the charge and timer before enabling means Update starts each run from empty.
        threshold = 0;
        timer = 0;

        button.Show();
        if (chargeSprite)
        {
            chargeSprite.enabled = true;
        }
        if (chargeRing)
        {
            chargeRing.enabled = true;
        }
        timeGauge.SetEnabled(true);
        timeGauge.SetFilled(1f);
        enabled = true;
    }

    public void Disable()
    {
        if (!hasAnimations)
        {
            button.Hide();
        }
        if (chargeSprite)
        {
            chargeSprite.enabled = false;
            chargeSprite.fillAmount = 0f;
        }
        if (chargeRing)
        {
            chargeRing.enabled = false;
            chargeRing.fill = 0f;
            chargeRing.UpdateMaterial();
        }
        // Turn off all sprites
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        // Hides every UISprite under this object, whatever hasAnimations is set to.
        foreach (UISprite sprite in sprites)
        {
            sprite.enabled = false;
        }
        timeGauge.SetEnabled(false);
        enabled = false;
    }

    /// <summary>
    /// Spawns the feedback under this QTE's parent at the spawn point. It returns null if either
    /// field is unset or the prefab lacks the component, and then no callback is passed on.
    /// </summary>
    private LWCombatQTEResultFeedback SpawnFeedback()
    {
        if (resultFeedbackPrefab == null || resultFeedbackSpawnPoint == null)
        {
            return null;
        }
        GameObject feedback = Instantiate(resultFeedbackPrefab) as GameObject;
        feedback.transform.parent = transform.parent;
        feedback.transform.position = resultFeedbackSpawnPoint.position;
        feedback.transform.localRotation = Quaternion.identity;
        feedback.transform.localScale = Vector3.one;
        return feedback.GetComponent<LWCombatQTEResultFeedback>();
    }

    private void PlayFailAnimation()
    {
        LWCombatQTEResultFeedback feedback = SpawnFeedback();
        if (feedback != null)
        {
            feedback.PlayFailAnimation(OnQteEndedCallback);
        }
    }

    private void PlaySuccessAnimation()
    {
        LWCombatQTEResultFeedback feedback = SpawnFeedback();
        if (feedback != null)
        {
            feedback.PlaySuccessAnimation(OnQteEndedCallback);
        }
    }

    protected override void LogFlurryEvent(string success)
    {
        // A chargeIncrement of 100 or more fills the charge in one press and is logged as a
        // finishing QTE; otherwise the event is logged as a combat or book charge.
        Flurry.LogEvent(chargeIncrement >= 100f ? "QTE_COMBAT_FINISHING" : (combat ? "QTE_COMBAT_CHARGE" : "QTE_BOOK_CHARGE"), "@success", success, "seconds", seconds.ToString(), "chargeIncrement", chargeIncrement.ToString());
    }
}
