using UnityEngine;

/// <summary>
/// Compound Directional Gesture QTE that starts out with a precision evaluation:
/// the player waits for the ring to close, then swipes along the arrow.
/// </summary>
public class LWPrecisionSwipeQTE : LWQTE
{
    private enum PrecisionSwipeState
    {
        INIT,
        PRECISION,
        SWIPE,
        RESULT,
    }

    /// <summary>
    /// QTE State
    /// </summary>
    private PrecisionSwipeState internalState;

    /// <summary>
    /// Direction of the swipe
    /// </summary>
    private Vector3 direction;

    /// <summary>
    /// QTE Graphics.
    /// </summary>
    private LWPrecisionSwipeQTEGraphics qteGraphics;

    /// <summary>
    /// Start position of the drag QTE.
    /// </summary>
    [HideInInspector]
    public Vector3 startPosition;

    /// <summary>
    /// End position of the drag QTE.
    /// </summary>
    [HideInInspector]
    public Vector3 endPosition;

    /// <summary>
    /// Drag target position
    /// </summary>
    public Transform dragTarget;

    /// <summary>
    /// Length of the swipe along the direction needed to succeed.
    /// </summary>
    public float swipeLength = 100.0f;

    /// <summary>
    /// Largest angle (degrees) between the swipe and the direction that still succeeds.
    /// </summary>
    public float maxSwipeError = 45.0f;

    private float precisionDuration;
    private AnimationCurve precisionScaleCurve;
    private float swipeDuration;
    private float swipePerfectDuration;
    private float precisionTimer;
    private float swipeTimer;

    /// <summary>
    /// True while the player is touching the QTE during the swipe stage.
    /// </summary>
    private bool dragging;

    /// <summary>
    /// The total unprojected swipe so far.
    /// </summary>
    private Vector3 totalUnprojectedSwipe;

    /// <summary>
    /// Unprojected swipe length below which the swipe error is not measured.
    /// </summary>
    private float minMagnitude;

    /// <summary>
    /// Swipe direction.
    /// </summary>
    public Vector3 Direction
    {
        get { return direction; }
        set
        {
            direction = value.normalized;
            direction.z = 0.0f;
        }
    }

    public void FlipHorizontally()
    {
        Vector3 flipped = Direction;
        flipped.x = -flipped.x;
        Direction = flipped;
    }

    protected void Awake()
    {
        qteGraphics = GetComponent<LWPrecisionSwipeQTEGraphics>();
        minMagnitude = LWApplication.GetInstance().Settings.GetFloat("Common/QTE/MinSwipeMagnitude", 0.0f);
        Disable();
        gameObject.SetActive(false);
        internalState = PrecisionSwipeState.INIT;
    }

    protected void Update()
    {
        if (!enabled)
        {
            return;
        }

        switch (internalState)
        {
            case PrecisionSwipeState.PRECISION:
            {
                precisionTimer += TimeManager.Instance.GetUnscaledDeltaTime();
                if (precisionTimer >= precisionDuration)
                {
                    qteGraphics.SetPrecisionScaleAmount(0f);
                    internalState = PrecisionSwipeState.SWIPE;
                    break;
                }

                float scale = precisionScaleCurve.Evaluate(precisionTimer / precisionDuration);
                qteGraphics.SetPrecisionScaleAmount(scale);
                break;
            }

            case PrecisionSwipeState.SWIPE:
            {
                swipeTimer += TimeManager.Instance.GetUnscaledDeltaTime();
                qteGraphics.SetSwipeNormalizedTime(1f - Mathf.Clamp01(swipeTimer / swipeDuration));

                EvaluateGesture(false);
                break;
            }
        }
    }

    public void Setup(LWPrecisionSwipeQTEDescriptor qteDescriptor, bool healthConsumingQte)
    {
        // HACK - qte descriptors don't specify combat/item
        combat = true;

        precisionDuration = qteDescriptor.PrecisionDuration;
        swipePerfectDuration = qteDescriptor.SwipePerfectDuration;
        swipeDuration = qteDescriptor.SwipeDuration;
        OutputHandler = qteDescriptor.Handler;
        precisionScaleCurve = qteDescriptor.PrecisionScaleCurve;

        Direction = (Vector3)qteDescriptor.SwipeDirection;

        Vector3 position = transform.localPosition;
        position = (Vector3)qteDescriptor.ScreenPosition;
        transform.localPosition = position;

        qteGraphics.SetHealthConsuming(healthConsumingQte);
    }

    /// <summary>
    /// Enables the player to input commands.
    /// </summary>
    public void Enable()
    {
        dragTarget.localPosition = Vector3.zero;
        startPosition = Vector3.zero;
        totalUnprojectedSwipe = Vector3.zero;
        dragging = false;
        precisionTimer = 0.0f;
        swipeTimer = 0.0f;

        qteGraphics.setArrowDirection(direction);
        qteGraphics.SetPrecisionScaleAmount(1f);
        qteGraphics.SetSwipeNormalizedTime(1f);
        qteGraphics.OnQTEEnable();

        gameObject.SetActive(true);
        enabled = true;
        collider.enabled = true;
        internalState = PrecisionSwipeState.PRECISION;
    }

    /// <summary>
    /// Disables the player from being able to input commands.
    /// </summary>
    public void Disable()
    {
        enabled = false;
        dragging = false;
        qteGraphics.OnQTEDisable();
    }

    private void OnPress(bool isPressed)
    {
        if (!enabled)
        {
            return;
        }

        if (internalState == PrecisionSwipeState.PRECISION)
        {
            // Touching before the ring has closed is too early.
            if (isPressed && precisionTimer >= 0.7f * precisionDuration)
            {
                qteGraphics.PlayFailAnimation();
                SendResult(0f);
                internalState = PrecisionSwipeState.RESULT;
                Disable();
            }
            return;
        }

        if (internalState != PrecisionSwipeState.SWIPE)
        {
            return;
        }

        if (isPressed)
        {
            startPosition = dragTarget.localPosition;
            totalUnprojectedSwipe = Vector3.zero;
            dragging = true;
        }
        else if (dragging)
        {
            endPosition = dragTarget.localPosition;
            dragging = false;
            EvaluateGesture(true);
        }
    }

    private void OnDrag(Vector2 delta)
    {
        if (!enabled || !dragging)
        {
            return;
        }

        Vector2 transformedDelta = qteGraphics.GetTransformedDelta(delta);
        totalUnprojectedSwipe += (Vector3)transformedDelta;

        Vector3 drag = Vector3.Project((Vector3)transformedDelta, direction);
        dragTarget.localPosition += drag;
        qteGraphics.UpdateDragTargetPosition(dragTarget.localPosition);
    }

    /// <summary>
    /// Evaluates the player's gesture, and tells us if they successfully made it or not.
    /// </summary>
    private void EvaluateGesture(bool dragEnded)
    {
        if (!enabled)
        {
            return;
        }

        float currentPercentage;
        if (swipeTimer <= swipePerfectDuration)
        {
            // Fast enough for a perfect result.
            currentPercentage = 1.0f;
        }
        else
        {
            // Took too long, so set the percentage to 60%.
            currentPercentage = 0.6f;
        }

        float swipe = Vector3.Dot(GetCurrentSwipe(), direction);
        if (swipe >= swipeLength && GetCurrentSwipeError() <= maxSwipeError)
        {
            qteGraphics.PlaySuccessAnimation();
            SendResult(currentPercentage);
            internalState = PrecisionSwipeState.RESULT;
            Disable();
            return;
        }

        if (dragEnded || swipeTimer >= swipeDuration)
        {
            qteGraphics.PlayFailAnimation();
            SendResult(0.0f);
            internalState = PrecisionSwipeState.RESULT;
            Disable();
        }
    }

    /// <summary>
    /// Gets the current swipe offset from the start position.
    /// </summary>
    public Vector3 GetCurrentSwipe()
    {
        return dragTarget.localPosition - startPosition;
    }

    /// <summary>
    /// Gets the error (degrees) of the current swipe.
    /// </summary>
    public float GetCurrentSwipeError()
    {
        if (totalUnprojectedSwipe.magnitude >= minMagnitude)
        {
            return Vector2.Angle(direction, totalUnprojectedSwipe);
        }
        return 0.0f;
    }

    protected override void LogFlurryEvent(string success)
    {
        Flurry.LogEvent(combat ? "QTE_COMBAT_PRECISION_SWIPE" : "QTE_BOOK_PRECISION_SWIPE",
                        new string[] { "@success", success,
                                       "precisionDuration", precisionDuration.ToString(),
                                       "swipeDuration", swipeDuration.ToString(),
                                       "direction", direction.ToString() });
    }
}
