/*
 * Combat swipe QTE view: an arrow that follows the drag and turns toward the swipe direction,
 * tinted red for health-consuming QTEs, a draining fill, and a moving arrow that slides and fades
 * along a curve over the QTE's time; result feedback objects spawn on success or failure.
 */
using UnityEngine;

public class LWSwipeQTECombatGraphics : LWSwipeQTEGraphics {
	
	public Transform arrow;
	public UIFilledSprite arrowForeground;
	public Transform movingArrow;
	public UISprite movingArrowSprite;
	public float movingArrowStartOffset;
	public float movingArrowEndOffset;
	public float movingArrowVisibleStartOffset;
	public float movingArrowVisibleEndOffset;
	public AnimationCurve movingArrowCurve;

	public GameObject resultFeedbackPrefab;
	public Transform resultFeedbackSpawnPoint;

	public override void UpdateDragTargetPosition(Vector3 localPosition) {
		arrow.localPosition = localPosition;
	}
	
	public override void setArrowDirection(Vector3 direction) {
		// Clears any drag offset before rotating.
		arrow.localPosition = Vector3.zero;
		float angle = Mathf.Atan2(-direction.x, direction.y);
		Quaternion rot = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.forward);
		arrow.localRotation = rot;
	}
	
	public override void SetHealthConsuming(bool healthConsumingQte) {
		// The chained assignment gives all three child sprites the same colour; each path must
		// exist under arrow.
		arrow.FindChild("RotationRoot/Background").GetComponent<UISprite>().color =
		arrow.FindChild("RotationRoot/Foreground").GetComponent<UISprite>().color =
		arrow.FindChild("RotationRoot/MovingArrowRoot/GraphicsRoot/Background2").GetComponent<UISprite>().color = (healthConsumingQte ? Color.red : Color.white);
	}

	public override void UpdateTime(float timer, float duration) {
		// Update time arrow (eliptic pie)
		float f = 1 - Mathf.Clamp01(timer / duration);
		arrowForeground.fillAmount = f;
		
		// Update time bar
		float v = movingArrowCurve.Evaluate(timer / duration);
		// The curve output drives the x offset; with start -100, end 100 and a linear curve, a
		// timer of 1 out of 4 gives -50, and Mathf.Lerp clamps the result to the range.
		float offset = Mathf.Lerp(movingArrowStartOffset, movingArrowEndOffset, v);
		Vector3 pos = movingArrow.localPosition;
		pos.x = offset;
		movingArrow.localPosition = pos;
		
		// Update transparency
		float a = 1.0f;
		// The arrow fades in between start and visible start; with start -100, visible start -80
		// and offset -90, alpha is 0.5. These tests assume the offsets rise from start to end.
		if(offset < movingArrowVisibleStartOffset)
			a = Mathf.Lerp(0, 1, (offset - movingArrowStartOffset) / (movingArrowVisibleStartOffset - movingArrowStartOffset));
		if(offset > movingArrowVisibleEndOffset)
			a = Mathf.Lerp(1, 0, (offset - movingArrowVisibleEndOffset) / (movingArrowEndOffset - movingArrowVisibleEndOffset));
		movingArrowSprite.alpha = a;
		movingArrowSprite.MakePixelPerfect();
	}
	
	public override void OnQTEDisable() { gameObject.SetActive(false); }
	public override void OnQTEEnable() { gameObject.SetActive(true); }

	private LWCombatQTEResultFeedback SpawnFeedback() {
		if(resultFeedbackPrefab == null || resultFeedbackSpawnPoint == null) return null;

		GameObject feedback = Instantiate(resultFeedbackPrefab) as GameObject;
		// The object is placed under this object's parent at the spawn point, with rotation and
		// scale reset relative to that parent.
		feedback.transform.parent = transform.parent;
		feedback.transform.position = resultFeedbackSpawnPoint.position;
		feedback.transform.localRotation = Quaternion.identity;
		feedback.transform.localScale = Vector3.one;
		return feedback.GetComponent<LWCombatQTEResultFeedback>();
	}
		
	public override void PlayFailAnimation(System.Action endedDelegate = null) {
		if(LWApplication.GetInstance().Settings.GetBool("Common/Debug/QTE/AutoWin", false) == true) {
			PlaySuccessAnimation(endedDelegate);
		} else {
			LWCombatQTEResultFeedback feedback = SpawnFeedback();
			// endedDelegate is not passed on, here or in PlaySuccessAnimation, so callers get no
			// completion callback.
			if(feedback != null) feedback.PlayFailAnimation(null);
		}
	}
	
	public override void PlaySuccessAnimation(System.Action endedDelegate = null) {
		LWCombatQTEResultFeedback feedback = SpawnFeedback();
		if(feedback != null) feedback.PlaySuccessAnimation(null);
	}

}
