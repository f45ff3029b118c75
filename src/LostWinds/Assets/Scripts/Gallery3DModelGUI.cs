/*
 * Settings for the model viewer's overlay: back button, name label, back callback and auto-hide
 * timing, with their states.
 */
using UnityEngine;
using System;

public class Gallery3DModelGUI : MonoBehaviour
{
	public GameObject backButton;
	public GameObject nameLabel;
	public Action onBackAction;
	
	public float autoHideTimeout = 1.0f;
	public float mouseMovementThreshold = 1.0f;

	private enum AutoHideGUIState
	{
		Disabled,
		EnabledTimeout,
		EnabledShowed,
		EnabledHidden
	}
}
