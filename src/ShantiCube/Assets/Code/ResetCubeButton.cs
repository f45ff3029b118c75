using UnityEngine;

/// <summary>
/// Button to restart the puzzle.
/// </summary>
public class ResetCubeButton : MonoBehaviour
{
	private enum StateEnum
	{
		Off = 0,
		On,
		Pressed
	}
	
	/// <summary>
	/// UISprite with the control skin.
	/// </summary>
	public UISprite icon;
	
	/// <summary>
	/// Atlas owner of the button sprites.
	/// </summary>
	public UIAtlas atlas;

	/// <summary>
	/// Sprite name when button is on.
	/// </summary>
	public string onSprite;

	/// <summary>
	/// Sprite name when button is pressed.
	/// </summary>
	public string pressedSprite;
	
	/// <summary>
	/// Alpha of the icon when button is off.
	/// </summary>
	public float offAlpha;
	
	/// <summary>
	/// Current state.
	/// </summary>
	private StateEnum state;
	
	/// <summary>
	/// Make button available for pressing.
	/// </summary>
	/// <param name="on">
	/// <c>true</c> make it available (on).
	/// <c>false</c> deactivates button (off).
	/// </param>
	public void SetOn(bool on)
	{
		if(on)
		{
			state = StateEnum.On;
			collider.enabled = true;
		}
		else
		{
			state = StateEnum.Off;
			collider.enabled = false;
		}
		
		UpdateAppearance();		
	}

	private void Awake()
	{
		UpdateAppearance();
	}
	
	private void UpdateAppearance()
	{
		switch (state)
		{
		case StateEnum.Off:
			icon.atlas = atlas;
			icon.spriteName = onSprite;
			icon.alpha = offAlpha;
			break;
		case StateEnum.On:
			icon.atlas = atlas;
			icon.spriteName = onSprite;
			icon.alpha = 1.0f;
			break;
		case StateEnum.Pressed:
			icon.atlas = atlas;
			icon.spriteName = pressedSprite;
			icon.alpha = 1.0f;
			break;
		}
		icon.MakePixelPerfect();
	}
	
	private void OnPress(bool pressed)
	{
		if (pressed)
		{
			// Can only be pressed if on.
			if(state == StateEnum.On)
				state = StateEnum.Pressed;
		}
		else
		{
			// Releasing the key always changes back to on (when it is pressed).
			if (state == StateEnum.Pressed)
				state = StateEnum.On;
		}
		
		UpdateAppearance();
	}
}
