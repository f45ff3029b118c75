/*
 * Info popup for a weapon buff: an optional heading and a locked or unlocked icon. The setters
 * only switch their roots on and never off, so callers choose one icon.
 */
using UnityEngine;

public class WeaponBuffInfoPopupController : PopupController
{
	public GameObject heading;
	public UniTextBox headingLabel;

	public GameObject lockedIconRoot;
	public GameObject unlockedIconRoot;
	public UISprite unlockedIconSprite;
	
	void Awake()
	{
		base.Awake();
	}
	
	public void SetHeading(string text)
	{
        // A null or empty text leaves the heading in its existing state.
        if (!string.IsNullOrEmpty(text))
        {
			heading.SetActive(true);
	        headingLabel.text = text;

            headingLabel.FormatText();
        }
	}
	
	public void SetLockedIcon()
	{
		lockedIconRoot.SetActive(true);
	}
	
	public void SetUnlockedIcon(UIAtlas atlas, string sprite)
	{
		unlockedIconRoot.SetActive(true);
		unlockedIconSprite.atlas = atlas;
		unlockedIconSprite.spriteName = sprite;
		unlockedIconSprite.MakePixelPerfect();
	}
}
