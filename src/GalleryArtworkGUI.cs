/*
 * Holds inspector references for the gallery artwork screen, a back callback, auto-hide timeout
 * and mouse movement settings, and an enum of auto-hide states.
 */
using UnityEngine;
using System;

public class GalleryArtworkGUI : MonoBehaviour
{
	private const int MOUSE_BUTTONS = 1;
	
	public Camera guiCamera;
	public GameObject artworkRoot;
	public GameObject backButton;
	public GameObject artworkSelector;
	public BookGuiButton nextArtworkButton;
	public BookGuiButton previousArtworkButton;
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
