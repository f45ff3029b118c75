/*
 * Runs a timed swipe challenge. Setup copies a descriptor's duration, result handler, direction
 * and screen position. Enable resets the timer and the drag button and shows the arrow. Then
 * either the timeout in Update or the button's drag-end callback scores the attempt, sends 1 or 0
 * through SendResult and calls Disable. Awake wires the callback and leaves the object inactive
 * and disabled, so nothing is timed or scored until Enable. Both paths return early once disabled,
 * so only the first of timeout or drag end reports a result.
 */
using System;
using UnityEngine;

/// <summary>
/// Touch directional QTE: the player drags the arrow along its direction before the time runs out.
/// The drag is measured by the LWSwipeQTEButton child; the visuals are in LWSwipeQTEGraphics.
/// </summary>
public class LWSwipeQTE : LWQTE
{
    /// <summary>
    /// Length of the swipe along the direction needed to succeed.
    /// </summary>
    public float swipeLength = 100.0f;

    /// <summary>
    /// Largest angle (degrees) between the swipe and the direction that still succeeds.
    /// </summary>
    public float maxSwipeError = 45.0f;

    /// <summary>
    /// Written only through the Direction setter, so it has no z part; OnDragEnd's dot product with
    /// it is the swipe's length along the arrow.
    /// </summary>
    private Vector3 direction;
    private float seconds;
    private float timer;

    private LWSwipeQTEGraphics qteGraphics;
    private LWSwipeQTEButton swipeButton;

    public Vector3 Direction
    {
        get { return direction; }
        set
        {
            direction = value.normalized;
            direction.z = 0.0f;
        }
    }

    private void Awake()
    {
        qteGraphics = GetComponent<LWSwipeQTEGraphics>();
        swipeButton = GetComponentInChildren<LWSwipeQTEButton>();
        swipeButton.onDragEnd = OnDragEnd;
        Disable();
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!enabled)
        {
            return;
        }

        // Counts up from zero, set in Enable; the graphics get the elapsed and total time every
        // frame to draw the countdown.
        timer += TimeManager.Instance.GetUnscaledDeltaTime();
        qteGraphics.UpdateTime(timer, seconds);

        // With seconds = 3 the first frame whose running total reaches 3 fails the QTE; with
        // seconds = 0 the first enabled frame fails it.
        if (timer >= seconds)
        {
            qteGraphics.PlayFailAnimation();
            SendResult(0.0f);
            Disable();
        }
    }

    public void Setup(LWSwipeQTEDescriptor qteDescriptor, bool healthConsumingQte)
    {
        combat = true;

        seconds = qteDescriptor.Seconds;
        OutputHandler = qteDescriptor.Handler;
        Direction = (Vector3)qteDescriptor.SwipeDirection;

        Vector3 position = transform.localPosition;
        // The read position is replaced entirely by the descriptor's screen position, in the
        // parent's local space.
        position = (Vector3)qteDescriptor.ScreenPosition;
        transform.localPosition = position;

        qteGraphics.SetHealthConsuming(healthConsumingQte);
    }

    public void FlipHorizontally()
    {
        // Mirrors the arrow across the vertical axis and goes back through the setter, so z stays
        // zeroed.
        Vector3 flipped = Direction;
        flipped.x = -flipped.x;
        Direction = flipped;
    }

    public void Enable()
    {
        timer = 0.0f;

        // The button gets the current direction and is re-centred, so a drag left over from an
        // earlier run does not carry into this one.
        swipeButton.direction = direction;
        swipeButton.dragTarget.localPosition = Vector3.zero;
        swipeButton.startPosition = Vector3.zero;

        qteGraphics.setArrowDirection(direction);
        qteGraphics.UpdateTime(0.0f, seconds);
        qteGraphics.OnQTEEnable();

        gameObject.SetActive(true);
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
        qteGraphics.OnQTEDisable();
    }

    private void OnDragEnd()
    {
        if (!enabled)
        {
            return;
        }

        // E.g. a drag of (120, 30, 0) against direction (1, 0, 0) gives 120, past the default 100;
        // the angle is checked separately by the button.
        float swipe = Vector3.Dot(swipeButton.GetCurrentSwipe(), direction);
        if (swipe >= swipeLength && swipeButton.GetCurrentSwipeError() <= maxSwipeError)
        {
            qteGraphics.PlaySuccessAnimation();
            SendResult(1.0f);
        }
        else
        {
            qteGraphics.PlayFailAnimation();
            SendResult(0.0f);
        }
        Disable();
    }

    protected override void LogFlurryEvent(string success)
    {
        // combat is set true in Setup and never cleared here, so a QTE once set up reports as a
        // combat event.
        Flurry.LogEvent(combat ? "QTE_COMBAT_SWIPE" : "QTE_BOOK_SWIPE", "@success", success, "seconds", seconds.ToString());
    }
}
