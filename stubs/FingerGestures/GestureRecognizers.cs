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

    /// <summary>
    /// Only these calls move the gesture; the plug-in follows the fingers from touch input each
    /// frame by itself.
    /// </summary>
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

    /// <summary>Stand-in only: two fingers put down, one after the other, on either side of a screen point, turned round it
    /// by the degrees given (counterclockwise) evenly over the time given, frame by frame, then lifted; the recognizer follows them.</summary>
    public void Twist(Vector2 center, float degrees, float seconds, float deltaTime = 1f / 30f)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / deltaTime));
        Vector2[] fingers = { center + new Vector2(-100f, 0f), center + new Vector2(100f, 0f) };
        Touch(0, fingers[0], TouchPhase.Began);
        Engine.Step(deltaTime);
        Touch(0, fingers[0], TouchPhase.Stationary);
        Touch(1, fingers[1], TouchPhase.Began);
        BeginRotation(fingers[0], fingers[1], 0f);
        Engine.Step(deltaTime);
        for (int i = 1; i <= frames; i++)
        {
            float angle = degrees * i / frames * Mathf.Deg2Rad;
            Vector2 arm = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 100f;
            fingers = new[] { center - arm, center + arm };
            Touch(0, fingers[0], TouchPhase.Moved);
            Touch(1, fingers[1], TouchPhase.Moved);
            MoveRotation(degrees / frames);
            Engine.Step(deltaTime);
        }
        Touch(0, fingers[0], TouchPhase.Stationary);
        Touch(1, fingers[1], TouchPhase.Ended);
        EndRotation(0f);
        Engine.Step(deltaTime);
        Touch(0, fingers[0], TouchPhase.Ended);
        Engine.Step(deltaTime);
    }

    static void Touch(int finger, Vector2 position, TouchPhase phase)
    {
        Input.AddTouch(new Touch { fingerId = finger, position = position, phase = phase, tapCount = 1 });
    }
}
