using UnityEngine;

/// <summary>
/// Touch curved-swipe QTE: the player drags around the centre of the QTE, starting at
/// the orientation angle, clockwise or not, until the target angle is swept.
/// The animations are played by LWQTEGenericGraphics.
/// </summary>
public class LWCurvedSwipeQTE : LWQTE
{
    /// <summary>
    /// Duration of the QTE in seconds.
    /// </summary>
    public float seconds = 1.0f;

    /// <summary>
    /// Angle (degrees) where the curve starts.
    /// </summary>
    public float orientation;

    /// <summary>
    /// Direction of the curve.
    /// </summary>
    public bool clockwise;

    /// <summary>
    /// Angle (degrees) the player must sweep.
    /// </summary>
    public float targetAngle = 180.0f;

    /// <summary>
    /// Distance from the centre where the drag starts.
    /// </summary>
    public float radius = 100.0f;

    private LWQTEGenericGraphics qteGraphics;

    private float timer;
    private bool dragging;
    private Vector3 pointer;
    private float lastAngle;
    private float sweptAngle;

    private void Awake()
    {
        qteGraphics = GetComponent<LWQTEGenericGraphics>();
        Disable();
    }

    private void Update()
    {
        if (!enabled)
        {
            return;
        }

        timer += TimeManager.Instance.GetUnscaledDeltaTime();
        if (timer >= seconds)
        {
            Fail();
        }
    }

    // The QTE as the descriptor gives it; flipped, the curve starts on the other side and turns the other way.
    public void Setup(LWCurvedSwipeQTEDescriptor qteDescriptor, bool flipped)
    {
        combat = true;
        seconds = qteDescriptor.Seconds;
        OutputHandler = qteDescriptor.Handler;
        orientation = flipped ? 180.0f - qteDescriptor.Orientation : qteDescriptor.Orientation;
        clockwise = qteDescriptor.Clockwise != flipped;
        targetAngle = qteDescriptor.TargetAngle;
        transform.localPosition = (Vector3)qteDescriptor.ScreenPosition;
    }

    public void Enable()
    {
        timer = 0.0f;
        dragging = false;
        sweptAngle = 0.0f;

        gameObject.SetActive(true);
        collider.enabled = true;
        qteGraphics.StopAllAnimations();
        qteGraphics.PlayMainAnimation(seconds);
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
        dragging = false;
        collider.enabled = false;
    }

    private void OnPress(bool isPressed)
    {
        if (!enabled)
        {
            return;
        }

        if (isPressed)
        {
            pointer = Quaternion.AngleAxis(orientation, Vector3.forward) * Vector3.right * radius;
            lastAngle = orientation;
            sweptAngle = 0.0f;
            dragging = true;
        }
        else if (dragging)
        {
            // Released before the whole curve was drawn.
            Fail();
        }
    }

    private void OnDrag(Vector2 delta)
    {
        if (!enabled || !dragging)
        {
            return;
        }

        pointer += (Vector3)delta;
        float angle = Mathf.Atan2(pointer.y, pointer.x) * Mathf.Rad2Deg;
        float step = Mathf.DeltaAngle(lastAngle, angle);
        lastAngle = angle;
        sweptAngle += clockwise ? -step : step;

        if (sweptAngle >= targetAngle)
        {
            qteGraphics.StopAllAnimations();
            qteGraphics.PlaySuccessAnimation();
            SendResult(1.0f);
            Disable();
        }
    }

    private void Fail()
    {
        qteGraphics.StopAllAnimations();
        qteGraphics.PlayFailAnimation();
        SendResult(0.0f);
        Disable();
    }

    protected override void LogFlurryEvent(string success)
    {
        Flurry.LogEvent(combat ? "QTE_COMBAT_CURVED_SWIPE" : "QTE_BOOK_CURVED_SWIPE", "@success", success, "seconds", seconds.ToString());
    }
}
