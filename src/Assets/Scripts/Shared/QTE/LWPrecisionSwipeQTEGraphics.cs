/*
 * Base graphics for a precision swipe QTE in which every hook is an empty virtual method, so a
 * subclass overrides only the visuals it needs and callers can drive any instance through the same
 * calls.
 */
using UnityEngine;

public class LWPrecisionSwipeQTEGraphics : MonoBehaviour
{
	public virtual void SetPrecisionScaleAmount(float scaleAmount) {}
	public virtual void SetSwipeNormalizedTime(float normalizedTime) {}
    public virtual void UpdateDragTargetPosition(Vector3 localPosition) {}
    public virtual void setArrowDirection(Vector3 direction) {}
	public virtual void SetHealthConsuming(bool healthConsumingQte) {}
	
	public virtual Vector2 GetTransformedDelta(Vector2 delta) { return delta; }
	
    public virtual void OnQTEDisable() { return; }
    public virtual void OnQTEEnable() { return; }
    public virtual void PlayFailAnimation() {}
    public virtual void PlaySuccessAnimation() {}
}
