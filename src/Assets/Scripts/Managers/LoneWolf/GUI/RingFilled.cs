using UnityEngine;

/// <summary>
/// A ring gauge drawn by its material: the fill (0 to 1) is the part of the ring shown.
/// </summary>
public class RingFilled : MonoBehaviour, IGauge
{
	public float fill = 1f;
	public string fillProperty = "_Fill";

	public void UpdateMaterial()
	{
		renderer.material.SetFloat(fillProperty, fill);
	}

	public void SetFilled(float value)
	{
		fill = value;
		UpdateMaterial();
	}

	public void SetEnabled(bool enabled)
	{
		gameObject.SetActive(enabled);
	}

	void Awake()
	{
		UpdateMaterial();
	}
}
