/*
 * Book-mode swipe QTE view: it points an arrow along the swipe direction, drains a fill sprite and
 * a ring as time passes, rotates swipe input by the book camera's roll, and spawns a result
 * feedback object on success or failure.
 */
using UnityEngine;

public class LWSwipeQTEBookGraphics : LWSwipeQTEGraphics
{
	public Transform arrow;
	public UIFilledSprite arrowForeground;
	public RingFilled timeRing;
	
	public GameObject resultFeedbackPrefab;
	public Transform resultFeedbackSpawnPoint;

	protected System.Action EndedDelegate;

	public override void setArrowDirection(Vector3 direction) {
		arrow.localPosition = Vector3.zero;
		// atan2(-x, y) turns an up-pointing arrow onto the direction; for example, (1,0,0) gives
		// -90 degrees and points it right.
		float angle = Mathf.Atan2(-direction.x, direction.y);
		Quaternion rot = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.forward);
		arrow.localRotation = rot;
	}

	public override void UpdateTime(float timer, float duration) {
		// This is the remaining fraction and needs a duration above zero; a timer of 1 out of 4
		// fills 0.75.
		float f = 1 - Mathf.Clamp01(timer / duration);
		arrowForeground.fillAmount = f;
		
		timeRing.SetFilled(f);
	}

	public override Vector2 GetTransformedDelta(Vector2 delta) {
		// Rotates the delta about z by the camera's ZRotation in degrees; the z of the result is
		// dropped on return.
		return Quaternion.Euler(0, 0, BookCameraController.Instance.ZRotation) * delta;
	}

	private LWCombatQTEResultFeedback SpawnFeedback() {
		// Returns null when either reference is unassigned; callers then play nothing, so
		// endedDelegate never runs.
		if (resultFeedbackPrefab == null || resultFeedbackSpawnPoint == null) return null;
		
		GameObject feedback = Instantiate(resultFeedbackPrefab) as GameObject;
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
			if(feedback != null) feedback.PlayFailAnimation(endedDelegate);
		}
	}
	
	public override void PlaySuccessAnimation(System.Action endedDelegate = null) {
		LWCombatQTEResultFeedback feedback = SpawnFeedback();
		if(feedback != null) feedback.PlaySuccessAnimation(endedDelegate);
	}
}
