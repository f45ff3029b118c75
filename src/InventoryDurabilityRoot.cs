using UnityEngine;

/// <summary>
/// The durability warning shown on an inventory slot: a damaged or broken icon over a background and a highlight.
/// Hidden while the item is in good state (durability step above 1).
/// </summary>
public class InventoryDurabilityRoot : MonoBehaviour
{
	public UISprite highlight;
	public UISprite background;
	public UISprite icon;
	public string damagedSpriteName;
	public string brokenSpriteName;

	public void SetHighlightAlpha(float alpha)
	{
		highlight.alpha = alpha;
	}

	public void SetBackgroundAlpha(float alpha)
	{
		background.alpha = alpha;
	}

	public void SetIconAlpha(float alpha)
	{
		icon.alpha = alpha;
	}

	/// <summary>
	/// Step 1 shows the damaged sprite, and 0 or below shows the broken sprite. Any step above 1
	/// hides the whole root, so both sprite names must be set for the visible cases.
	/// </summary>
	public void SetDurabilityStep(int durabilityStep)
	{
		if (durabilityStep > 1) {
			gameObject.SetActive(false);
		} else {
			gameObject.SetActive(true);
			icon.spriteName = durabilityStep == 1 ? damagedSpriteName : brokenSpriteName;
		}
	}
}
