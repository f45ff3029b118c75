/*
 * One row of a key binding list. It shows a virtual key's localized name and the key that name is
 * bound to, and swaps its frame sprite for press, hover and selection. Clicking an unselected row
 * selects it and reports the row's group and key name through onClickDelegate.
 */
using UnityEngine;

public class KeyBindingListElement : MonoBehaviour {
	public UniTextBox keyCodeNameLabel;
	public UniTextBox virtualKeyNameLabel;
	public UISprite frameSprite;
	public string unpressedSprite;
	public string pressedSprite;
	private bool isSelected;
	private string groupName;
	private string virtualKeyName;
	/// <summary>
	/// Receives the group and virtual key names when the row is clicked while unselected.
	/// </summary>
	public System.Action<string, string> onClickDelegate;
	
	public void SetData(string groupName, string virtualKeyName)
	{
		this.groupName = groupName;
		this.virtualKeyName = virtualKeyName;
		UpdateAppearance();
	}
	
	public void UpdateAppearance()
	{
		// The labels update only once both names are set; the frame sprite is updated either way.
		if(!string.IsNullOrEmpty(groupName) && !string.IsNullOrEmpty(virtualKeyName))
		{
			KeyBindingManager kbm = KeyBindingManager.Instance;
			string keyName = kbm.GetLocalizedName(groupName, virtualKeyName);
			// Falls back to the raw virtual key name when there is no localized name.
			if(string.IsNullOrEmpty(keyName))
			{
				keyName = virtualKeyName;
			}
			virtualKeyNameLabel.text = keyName;
			virtualKeyNameLabel.FormatText();
			keyCodeNameLabel.text = FixKeyCodeName(kbm.GetKeyCode(groupName, virtualKeyName));
			keyCodeNameLabel.FormatText();
		}
		if(isSelected)
		{
			frameSprite.spriteName = pressedSprite;
		}
		else
		{
			frameSprite.spriteName = unpressedSprite;
		}
		frameSprite.MarkAsChanged();
	}

	public void SetSelected(bool flag)
	{
		isSelected = flag;
		
		if(isSelected)
		{
			frameSprite.spriteName = pressedSprite;
		}
		else
		{
			frameSprite.spriteName = unpressedSprite;
		}
		frameSprite.MarkAsChanged();
	}
	
	private void OnEnable()
	{
		UpdateAppearance ();
	}
	
	private void OnPress(bool isDown)
	{
		// A selected row keeps its pressed frame; press changes only the frame of unselected rows.
		if(!isSelected)
		{
			if(isDown)
			{
				frameSprite.spriteName = pressedSprite;
			}
			else
			{
				frameSprite.spriteName = unpressedSprite;
			}
		}
		frameSprite.MarkAsChanged();
	}
	
	private void OnHover(bool isOver)
	{
		if(isOver && !isSelected)
		{
        	AudioManager.instance.PlaySound("sfx_hover");
		}
		// Hover reuses the press visuals, so hovering over an unselected row shows the pressed
		// frame.
		OnPress(isOver);
	}
	
	private void OnClick()
	{
		// Clicking a row that is already selected does nothing; deselecting is left to
		// SetSelected(false) from outside.
		if(!isSelected)
		{
			AudioManager.instance.PlaySound("sfx_paper_switch");
			SetSelected(true);
			if (onClickDelegate != null)
			{
				onClickDelegate(groupName, virtualKeyName);
			}
		}
	}
	
	/// <summary>
	/// Shortens key names for display: Alpha5 becomes "5", KeypadPlus becomes "NumPlus", and every
	/// other key keeps its KeyCode name.
	/// </summary>
	private string FixKeyCodeName(KeyCode kc)
	{
		switch(kc)
		{
		case KeyCode.Alpha0:
		case KeyCode.Alpha1:
		case KeyCode.Alpha2:
		case KeyCode.Alpha3:
		case KeyCode.Alpha4:
		case KeyCode.Alpha5:
		case KeyCode.Alpha6:
		case KeyCode.Alpha7:
		case KeyCode.Alpha8:
		case KeyCode.Alpha9:
		{
			return kc.ToString().Remove(0, "Alpha".Length);
		}
		case KeyCode.Keypad0:
		case KeyCode.Keypad1:
		case KeyCode.Keypad2:
		case KeyCode.Keypad3:
		case KeyCode.Keypad4:
		case KeyCode.Keypad5:
		case KeyCode.Keypad6:
		case KeyCode.Keypad7:
		case KeyCode.Keypad8:
		case KeyCode.Keypad9:
		case KeyCode.KeypadDivide:
		case KeyCode.KeypadEnter:
		case KeyCode.KeypadEquals:
		case KeyCode.KeypadMinus:
		case KeyCode.KeypadMultiply:
		case KeyCode.KeypadPeriod:
		case KeyCode.KeypadPlus:
		{
			return kc.ToString().Replace("Keypad", "Num");
		}
		default:
			return kc.ToString();
		}
	}
}
