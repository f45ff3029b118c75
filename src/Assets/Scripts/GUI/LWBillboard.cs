using System;
using UnityEngine;

/// <summary>
/// Keeps an object turned to the camera each frame, in LateUpdate so the camera has already moved.
/// </summary>
public class LWBillboard : MonoBehaviour
{
	private Transform transformComponent;

	private Transform cameraTransform;

	private bool combatMode;

	private void Awake()
	{
		this.transformComponent = base.transform;
		this.combatMode = true;
	}

	private void Start()
	{
		if (!this.combatMode)
		{
			this.cameraTransform = (UnityEngine.Object.FindObjectOfType<EnvironmentCameraController>().target.transform as Transform);
		}
	}

	private void LateUpdate()
	{
		if (this.combatMode)
		{
			// In combat the camera is fetched every frame, so camera switches are followed; frames
			// without a current camera are skipped.
			Camera currentCamera = LWArenaManager.cameraManager.CurrentCamera;
			if (currentCamera == null)
			{
				return;
			}
			this.cameraTransform = currentCamera.transform;
		}
		// Points the object's forward opposite the camera's forward and matches the camera's up,
		// so it stays parallel to the view plane.
		this.transformComponent.LookAt(this.transformComponent.position - this.cameraTransform.forward, this.cameraTransform.up);
	}
}
