using System;
using UnityEngine;

/// <summary>
/// The Shianti cube: the puzzle object of the Shanti cube minigame.
/// The player turns it by dragging on it and twists it with two fingers (or the scroll wheel).
/// Input arrives from the Scene3DInputManager as OnPress, OnDrag and OnTwist messages.
/// Its blocks, turned on and off, work the wards of its locks; when every lock's wards match, the cube opens.
/// </summary>
public class ShantiCube : MonoBehaviour
{
	/// <summary>
	/// Degrees the cube turns for each pixel dragged.
	/// </summary>
	public float dragRotationFactor = 0.4f;

	private static ShantiCube instance = null;

	/// <summary>
	/// Is the user holding the cube?
	/// </summary>
	private bool isPressed;

	/// <summary>
	/// How the cube stands at the start of the puzzle.
	/// </summary>
	private Quaternion startRotation;

	public static ShantiCube Instance
	{
		get { return instance; }
	}

	private void Awake()
	{
		if (instance != null)
		{
			throw new Exception(string.Format(
				"An object of type {0} already exists: {1}",
				GetType().ToString(), instance.name));
		}

		instance = this;
		isPressed = false;
		startRotation = transform.localRotation;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// The user starts (<c>true</c>) or stops (<c>false</c>) holding the cube.
	/// </summary>
	private void OnPress(bool pressed)
	{
		isPressed = pressed;
	}

	/// <summary>
	/// Turns the cube as the finger moves: a horizontal drag turns it around the screen's vertical axis,
	/// a vertical drag around the screen's horizontal axis.
	/// </summary>
	/// <param name="delta">
	/// A <see cref="Vector2"/>: delta of the drag, in pixels.
	/// </param>
	private void OnDrag(Vector2 delta)
	{
		if (!isPressed)
			return;

		Transform view = Camera.main.transform;
		transform.Rotate(view.up, -delta.x * dragRotationFactor, Space.World);
		transform.Rotate(view.right, delta.y * dragRotationFactor, Space.World);
		ShantiCubeGUI.Instance.resetButton.SetOn(true);
	}

	/// <summary>
	/// Twists the cube around the axis the camera looks along.
	/// </summary>
	/// <param name="degrees">
	/// A <see cref="System.Single"/>: amount of degrees to twist.
	/// </param>
	private void OnTwist(float degrees)
	{
		transform.Rotate(Camera.main.transform.forward, degrees, Space.World);
		ShantiCubeGUI.Instance.resetButton.SetOn(true);
	}

	/// <summary>
	/// A block was turned: the cube opens if the wards of all its locks match.
	/// </summary>
	private void OnBlockTurned()
	{
		ShantiCubeGUI.Instance.resetButton.SetOn(true);
		foreach (LockWardMatrix wardMatrix in GetComponentsInChildren<LockWardMatrix>())
		{
			if (!wardMatrix.Matches())
				return;
		}
		ShantiCubeGUI.Instance.EndGame(true);
	}

	/// <summary>
	/// Restarts the puzzle: every block off, the cube as it stood at the start.
	/// </summary>
	private void OnResetPressed()
	{
		AudioManager.instance.PlaySound("sfx_paper_select");
		foreach (BlockButton block in GetComponentsInChildren<BlockButton>())
			block.SetOff();
		transform.localRotation = startRotation;
		ShantiCubeGUI.Instance.resetButton.SetOn(false);
	}
}
