/*
 * Shows one texture that can be panned and zoomed. SetData must run first, because Update does
 * nothing while guiCamera is null. Scroll, drag and key input only set targets on smoothZoom and
 * smoothTranslation. Each Update then steps both, recomputes the pan bounds from the zoom, and
 * clamps both the position and the target into those bounds.
 */
using UnityEngine;

public class GalleryArtwork : MonoBehaviour
{
	public Transform translationRoot;
	public Transform zoomingRoot;
	
	public Material textureMaterial;
	public UITexture uiTexture;
	
	private readonly Vector2 TRANSLATION_FACTOR = new Vector2(1.0f, 1.0f);
	/// <summary>
	/// If the texture needs a fitting zoom of 2 or more, the minimum and maximum zoom are equal and
	/// zooming is disabled.
	/// </summary>
	private const float ZOOM_ENABLED_TRIGGER = 2.0f;		// zoom is enabled if initial zoom is less then this value
	private const float ZOOM_FACTOR = 3.5f;
	private const float KEYBOARD_ZOOM_DELTA = 0.1f;

	private Camera guiCamera;
	private Vector2 cameraSize;
	private Vector2 textureSize;
	private Vector2 extendedTextureSize;
	
	private bool zoomEnabled;
	private float currentZoom;
	private float minZoom;
	private float maxZoom;
	private Vector2 translationCorrection;
	private Vector2 translationBoundsMin;
	private Vector2 translationBoundsMax;
	private bool centerToZoomTarget;
	private Vector2 targetPosition;
	
	private SmoothDampFloat smoothZoom;
	private SmoothDampVector2 smoothTranslation;
	
	public void SetData(Camera c, float guiCameraHeight, Texture t)
	{
		LWApplication app = LWApplication.GetInstance();
		
		// calculate texture and GUI measures
		float appAspect = (float)app.ScreenWidth / (float)app.ScreenHeight;
		float textureAspect = (float)t.width / (float)t.height;
		
		guiCamera = c;
		// The camera height is given in world units, and its width follows the screen aspect.
		cameraSize = new Vector2(guiCameraHeight * appAspect, guiCameraHeight);
		// Converts screen pixels into camera units for dragging. For example, a camera height of
		// 768 on a 1080-pixel screen gives about 0.71 units per pixel.
		translationCorrection = new Vector2(cameraSize.x / app.ScreenWidth * TRANSLATION_FACTOR.x,
			cameraSize.y / app.ScreenHeight * TRANSLATION_FACTOR.y);
		textureSize = new Vector2(t.width, t.height);
		
		// Pads the texture to the screen aspect. A 1000x1000 texture on a 16:9 screen becomes
		// 1778x1000, so the padded area fills the camera at the fitting zoom.
		if (appAspect >= textureAspect)
			extendedTextureSize = new Vector2(textureSize.y * appAspect, textureSize.y);
		else
			extendedTextureSize = new Vector2(textureSize.x, textureSize.x / appAspect);

		// set texture
		uiTexture.material = textureMaterial;
		uiTexture.material.mainTexture = t;
		uiTexture.transform.localScale = new Vector3(textureSize.x, textureSize.y, 1);

		// set initial state
		float startingZoom = GetStartingZoom();
		minZoom = startingZoom;
		maxZoom = Mathf.Max(ZOOM_ENABLED_TRIGGER, startingZoom);
		// currentZoom starts at 0, so the instant Zoom call lands exactly on startingZoom. Passing
		// false avoids CenterToZoomTarget dividing by that 0.
		currentZoom = 0.0f;
		Zoom(startingZoom, true, false);
		zoomEnabled = startingZoom < ZOOM_ENABLED_TRIGGER;
		targetPosition = translationRoot.localPosition;
		smoothTranslation.SetTarget(targetPosition);
	}
	
	void Awake()
	{
		smoothZoom = new SmoothDampFloat(1.0f/1000, 0.25f, float.PositiveInfinity, false);
		smoothTranslation = new SmoothDampVector2(1.0f/100, KEYBOARD_ZOOM_DELTA, float.PositiveInfinity, false);
	}

	private void OnScroll(float delta)
	{
		DoScroll(delta, true);
	}

	private void OnDrag(Vector2 delta)
	{
		// Multi-touch drags are ignored, so only a single finger pans.
		if (UICamera.touchCount > 1)
			return;
		
		Translate(delta);
	}
	
	void Update()
	{
		if (guiCamera != null)
		{
			if (KeyBindingManager.Instance.GetVirtualKey("Gallery", "ZoomIn"))
				DoScroll(KEYBOARD_ZOOM_DELTA, false);
			else if (KeyBindingManager.Instance.GetVirtualKey("Gallery", "ZoomOut"))
				DoScroll(-KEYBOARD_ZOOM_DELTA, false);
	
			// prevZoom keeps last frame's value, so CenterToZoomTarget gets the ratio of this
			// frame's zoom step.
			float prevZoom = currentZoom;
			currentZoom = zoomingRoot.localScale.x;
			smoothZoom.SetCurrent(currentZoom);
			if (!smoothZoom.IsFinished())
			{
				currentZoom = smoothZoom.Step();
				zoomingRoot.localScale = new Vector3(currentZoom, currentZoom, 1);
				
				UpdateTranslationBounds();
				if (centerToZoomTarget)
					CenterToZoomTarget(currentZoom / prevZoom);
			}
				
			// When smoothing has finished, the velocity is cleared so the next target starts from
			// rest.
			smoothTranslation.SetCurrent(translationRoot.localPosition);
			if (!smoothTranslation.IsFinished())
				translationRoot.localPosition = smoothTranslation.Step();
			else
				smoothTranslation.ResetVelocity();
			
			// Runs after both zoom and translation so the result of this frame's steps is clamped.
			KeepTextureInBounds();
		}
	}
	
	private void UpdateTranslationBounds()
	{
		// For example, a 1365x768 camera and a 1778x1000 padded texture at zoom 0.768 give bounds
		// of 0, which allows no panning. At zoom 1.536 the bounds are (-683,-384) to (683,384).
		translationBoundsMin = (cameraSize - extendedTextureSize * currentZoom) * 0.5f;
		translationBoundsMin.x = Mathf.Clamp(translationBoundsMin.x, float.NegativeInfinity, 0.0f);
		translationBoundsMin.y = Mathf.Clamp(translationBoundsMin.y, float.NegativeInfinity, 0.0f);

		translationBoundsMax = (extendedTextureSize * currentZoom - cameraSize) * 0.5f;
		translationBoundsMax.x = Mathf.Clamp(translationBoundsMax.x, 0.0f, float.PositiveInfinity);
		translationBoundsMax.y = Mathf.Clamp(translationBoundsMax.y, 0.0f, float.PositiveInfinity);
	}

	private void DoScroll(float delta, bool centerToZoomTarget)
	{
		if (zoomEnabled)
			Zoom(delta * ZOOM_FACTOR, false, centerToZoomTarget);
	}
	
	private float GetStartingZoom()
	{
		// Fits by height when the texture is relatively taller than the camera. A 1000x1000
		// texture in a 1365x768 camera gives 768000 ≤ 1365000, so the zoom is 768 / 1000 = 0.768.
		bool heightMax = textureSize.x * cameraSize.y <= cameraSize.x * textureSize.y;
		float cameraDimension = heightMax ? cameraSize.y : cameraSize.x;
		float textureDimension = heightMax ? textureSize.y : textureSize.x;
		return cameraDimension / textureDimension;
	}
		
	private void Zoom(float delta, bool noSmoothDamp, bool centerToZoomTarget)
	{
		// The target is always clamped to [minZoom, maxZoom]. With ZOOM_FACTOR, a scroll delta of
		// 0.1 asks for 0.35 more zoom.
		smoothZoom.SetTarget(Mathf.Clamp(currentZoom + delta, minZoom, maxZoom));
		if (noSmoothDamp)
		{
			float prevZoom = currentZoom;
			currentZoom = Mathf.Clamp(currentZoom + delta, minZoom, maxZoom);
			zoomingRoot.localScale = new Vector3(currentZoom, currentZoom, 1);
			UpdateTranslationBounds();
			if (centerToZoomTarget)
				CenterToZoomTarget(currentZoom / prevZoom);			
		}
		else
			this.centerToZoomTarget = centerToZoomTarget;
	}
	
	private void Translate(Vector2 delta)
	{
		// Scales each axis from pixels to camera units.
		delta.Scale(translationCorrection);
		targetPosition += delta;
		smoothTranslation.SetTarget(targetPosition);
	}
	
	private void KeepTextureInBounds()
	{
		Vector3 pos = translationRoot.localPosition;
		pos.x = Mathf.Clamp(pos.x, translationBoundsMin.x, translationBoundsMax.x);
		pos.y = Mathf.Clamp(pos.y, translationBoundsMin.y, translationBoundsMax.y);
		translationRoot.localPosition = pos;
		
		// Clamping the target as well stops the smoothing from pushing against an edge.
		targetPosition.x = Mathf.Clamp(targetPosition.x, translationBoundsMin.x, translationBoundsMax.x);
		targetPosition.y = Mathf.Clamp(targetPosition.y, translationBoundsMin.y, translationBoundsMax.y);
		smoothTranslation.SetTarget(targetPosition);
	}
	
	private void CenterToZoomTarget(float relativeZoom)
	{
		// Moves the root away from the cursor by (relativeZoom - 1) times their offset, which
		// keeps the artwork point under the cursor in place. For example, a 1.1 step with the root
		// 100 units right of the cursor shifts the root 10 units further right.
		Vector2 mouseInWorldSpace = guiCamera.ScreenToWorldPoint(Input.mousePosition);
		Vector2 toTarget = (Vector2)translationRoot.position - mouseInWorldSpace;
		translationRoot.position += (Vector3)toTarget * (relativeZoom - 1.0f);
		targetPosition += toTarget * (relativeZoom - 1.0f);
		smoothTranslation.SetTarget(targetPosition);
	}
}
