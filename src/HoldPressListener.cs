using System;
using UnityEngine;

/// <summary>
/// Calls onPressHold when the object is pressed, then again every holdTimeout seconds (real time) while it is held down.
/// </summary>
public class HoldPressListener : MonoBehaviour
{
	public float holdTimeout;
	public Action<GameObject> onPressHold;

	private bool isPressed;
	private float lastCallTime;

	public static HoldPressListener Get(GameObject go)
	{
		HoldPressListener listener = go.GetComponent<HoldPressListener>();
		if (listener == null)
		{
			listener = go.AddComponent<HoldPressListener>();
		}
		return listener;
	}

	/// <summary>
	/// A press calls the handler once at once and restarts the repeat timer.
	/// </summary>
	void OnPress(bool pressed)
	{
		isPressed = pressed;
		if (isPressed)
		{
			lastCallTime = Time.realtimeSinceStartup;
			if (onPressHold != null)
			{
				onPressHold(gameObject);
			}
		}
	}

	/// <summary>
	/// Disabling ends the hold, so re-enabling does not resume the repeats.
	/// </summary>
	void OnDisable()
	{
		isPressed = false;
	}

	/// <summary>
	/// Real time ignores timeScale. A holdTimeout of zero or less calls the handler every frame
	/// while held.
	/// </summary>
	void Update()
	{
		if (isPressed && Time.realtimeSinceStartup - lastCallTime >= holdTimeout)
		{
			lastCallTime = Time.realtimeSinceStartup;
			if (onPressHold != null)
			{
				onPressHold(gameObject);
			}
		}
	}
}
