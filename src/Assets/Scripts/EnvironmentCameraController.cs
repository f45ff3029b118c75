/*
 * Orbits and zooms a camera over an environment. Drags and zoom keys only set targets, and Update
 * eases the camera's field of view and the rotation pivot's Euler angles toward them with
 * smooth-damp helpers. Zoom is a 0..1 value where 0 is the widest view (70°) and 1 the narrowest
 * (43.5°), and pitch is clamped to -24..0 degrees. The file also declares an EnvironmentGUI
 * component that holds back-button and auto-hide settings.
 */
using System;

using UnityEngine;

using Application = UnityEngine.Application;

public class EnvironmentCameraController : MonoBehaviour {
	public Camera target;
	public Transform rotationPivot;
	public Transform translationPivot;

	private const float ZOOM_FACTOR = 1f;

	private const float MIN_FOV = 43.5f;
	private const float MAX_FOV = 70;

	private const float KEYBOARD_ZOOM_DELTA = 0.04f;

	private readonly Vector2 ROTATION_FACTOR = new Vector2(400f, -400f);
	private readonly Vector2 MIN_ROTATION = new Vector2(-24, -360);
	private readonly Vector2 MAX_ROTATION = new Vector2(0, 360);
	private readonly Vector2 AUTODRAG_VECTOR = new Vector2(0.01046025f, 0);

	private float currentZoom;

	// Smoothies
	private SmoothDampFloat smoothFOV;
	private SmoothDampVector3 smoothRotation;

	private void Awake() {
		// Init smoothies
		smoothFOV = new SmoothDampFloat(0.01f, 0.1f, float.PositiveInfinity, false);
		smoothRotation = new SmoothDampVector3(0.01f, 0.1f, float.PositiveInfinity, true);
	}

	private void Start() {
		// Set initial params
		currentZoom = Mathf.InverseLerp(MAX_FOV, MIN_FOV, target.fieldOfView);
		smoothFOV.SetTarget(target.fieldOfView);
		smoothRotation.SetTarget(rotationPivot.localRotation.eulerAngles);
	}

	private void Update() {
		// Check for keyboard zoom
		if (KeyBindingManager.Instance.GetVirtualKey("Gallery", "ZoomIn")) {
			OnScroll(KEYBOARD_ZOOM_DELTA);
		}
		else if (KeyBindingManager.Instance.GetVirtualKey("Gallery", "ZoomOut")) {
			OnScroll(-KEYBOARD_ZOOM_DELTA);
		}

		// Check for autodrag
		int autoDrag = GetAutoDrag();
		if (autoDrag != 0) {
			DoDrag(AUTODRAG_VECTOR * autoDrag);
		}

		// Interpolate FOV
		smoothFOV.SetCurrent(target.fieldOfView);
		if (!smoothFOV.IsFinished()) {
			target.fieldOfView = smoothFOV.Step(-1);
		}

		// Interpolate rotation
		smoothRotation.SetCurrent(rotationPivot.localRotation.eulerAngles);
		if (!smoothRotation.IsFinished()) {
			rotationPivot.localRotation = Quaternion.Euler(smoothRotation.Step(-1));
		}
	}

	private void OnDrag(Vector2 delta) {
		// Ignored while more than one touch is down.
		if (UICamera.touchCount > 1) return;
		// Dividing pixel deltas by the display resolution makes the drag size-independent. A drag
		// across the full width is 1, which times -400 changes yaw by -400 degrees.
		DoDrag(new Vector2(delta.x / Screen.currentResolution.width, delta.y / Screen.currentResolution.height));
	}

	private void OnScroll(float delta) {
		SetZoom(Mathf.Clamp01(currentZoom + delta * ZOOM_FACTOR));
	}

	private Vector3 FixAngles(Vector3 orig) {
		return new Vector3(FixAngle(orig.x, MIN_ROTATION.x, MAX_ROTATION.x), FixAngle(orig.y, MIN_ROTATION.y, MAX_ROTATION.y), orig.z);
	}

	private float FixAngle(float orig, float min, float max) {
		// Loop into [-180, 180]
		orig = (orig % 360 + 360) % 360;
		if (orig > 180) {
			orig -= 360;
		}

		// Clamp angle
		return Mathf.Clamp(orig, min, max);
	}

	private void SetZoom(float zoom) {
		currentZoom = zoom;
		smoothFOV.SetTarget(Mathf.Lerp(MAX_FOV, MIN_FOV, currentZoom));
	}

	private int GetAutoDrag() {
		return (0);
	}

	private void DoDrag(Vector2 delta) {
		Vector3 newEuler = rotationPivot.localRotation.eulerAngles;
		// Vertical motion drives pitch and horizontal motion drives yaw. The result is wrapped and
		// clamped before it becomes the smoothing target.
		newEuler.x += delta.y * ROTATION_FACTOR.x;
		newEuler.y += delta.x * ROTATION_FACTOR.y;
		smoothRotation.SetTarget(FixAngles(newEuler));
	}
}

public class EnvironmentGUI : MonoBehaviour {
	public GameObject backButton;
	public GameObject nameLabel;
	public Action onBackAction;
	public float autoHideTimeout = 1f;
	public float mouseMovementThreshold = 1f;

	private enum AutoHideGUIState {
		Disabled = 0,
		EnabledTimeout,
		EnabledShowed,
		EnabledHidden
	}
}
