/*
 * Base view for a swipe QTE: every hook is an empty virtual, and GetTransformedDelta returns the
 * swipe delta unchanged, so subclasses override only what they draw.
 */
using UnityEngine;

public class LWSwipeQTEGraphics : MonoBehaviour {

	public virtual void UpdateDragTargetPosition(Vector3 localPosition) {
	}
	
	public virtual void setArrowDirection(Vector3 direction) {
	}

	public virtual void SetHealthConsuming(bool healthConsumingQte) {
	}

	public virtual void UpdateTime(float timer, float duration) {
	}
	
	public virtual Vector2 GetTransformedDelta(Vector2 delta) {
		return delta;
	}
	
	public virtual void OnQTEDisable() { }
	public virtual void OnQTEEnable() { }
	public virtual void PlayFailAnimation(System.Action endedDelegate = null) { }
	public virtual void PlaySuccessAnimation(System.Action endedDelegate = null) { }
}
