using UnityEngine;


public class MiniatureButton : MonoBehaviour
{
	private enum StateEnum
	{
		Pressed = 0,
		Off = -1,		
		On = 1
	}
	
	
	/// <summary>
	/// Atlas of the images to be displayed as button skin.
	/// </summary>
	public UIAtlas atlas;

	
	/// <summary>
	/// The lock mechanism associated with this button.
	/// If null, ignores any lock mechanism.
	/// </summary>
	public LockWardMatrix wardMatrix = null;

	/// <summary>
	/// UISprite where this button is to be rendered.
	/// </summary>
	public UISprite frame;

	/// <summary>
	/// Sprite name when button is off.
	/// </summary>
	public string normalSpriteFrame;

	/// <summary>
	/// Sprite name when button is pressed.
	/// </summary>
	public string pressedSpriteFrame;
	
	/// <summary>
	/// Are we pressing ATM?
	/// </summary>
	private StateEnum state;	

	/// <summary>
	/// Previous on/off state.
	/// </summary>
	private StateEnum previousState;
	
	public bool IsOn()
	{
		return (state == StateEnum.On);
	}

	public void Toggle()
	{
		Toggle(state);
		UpdateAppearance();
	}

	private void Awake()
	{
		// Initial state is off.
		if (state == StateEnum.Pressed)
			state = StateEnum.Off;
		
		UpdateAppearance();
	}
	
	private void OnPress(bool pressed)
	{
		if (state != StateEnum.Pressed && pressed)
		{
			// Pressing key.
			previousState = state;
			state = StateEnum.Pressed;
			collider.enabled = false;
			UpdateAppearance();
		}		
		else if (state == StateEnum.Pressed && !pressed)
		{
			// Leaving button after a state change.
			state = previousState;
			collider.enabled = true;
			UpdateAppearance();
		}
	}
	
	private void OnPageInputBypassPressed()
	{		
		PageInputBypass.Instance.OnClickEventHandler -= OnPageInputBypassPressed;
		PageInputBypass.Instance.Disable();

		// Back to the usual behavior.
		SendMessage("OnClick");
	}
	
	private void OnClick()
	{
		// Play appropriate sound.
		AudioManager.instance.PlaySound("sfx_paper_select");
		
		Toggle(previousState);
		if(state == StateEnum.On)
		{
			// Events will bypass all components even if this has code (normal deactivates we want native page behavior).
			PageInputBypass.Instance.OnClickEventHandler += OnPageInputBypassPressed;
			PageInputBypass.Instance.Enable();
            previousState = StateEnum.On;
		}
		else
		{
			state = StateEnum.Off;
		}

		UpdateAppearance();		
	}
	
	private void Toggle(StateEnum s)
	{
		state = (StateEnum)((int)s * -1);
	}	
	
	private void UpdateAppearance()
	{
		switch (state)
		{
		case StateEnum.Off:
			frame.atlas = atlas;
			frame.spriteName = normalSpriteFrame;
			break;
		case StateEnum.On:
			frame.atlas = atlas;
			frame.spriteName = normalSpriteFrame;
			break;
		case StateEnum.Pressed:
			frame.atlas = atlas;
			frame.spriteName = pressedSpriteFrame;
			break;
		}
		frame.MarkAsChanged();
	}
}
