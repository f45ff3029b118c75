/*
 * Describes a curved swipe quick-time event: a data class with a duration, orientation, direction
 * and target angle, and a descriptor with orientation, direction, target angle and a flip flag.
 * Each getter returns the local field when its ovr flag is set or there is no parent, and
 * otherwise defers to the parent's getter, so values resolve up a chain of parents. Only the data
 * class calls CheckOverride before resolving.
 */
using UnityEngine;

public class LWCurvedSwipeQTEData : LWQTEData
{
    public bool ovrSeconds;
    public float seconds;

    public bool ovrOrientation;
    public float orientation;

    public bool ovrClockwise;
    public bool clockwise;
    
    public bool ovrTargetAngle;
    public float targetAngle;

    public float Seconds
    {
        get
        {
            CheckOverride(ovrSeconds);
            // Casting to UnityEngine.Object uses Unity's null check, so a destroyed parent counts
            // as absent and the local value is used.
            return ((Object)parent != null && !ovrSeconds) ? (parent as LWCurvedSwipeQTEData).Seconds : seconds;
        }

        set { seconds = value; }
    }

    public float Orientation
    {
        get
        {
            CheckOverride(ovrOrientation);
            return ((Object)parent != null && !ovrOrientation) ? (parent as LWCurvedSwipeQTEData).Orientation : orientation;
        }

        set { orientation = value; }
    }

    public bool Clockwise
    {
        get
        {
            CheckOverride(ovrClockwise);
            // A bool is inherited the same way: with ovrClockwise false and a parent present, a
            // local clockwise of true is ignored and the parent's value, say false, is returned.
            return ((Object)parent != null && !ovrClockwise) ? (parent as LWCurvedSwipeQTEData).Clockwise : clockwise;
        }

        set { clockwise = value; }
    }

    public float TargetAngle
    {
        get
        {
            CheckOverride(ovrTargetAngle);
            return ((Object)parent != null && !ovrTargetAngle) ? (parent as LWCurvedSwipeQTEData).TargetAngle : targetAngle;
        }

        set { targetAngle = value; }
    }

    public override GameObject GetQtePrefab()
    {
        // The prefab is loaded from a Resources path on every call; the as cast yields null when
        // the asset is missing or is not a GameObject.
        return Resources.Load("Book/Prefabs/QTE/BookCurvedSwipeQTE") as GameObject;;
    }
}

public class LWCurvedSwipeQTEDescriptor : LWQTEDescriptor
{
    [SerializeField]
    protected float orientation;
    public bool ovrOrientation;

    [SerializeField]
    protected bool clockwise;
    public bool ovrClockwise;

    [SerializeField]
    protected float targetAngle;
    public bool ovrTargetAngle;

    [SerializeField]
    protected bool canBeFlipped;
    public bool ovrCanBeFlipped;

    public float Orientation
    {
        get
        {
            return ((Object)parent != null && !ovrOrientation) ? (parent as LWCurvedSwipeQTEDescriptor).Orientation : orientation;
        }

        set { orientation = value; }
    }

    public bool Clockwise
    {
        get
        {
            return ((Object)parent != null && !ovrClockwise) ? (parent as LWCurvedSwipeQTEDescriptor).Clockwise : clockwise;
        }

        set { clockwise = value; }
    }

    public float TargetAngle
    {
        get
        {
            return ((Object)parent != null && !ovrTargetAngle) ? (parent as LWCurvedSwipeQTEDescriptor).TargetAngle : targetAngle;
        }

        set { targetAngle = value; }
    }

    public bool CanBeFlipped
    {
        get
        {
            return ((Object)parent != null && !ovrCanBeFlipped) ? (parent as LWCurvedSwipeQTEDescriptor).CanBeFlipped : canBeFlipped;
        }

        set { canBeFlipped = value; }
    }
}
