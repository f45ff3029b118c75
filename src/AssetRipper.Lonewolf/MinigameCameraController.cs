using UnityEngine;

/// <summary>
/// Camera of a minigame scene: floats gently around its rest point while the game runs,
/// and goes back to that point at the end of the game.
/// </summary>
public class MinigameCameraController : MonoBehaviour {

	public float floatingAmplitude = 0.05f;		// how far the camera drifts from its rest point
	public float floatingRotation = 0.5f;		// how many degrees the camera sways around its rest orientation
	public float floatingPeriod = 6.0f;			// seconds of a full drift cycle
	public float floatingBlendTime = 1.0f;		// seconds to go from still to fully floating

	public float endLevelResetTime = 1.0f;		// seconds to go back to the rest point at the end of the game

	private Vector3 restPosition;
	private Quaternion restRotation;

	private bool isFloating = false;
	private float floatingTime = 0f;

	void Start() {
		restPosition = transform.localPosition;
		restRotation = transform.localRotation;
	}

	void Update() {
		if (!isFloating) return;

		floatingTime += Time.deltaTime;
		float blend = floatingBlendTime > 0f ? Mathf.Clamp01(floatingTime / floatingBlendTime) : 1f;
		float phase = floatingTime / floatingPeriod * 2f * Mathf.PI;

		Vector3 offset = new Vector3(Mathf.Sin(phase), Mathf.Sin(phase * 2f) * 0.5f, 0f) * floatingAmplitude * blend;
		Vector3 sway = new Vector3(Mathf.Sin(phase * 2f) * 0.5f, Mathf.Sin(phase), 0f) * floatingRotation * blend;

		transform.localPosition = restPosition + offset;
		transform.localRotation = restRotation * Quaternion.Euler(sway);
	}

	public void ActivateFloatingCamera() {
		floatingTime = 0f;
		isFloating = true;
	}

	public void PlayCameraResetAnimation(GameObject target, string callback) {
		isFloating = false;

		iTween.MoveTo(gameObject, iTween.Hash("position", restPosition, "islocal", true, "time", endLevelResetTime, "easetype", iTween.EaseType.easeInOutCubic,
		                                      "oncompletetarget", target, "oncomplete", callback));
		iTween.RotateTo(gameObject, iTween.Hash("rotation", restRotation.eulerAngles, "islocal", true, "time", endLevelResetTime, "easetype", iTween.EaseType.easeInOutCubic));
	}
}
