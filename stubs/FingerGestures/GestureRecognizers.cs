// Stand-in for FingerGestures' gesture recognizers (the plug-in is absent, and there is no touch hardware):
// they hold the gesture's state and fire their events only when the host or a test drives them.
using System;
using UnityEngine;

public class GestureRecognizer : MonoBehaviour
{
    public delegate bool CanBeginDelegate(GestureRecognizer gr, FingerGestures.IFingerList touches);

    CanBeginDelegate canBegin;

    public void SetCanBeginDelegate(CanBeginDelegate f)
    {
        canBegin = f;
    }

    /// <summary>Whether a gesture made with these fingers may begin: the recognizer is enabled and the game agrees.</summary>
    protected bool CanBegin(FingerGestures.IFingerList touches)
    {
        return isActiveAndEnabled && (canBegin == null || canBegin(this, touches));
    }
}

public class DragGestureRecognizer : GestureRecognizer
{
    bool active;

    public event Action<DragGestureRecognizer> OnDragBegin;
    public event Action<DragGestureRecognizer> OnDragMove;
    public event Action<DragGestureRecognizer> OnDragEnd;

    public Vector2 Position { get; private set; }
    public Vector2 MoveDelta { get; private set; }

    /// <summary>Starts a one-finger drag at a screen position; false if the recognizer refuses it.</summary>
    public bool BeginDrag(Vector2 position)
    {
        if (active || !CanBegin(new FingerGestures.FingerList(position)))
            return false;
        active = true;
        Position = position;
        MoveDelta = Vector2.zero;
        OnDragBegin?.Invoke(this);
        return true;
    }

    public void MoveDrag(Vector2 position)
    {
        if (!active)
            return;
        MoveDelta = position - Position;
        Position = position;
        OnDragMove?.Invoke(this);
    }

    public void EndDrag()
    {
        if (!active)
            return;
        active = false;
        MoveDelta = Vector2.zero;
        OnDragEnd?.Invoke(this);
    }
}

public class PinchGestureRecognizer : GestureRecognizer
{
    readonly Vector2[] positions = new Vector2[2];
    bool active;

    public event Action<PinchGestureRecognizer> OnPinchBegin;
    public event Action<PinchGestureRecognizer> OnPinchMove;
    public event Action<PinchGestureRecognizer> OnPinchEnd;

    /// <summary>The screen position of the gesture's first (0) or second (1) finger.</summary>
    public Vector2 GetPosition(int index)
    {
        return positions[index];
    }

    public bool BeginPinch(Vector2 first, Vector2 second)
    {
        if (active || !CanBegin(new FingerGestures.FingerList(first, second)))
            return false;
        active = true;
        positions[0] = first;
        positions[1] = second;
        OnPinchBegin?.Invoke(this);
        return true;
    }

    public void MovePinch(Vector2 first, Vector2 second)
    {
        if (!active)
            return;
        positions[0] = first;
        positions[1] = second;
        OnPinchMove?.Invoke(this);
    }

    public void EndPinch()
    {
        if (!active)
            return;
        active = false;
        OnPinchEnd?.Invoke(this);
    }
}

public class RotationGestureRecognizer : GestureRecognizer
{
    bool active;

    public event Action<RotationGestureRecognizer> OnRotationBegin;
    public event Action<RotationGestureRecognizer> OnRotationMove;
    public event Action<RotationGestureRecognizer> OnRotationEnd;

    /// <summary>Degrees turned since the last event.</summary>
    public float RotationDelta { get; private set; }

    /// <summary>Starts a two-finger twist at the given finger positions, turned by delta degrees.</summary>
    public bool BeginRotation(Vector2 first, Vector2 second, float delta)
    {
        if (active || !CanBegin(new FingerGestures.FingerList(first, second)))
            return false;
        active = true;
        RotationDelta = delta;
        OnRotationBegin?.Invoke(this);
        return true;
    }

    public void MoveRotation(float delta)
    {
        if (!active)
            return;
        RotationDelta = delta;
        OnRotationMove?.Invoke(this);
    }

    public void EndRotation(float delta)
    {
        if (!active)
            return;
        active = false;
        RotationDelta = delta;
        OnRotationEnd?.Invoke(this);
    }
}
