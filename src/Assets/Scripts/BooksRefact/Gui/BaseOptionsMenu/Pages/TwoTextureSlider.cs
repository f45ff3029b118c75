using UnityEngine;
using System;

/// <summary>
/// A horizontal slider drawn with two textures: the empty bar, and the full bar over it, shown up to the amount.
/// Pressing or dragging on its collider sets the amount.
/// </summary>
public class TwoTextureSlider : MonoBehaviour
{
	public UITexture emptyTexture;
	public UITexture fullTexture;
	public Transform thumb;
	public float width;

	public Action<GameObject, float> OnValueChangedDelegate;
	public Action<GameObject, bool> OnPressDelegate;

	private float amount;

	public float GetAmount()
	{
		return amount;
	}

	public void SetAmount(float value)
	{
		amount = Mathf.Clamp01(value);
		UpdateAppearance();
	}

	private void UpdateAppearance()
	{
		Transform full = fullTexture.transform;
		Vector3 scale = full.localScale;
		scale.x = width * amount;
		full.localScale = scale;
		if (thumb != null) {
			Vector3 pos = thumb.localPosition;
			pos.x = full.localPosition.x + width * amount;
			thumb.localPosition = pos;
		}
	}

	private void OnPress(bool pressed)
	{
		if (OnPressDelegate != null) {
			OnPressDelegate(gameObject, pressed);
		}
	}

	private void OnDrag(Vector2 delta)
	{
		Camera cam = UICamera.currentCamera;
		float worldPerPixel = cam != null && cam.orthographic ? 2f * cam.orthographicSize / Screen.height : 1f;
		float scale = transform.lossyScale.x != 0f ? transform.lossyScale.x : 1f;
		float localDelta = delta.x * worldPerPixel / scale;
		float old = amount;
		SetAmount(amount + localDelta / width);
		if (amount != old && OnValueChangedDelegate != null) {
			OnValueChangedDelegate(gameObject, amount);
		}
	}
}
