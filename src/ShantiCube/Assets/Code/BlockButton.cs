using UnityEngine;

/// <summary>
/// A button on the Shianti cube that works a block of its lock.
/// It receives OnPress and OnClick from the Scene3DInputManager; a click turns it on or off, and tells the cube.
/// </summary>
public class BlockButton : MonoBehaviour
{
	private enum StateEnum
	{
		Pressed = 0,
		Off = -1,
		On = 1
	}

	/// <summary>
	/// How far the button sinks into the cube while pressed.
	/// When on, it stays sunk by half this distance.
	/// </summary>
	public float pressDepth = 0.05f;

	/// <summary>
	/// Are we pressing ATM?
	/// </summary>
	private StateEnum state;

	/// <summary>
	/// Previous on/off state.
	/// </summary>
	private StateEnum previousState;

	/// <summary>
	/// Position of the button when off.
	/// </summary>
	private Vector3 restPosition;

	public bool IsOn()
	{
		return (state == StateEnum.Pressed ? previousState : state) == StateEnum.On;
	}

	/// <summary>
	/// Turns the button off, as it is at the start of the puzzle.
	/// </summary>
	public void SetOff()
	{
		state = StateEnum.Off;
		previousState = StateEnum.Off;
		UpdateAppearance();
	}

	private void Awake()
	{
		// Initial state is off.
		state = StateEnum.Off;
		previousState = StateEnum.Off;
		restPosition = transform.localPosition;

		UpdateAppearance();
	}

	private void OnPress(bool pressed)
	{
		if (state != StateEnum.Pressed && pressed)
		{
			// Pressing button.
			previousState = state;
			state = StateEnum.Pressed;
			UpdateAppearance();
		}
		else if (state == StateEnum.Pressed && !pressed)
		{
			// Leaving button (released, or dragged away to turn the cube).
			state = previousState;
			UpdateAppearance();
		}
	}

	private void OnClick()
	{
		AudioManager.instance.PlaySound("sfx_paper_select");

		// The click comes after the release, so the state is back to on/off.
		state = (StateEnum)((int)state * -1);
		previousState = state;

		UpdateAppearance();
		SendMessageUpwards("OnBlockTurned", SendMessageOptions.DontRequireReceiver);
	}

	private void UpdateAppearance()
	{
		float depth = 0f;
		switch (state)
		{
		case StateEnum.Off:
			depth = 0f;
			break;
		case StateEnum.On:
			depth = pressDepth * 0.5f;
			break;
		case StateEnum.Pressed:
			depth = pressDepth;
			break;
		}
		transform.localPosition = restPosition - transform.localRotation * Vector3.forward * depth;
	}
}
