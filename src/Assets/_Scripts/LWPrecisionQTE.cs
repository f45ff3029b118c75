/*
 * A timed precision quick-time event. While enabled, each frame advances a timer by unscaled delta
 * time, evaluates the scale-amount curve at the normalized time, and passes the value to the
 * graphics component. A button press is judged against two thresholds on that value, and letting
 * the time run out reports 0. Setup copies the descriptor's values and should precede Enable.
 * Enable with a callback stores the delegate handed to the graphics when a result animation plays.
 * Every result path disables the component, so each activation sends one result.
 */
using System;
using UnityEngine;

public class LWPrecisionQTE : LWQTE
{
    private float seconds;
    private AnimationCurve successCurve;
    private AnimationCurve scaleAmountCurve;

    private LWGameButton button;

    private float timer;
    private float scaleAmount;

    private LWPrecisionQTEGraphics qteGraphics;

    private System.Action OnQteEndedCallback;
    /// <summary>
    /// Above perfectScaleThreshold a press fails. Between the two thresholds it scores 1.0, and at
    /// or below succesScaleThreshold it is graded by the success curve.
    /// </summary>
    public float perfectScaleThreshold = 0.196f;
    public float succesScaleThreshold = 0.11f;

    public float Seconds
    {
        set { seconds = value; }
    }

    public AnimationCurve SuccessCurve
    {
        set { successCurve = value; }
    }

    public AnimationCurve ScaleAmountCurve
    {
        set { scaleAmountCurve = value; }
    }

    private void Awake()
    {
        button = GetComponent<LWGameButton>();
        qteGraphics = GetComponent<LWPrecisionQTEGraphics>();

        OnQteEndedCallback = null;

        // Starts disabled so Update does nothing until Enable runs.
        Disable();
    }

    private void Update()
    {
        if (!enabled)
        {
            return;
        }

        if (timer < seconds)
        {
            // Min keeps timer/seconds at most 1; the frame after it reaches seconds takes the fail
            // branch. If seconds is 0, the event fails on the first frame.
            timer = Mathf.Min(seconds, timer + TimeManager.Instance.GetUnscaledDeltaTime());

            scaleAmount = scaleAmountCurve.Evaluate(timer / seconds);
            qteGraphics.SetScaleAmount(scaleAmount);
        }
        else
        {
            qteGraphics.PlayFailAnimation(OnQteEndedCallback);

            SendResult(0.0f);

            Disable();
        }
    }

    public void Setup(LWPrecisionQTEDescriptor qteDescriptor, bool healthConsumingQte = false)
    {
        combat = true;
		// Clears any callback from a previous run, so Enable() without an argument hands null to
		// the graphics.
		OnQteEndedCallback = null;

        Seconds = qteDescriptor.Seconds;
        OutputHandler = qteDescriptor.Handler;
        ScaleAmountCurve = qteDescriptor.ScaleAmountCurve;
        SuccessCurve = qteDescriptor.SuccessCurve;

        Vector3 pos = transform.localPosition;
        // The previous local position is discarded; the descriptor's screen position replaces it.
        pos = qteDescriptor.ScreenPosition;
        transform.localPosition = pos;
        qteGraphics.SetHealthConsuming(healthConsumingQte);
    }

    public void Enable(System.Action onQteEndedCallback)
    {
        if (onQteEndedCallback == null)
        {
            throw new Exception("Delegate must be non-null");
        }

        OnQteEndedCallback = onQteEndedCallback;

        Enable();
    }

    public void Enable()
    {
        qteGraphics.Initialize();

        qteGraphics.ShowButton();

        // scaleAmount is not reset here; it keeps its old value until the first Update.
        timer = 0.0f;

        button.Show();

        enabled = true;
    }

    public void Disable()
    {
        button.Disable();

        qteGraphics.HideButton();

        enabled = false;
    }

    private void OnPress(bool isDown)
    {
        if (!enabled)
        {
            return;
        }

        // Only the press-down event decides the result.
        if (isDown)
        {
            if (scaleAmount > perfectScaleThreshold)
            {
                qteGraphics.PlayFailAnimation(OnQteEndedCallback);

                SendResult(0.0f);
            }
            else if (scaleAmount <= perfectScaleThreshold && scaleAmount > succesScaleThreshold)
            {
                qteGraphics.PlaySuccessAnimation(OnQteEndedCallback);

                SendResult(1.0f);
            }
            else
            {
                qteGraphics.PlaySuccessAnimation(OnQteEndedCallback);

                // With a threshold of 0.11, a scaleAmount of 0.055 evaluates the curve at 0.5, and
                // a scaleAmount of 0 evaluates it at 1.
                SendResult(successCurve.Evaluate( (succesScaleThreshold - scaleAmount)  / succesScaleThreshold));
            }

            Disable();
        }
    }

    protected override void LogFlurryEvent(string success)
    {
        // The event name depends on combat and reports the success value and duration.
        Flurry.LogEvent( combat?"QTE_COMBAT_PRECISION" :"QTE_BOOK_PRECISION" , new string[]{
            "@success", success,
            "seconds", seconds.ToString()
        });
    }
}
