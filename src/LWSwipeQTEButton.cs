/*
 * Tracks a swipe on a drag target. A press records the start position and clears the accumulated
 * swipe. Each drag moves the target only along direction and reports its position to the parent
 * LWSwipeQTEGraphics. Release records endPosition and invokes onDragEnd, which must be assigned by
 * then.
 */
using UnityEngine;
using System;

public class LWSwipeQTEButton : MonoBehaviour
{
    [HideInInspector]
    public System.Action onDragEnd;

    [HideInInspector]
    public Vector3 startPosition;
    [HideInInspector]
    public Vector3 endPosition;

    public Transform dragTarget;

    [HideInInspector]
    public Vector3 direction;

    private LWSwipeQTEGraphics qteGraphics;

    private Vector3 totalUnprojectedSwipe;
    private float minMagnitude;

    void Awake()
    {
        qteGraphics = transform.parent.GetComponent<LWSwipeQTEGraphics>();
        var settings = LWApplication.GetInstance().Settings;
        minMagnitude = settings.GetFloat("Common/QTE/MinSwipeMagnitude");
    }

    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            startPosition = dragTarget.localPosition;
            totalUnprojectedSwipe = Vector3.zero;
        }
        else
        {
            endPosition = dragTarget.localPosition;

            onDragEnd();
        }
    }

    private void OnDrag(Vector2 delta)
    {
        Vector2 transformedDelta = qteGraphics.GetTransformedDelta(delta);

        totalUnprojectedSwipe += (Vector3)transformedDelta;

        // Only the component along direction moves the target: delta (2,1) with direction (1,0)
        // moves it by (2,0). The raw delta is still accumulated above for the error check.
        Vector2 drag = Vector3.Project((Vector3)transformedDelta, direction);
        dragTarget.localPosition += (Vector3)drag;
        qteGraphics.UpdateDragTargetPosition(dragTarget.localPosition);
    }

    public Vector3 GetCurrentSwipe()
    {
        return dragTarget.localPosition - startPosition;
    }

    public float GetCurrentSwipeError()
    {
        // Error is the angle in degrees between direction and the raw accumulated swipe, as 2D
        // vectors; direction (1,0) and swipe (3,3) give 45. Swipes shorter than the
        // MinSwipeMagnitude setting count as zero.
        if (totalUnprojectedSwipe.magnitude >= minMagnitude)
        {
            return Vector2.Angle(direction, totalUnprojectedSwipe);
        }
        else
        {
            return 0.0f;
        }
    }
}
