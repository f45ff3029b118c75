using UnityEngine;
using P31SerializedData;

/// <summary>
/// This is a precision QTE descriptor that is highly configurable. The descriptor is responsible for initializing and configuring
/// everything that is required for the precision QTE to work prior to triggering it.
/// </summary>
public class LWPrecisionQTEDescriptor : LWQTEDescriptor
{
    [SerializeField]
    private AnimationCurve scaleAmountCurve;
    public bool ovrScaleAmountCurve;

    /// <summary>
    /// The success curve is used to determine the power outputted based on how close to "perfect" the user timed the QTE
    /// </summary>
    [SerializeField]
    private AnimationCurve successCurve;
    public bool ovrSuccessCurve;

    public AnimationCurve ScaleAmountCurve
    {
        get { return (parent != null && !ovrScaleAmountCurve) ? (parent as LWPrecisionQTEDescriptor).ScaleAmountCurve : scaleAmountCurve; }
        set { scaleAmountCurve = value; }
    }

    public AnimationCurve SuccessCurve
    {
        get { return (parent != null && !ovrSuccessCurve) ? (parent as LWPrecisionQTEDescriptor).SuccessCurve : successCurve; }
        set { successCurve = value; }
    }
}
