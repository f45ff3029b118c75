using System;
using UnityEngine;

/// <summary>
/// The 2D interface of the Shanti cube minigame.
/// </summary>
public class ShantiCubeGUI : MonoBehaviour
{
	/// <summary>
	/// The camera of the 2D interface (holds the UICamera).
	/// </summary>
	public Camera camera2D;

	/// <summary>
	/// Parent of the popups of the minigame.
	/// </summary>
	public Transform popupRoot;

	private static ShantiCubeGUI instance = null;

	public static ShantiCubeGUI Instance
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
	}

	private void OnDestroy()
	{
		instance = null;
	}
}
