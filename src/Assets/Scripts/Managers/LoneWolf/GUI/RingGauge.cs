using UnityEngine;

/// <summary>
/// A ring gauge drawn by its material, filled around the ring (amountFilled) and from the bottom up (verticalFill).
/// </summary>
public class RingGauge : MonoBehaviour, IGauge
{
	public float amountFilled = 1f;
	public float verticalFill = 1f;

	public void UpdateMaterial()
	{
		Material material = renderer.material;
		material.SetFloat("_Fill", amountFilled);
		material.SetFloat("_VerticalFill", verticalFill);
	}

	public void SetFilled(float value)
	{
		amountFilled = value;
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
