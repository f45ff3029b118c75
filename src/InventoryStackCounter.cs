using UnityEngine;

/// <summary>
/// The stack count shown on an inventory slot: a label over a background and a highlight.
/// Hidden for single items.
/// </summary>
public class InventoryStackCounter : MonoBehaviour
{
	public UISprite highlight;
	public UISprite background;
	public UILabel label;

	private int stackValue;

	public void SetHighlightAlpha(float alpha)
	{
		highlight.alpha = alpha;
	}

	public void SetBackgroundAlpha(float alpha)
	{
		background.alpha = alpha;
	}

	public void SetLabelAlpha(float alpha)
	{
		label.alpha = alpha;
	}

	public void SetStackValue(int value)
	{
		// The value must be stored before SetEnabled runs, because SetEnabled reads it.
		stackValue = value;
		label.text = value.ToString();
		SetEnabled(value > 1);
	}

	/// <summary>
	/// Even when enabled is true, a stored stack of 0 or 1 keeps the counter hidden. Callers cannot
	/// force it on for single items.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		gameObject.SetActive(enabled && stackValue > 1);
	}
}
