/*
 * QTE data with a per-field override flag. Each getter returns the local value when there is no
 * parent or its flag is set; otherwise it asks the parent's getter, so the value comes from the
 * nearest ancestor that overrides it. CheckOverride receives the flag first. The prefab is loaded
 * from Resources.
 */
using UnityEngine;

using P31SerializedData;

public class LWPrecisionQTEData : LWQTEData {
    public bool ovrSeconds;
    public float seconds; // life span in seconds

    public bool ovrScaleAmountCurve;
    public AnimationCurve scaleAmountCurve;

    public bool ovrSuccessCurve;
    public AnimationCurve successCurve;

    public float Seconds {
        get { CheckOverride(ovrSeconds); return (parent == null || ovrSeconds)? seconds : (parent as LWPrecisionQTEData).Seconds; }
        set { seconds = value; }
    }

    public AnimationCurve ScaleAmountCurve {
        get { CheckOverride(ovrScaleAmountCurve); return (parent == null || ovrScaleAmountCurve)? scaleAmountCurve : (parent as LWPrecisionQTEData).ScaleAmountCurve; }
        set { scaleAmountCurve = value; }
    }

    public AnimationCurve SuccessCurve
    {
        get { CheckOverride(ovrSuccessCurve); return (parent == null || ovrSuccessCurve)? successCurve : (parent as LWPrecisionQTEData).SuccessCurve; }
        set { successCurve = value; }
    }

    public override GameObject GetQtePrefab()
    {
        return (GameObject)Resources.Load("Book/Prefabs/QTE/BookPrecisionQTE");
    }
}
