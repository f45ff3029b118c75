/*
 * Orbits, pans and zooms a gallery camera around a model through three nested pivot transforms.
 * SetModel snaps every pivot to the model's starting pose. After that, left-drag rotates,
 * right-drag pans, and scroll or the zoom keys change zoom; each of these only sets a target on a
 * smoothing helper. Update then eases each pivot toward its target every frame. Awake has to run
 * before SetModel, because it creates the smoothers and the fovFactor that SetZoom divides by.
 */
using UnityEngine;

public class Gallery3DModelCamera : MonoBehaviour
{
	/// <summary>
	/// NGUI's UICamera reports mouse buttons as negative touch IDs: -1 left, -2 right, -3 middle.
	/// </summary>
	private const int MOUSE_LEFT = -1;
	private const int MOUSE_RIGHT = -2;
	private const int MOUSE_MIDDLE = -3;
	private const float ROTATION_FACTOR = 360.0f;
	private const float ZOOM_FACTOR = 2.0f;
	private const float KEYBOARD_ZOOM_DELTA = 0.05f;
	
	public Transform rotationPivot;
	public Transform translationPivot;
	public Transform zoomPivot;
	public Transform background;
	public Camera camera3D;
	
	private Gallery3DModel model;
	private DragStatus dragStatus;
	private float currentZoom;
	private float fovFactor;
	private readonly Vector2 TRANSLATION_FACTOR = new Vector2(-4.0f, -4.0f);

	private SmoothDampFloat smoothZoom;
	private SmoothDampFloat smoothRotation;
	private SmoothDampVector2 smoothTranslation;

	public void SetModel(Gallery3DModel m)
	{
		model = m;
		this.transform.position = m.cameraCenter.position;
		
		// Snaps the pivots with no easing, so a newly shown model starts centered, at its initial
		// angle and at minimum zoom.
		SetTranslation(Vector2.zero, true);
		SetRotation(-m.initialRotation, true);
		SetZoom(m.cameraZoomMin, true);
		// NGUI only sends press, drag and scroll events to objects with an enabled collider, so
		// input starts here.
		this.collider.enabled = true;
	}

	public void ResetDragStatus()
	{
		this.dragStatus = DragStatus.None;
	}
	
	void Awake()
	{
		LWApplication app = LWApplication.GetInstance();

		Registry settings = app.LocalUserPrefs;
		
		bool useRenderFX = settings.GetBool("VideoSettings/Bloom", true);
        camera3D.GetComponent<Bloom>().enabled = useRenderFX;
		camera3D.GetComponent<ContrastEnhance>().enabled = useRenderFX;

		// tan(fov/2) turns a distance into the half-height visible at that distance, e.g. 60°
		// gives about 0.577.
		fovFactor = Mathf.Tan(camera3D.fieldOfView * 0.5f * Mathf.Deg2Rad);
		
	    float appAspect = (float)app.ScreenWidth / (float)app.ScreenHeight;
	    
	    Vector2 backgroundScale = background.localScale;
	    float backgroundAspect = backgroundScale.x / backgroundScale.y;
	    // Stretches one axis so the background matches the screen aspect: a 16x9 background on a
	    // 4:3 screen becomes 16x12.
	    if (appAspect < backgroundAspect)		// expand horizontally
			backgroundScale.y = backgroundScale.x / appAspect;
		else									// expand vertically
			backgroundScale.x = backgroundScale.y * appAspect;
			
		background.localScale = backgroundScale;
		
		Vector3 backgroundPos = background.localPosition;
		// Uses the distance at which the background's height exactly fills the vertical view,
		// offset by -10 along local z.
		backgroundPos.z = 0.5f * background.localScale.y / fovFactor - 10.0f;
		background.localPosition = backgroundPos;
		
		smoothZoom = new SmoothDampFloat(0.01f, 0.1f, float.PositiveInfinity, false);
		smoothRotation = new SmoothDampFloat(0.01f, KEYBOARD_ZOOM_DELTA, float.PositiveInfinity, true);
		smoothTranslation = new SmoothDampVector2(1.0f/1000, 0.1f, float.PositiveInfinity, false);
	}

	void Update()
	{	
		if (KeyBindingManager.Instance.GetVirtualKey("Gallery", "ZoomIn"))
			OnScroll(KEYBOARD_ZOOM_DELTA);
		else if (KeyBindingManager.Instance.GetVirtualKey("Gallery", "ZoomOut"))
			OnScroll(-KEYBOARD_ZOOM_DELTA);

		// Reads back the live pivot value each frame, so snaps made by the Set methods become the
		// smoother's starting point.
		smoothZoom.SetCurrent(zoomPivot.localPosition.z);
		if (!smoothZoom.IsFinished())
			zoomPivot.localPosition = new Vector3(zoomPivot.localPosition.x, zoomPivot.localPosition.y, smoothZoom.Step());

		Vector3 rotation = rotationPivot.localRotation.eulerAngles;
		smoothRotation.SetCurrent(rotation.y);
		if (!smoothRotation.IsFinished())
		{
			rotation.y = smoothRotation.Step();
			rotationPivot.localRotation = Quaternion.Euler(rotation);
		}
		
		// Pan is tracked as local x but world y, the same mix SetTranslation clamps and writes.
		smoothTranslation.SetCurrent(new Vector2(translationPivot.localPosition.x, translationPivot.position.y));
		if (!smoothTranslation.IsFinished())
		{
			Vector2 translation = smoothTranslation.Step();
			Vector3 pos = translationPivot.position;
			pos.y = translation.y;
			translationPivot.position = pos;
			pos = translationPivot.localPosition;
			pos.x = translation.x;
			translationPivot.localPosition = pos;
		}
	}
	
	private void OnDrawGizmos()
	{
	    Gizmos.color = Color.red;
        Gizmos.DrawWireCube(collider.bounds.center, collider.bounds.size);
	}
		
	private void OnPress(bool isDown)
	{
		// The mode is latched by the button pressed first. Releasing a different button does not
		// end the current drag.
		if (isDown && dragStatus == DragStatus.None)
			dragStatus = GetDragStatusOnTouchId();
		else if (!isDown && dragStatus == GetDragStatusOnTouchId())
			dragStatus = DragStatus.None;
	}

	private void OnDrag(Vector2 delta)
	{
		if (UICamera.touchCount > 1)
			return;

		switch (dragStatus)
		{
			case DragStatus.Rotate:
				// A drag across the full screen width turns 360°, e.g. 480 px on a 1920 px screen
				// adds 90°.
				float y = rotationPivot.localRotation.eulerAngles.y
					+ delta.x / LWApplication.GetInstance().ScreenWidth * ROTATION_FACTOR;
				SetRotation(y, false);
				break;
			case DragStatus.Translate:
				SetTranslation(new Vector2(delta.x / LWApplication.GetInstance().ScreenWidth * TRANSLATION_FACTOR.x,
					delta.y / LWApplication.GetInstance().ScreenHeight * TRANSLATION_FACTOR.y), false);
				break;
		}
	}

	private void OnScroll(float delta)
	{
		// Each keyboard frame changes zoom by 0.1. Re-applying a zero pan re-clamps the offset to
		// the new zoom's limits.
		SetZoom(Mathf.Clamp(currentZoom + delta * ZOOM_FACTOR, model.cameraZoomMin, model.cameraZoomMax), false);
		SetTranslation(Vector2.zero, false);
	}
	
	private DragStatus GetDragStatusOnTouchId()
	{
		if (UICamera.currentTouchID == MOUSE_LEFT)
			return DragStatus.Rotate;
		else if (UICamera.currentTouchID == MOUSE_RIGHT)
			return DragStatus.Translate;
		return DragStatus.None;
	}
	
	private void SetTranslation(Vector2 delta, bool noSmooth)
	{
		// At minimum zoom panning is locked to the center. At maximum zoom, y may move ±42.5% of
		// the height and x ±half the width.
		float zoomFactor = Mathf.InverseLerp(model.cameraZoomMin, model.cameraZoomMax, currentZoom);
		float maxDeltaY = Mathf.Lerp(0.0f, model.height * 0.5f * 0.85f, zoomFactor);
		delta.y = Mathf.Clamp(translationPivot.position.y + delta.y, model.cameraCenter.position.y - maxDeltaY,
			model.cameraCenter.position.y + maxDeltaY);
		
		float maxDeltaX = Mathf.Lerp(0.0f, model.width * 0.5f, zoomFactor);
		delta.x = Mathf.Clamp(translationPivot.localPosition.x + delta.x, -maxDeltaX, maxDeltaX);

		smoothTranslation.SetTarget(delta);
		if (noSmooth)
		{
			Vector3 pos = translationPivot.position;
			pos.y = delta.y;
			translationPivot.position = pos;
			pos = translationPivot.localPosition;
			pos.x = delta.x;
			translationPivot.localPosition = pos;
		}
	}
	
	private void SetRotation(float y, bool noSmoothDamp)
	{
		smoothRotation.SetTarget(y);
		if (noSmoothDamp)
		{
			Vector3 rotation = rotationPivot.localRotation.eulerAngles;
			rotation.y = y;
			rotationPivot.localRotation = Quaternion.Euler(rotation);
		}
	}
	
	private void SetZoom(float zoom, bool noSmoothDamp)
	{
		// Updated at once even when easing, so the pan limits follow the target zoom.
		currentZoom = zoom;
		// Distance at which the model height fills 1/zoom of the view: height 4, 60° FOV, zoom 1
		// gives z≈-3.46, and zoom 2 gives half that.
		float zoomVector = 0.5f * model.height / (currentZoom * fovFactor);
		
		smoothZoom.SetTarget(-zoomVector);
		if (noSmoothDamp)
			zoomPivot.localPosition = new Vector3(zoomPivot.localPosition.x, zoomPivot.localPosition.y, -zoomVector);
	}
	
	private enum DragStatus
	{
		None,
		Rotate,
		Translate
	}
}
