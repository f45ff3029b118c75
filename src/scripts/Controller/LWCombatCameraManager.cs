/*
 * Chooses which camera renders the fight and adds a fading random shake offset. Awake takes the
 * Camera under the player camera as the current one and disables every combat camera. After that,
 * all switches go through SetCurrentCamera, which disables the previous camera and enables the new
 * one. ActivateRandomCamera picks among the combat cameras that match a type and spawn point. Both
 * activation paths raise their event only after the switch. Update counts warm-up frames and turns
 * the state set by Shake into a new ShakeVector each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LWCombatCameraManager : MonoBehaviour
{
	[Serializable]
	public class CombatCamera
	{
		public LWCameraType type;
		public LWEnemySpawnPoint spawnPoint;
		public Camera camera;
	}

	[Serializable]
	public class ShakeDescriptor
	{
		public string id;
		public float amplitude;
		public float duration;
	}

	public LWPlayerCamera playerCamera;
	public CombatCamera[] cameras;
	public ShakeDescriptor[] shakes;
	/// <summary>
	/// IsWarmedUp becomes true once Update has run this many times; with 2, that is after the
	/// second Update.
	/// </summary>
	public int warmUpFrames = 2;

	public event Action ActivatePlayerCameraEvent;
	public event Action ActivateRandomCameraEvent;

	private Camera currentCamera;
	private Camera playerCameraComponent;
	private Vector3 shakeVector;
	private float shakeAmplitude;
	private float shakeDuration;
	private float shakeTimer;
	private int framesRendered;

	public Camera CurrentCamera
	{
		get { return currentCamera; }
	}

	public bool IsWarmedUp
	{
		get { return framesRendered >= warmUpFrames; }
	}

	public Vector3 ShakeVector
	{
		get { return shakeVector; }
	}

	void Awake()
	{
		playerCameraComponent = playerCamera.GetComponentInChildren<Camera>();
		foreach (CombatCamera combatCamera in cameras)
		{
			combatCamera.camera.enabled = false;
		}
		currentCamera = playerCameraComponent;
	}

	void Update()
	{
		if (framesRendered < warmUpFrames)
		{
			framesRendered++;
		}

		if (shakeTimer > 0f)
		{
			shakeTimer -= Time.deltaTime;
			// The offset shrinks linearly as the timer runs out: amplitude 0.5, duration 1 and
			// timer 0.25 give 0.125.
			float amplitude = shakeAmplitude * Mathf.Clamp01(shakeTimer / shakeDuration);
			shakeVector = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * amplitude;
		}
		else
		{
			shakeVector = Vector3.zero;
		}
	}

	public void OnLoadingScreenHidden()
	{
		ActivatePlayerCamera();
	}

	public void OnIntroAnimationFinished()
	{
		ActivatePlayerCamera();
	}

	public void Shake(string shakeId)
	{
		// The first descriptor with the id wins, and it replaces any running shake with a
		// full-length one.
		foreach (ShakeDescriptor shake in shakes)
		{
			if (shake.id == shakeId)
			{
				shakeAmplitude = shake.amplitude;
				shakeDuration = shake.duration;
				shakeTimer = shake.duration;
				return;
			}
		}
		Log.LogWarning("Shake '{0}' not found", shakeId);
	}

	private void SetCurrentCamera(Camera camera)
	{
		// Re-selecting the current camera leaves it enabled rather than turning it off and on.
		if (currentCamera != null && currentCamera != camera)
		{
			currentCamera.enabled = false;
		}
		currentCamera = camera;
		currentCamera.enabled = true;
	}

	public void ActivatePlayerCamera()
	{
		SetCurrentCamera(playerCameraComponent);

		if (ActivatePlayerCameraEvent != null)
		{
			ActivatePlayerCameraEvent();
		}
	}

	public void ActivateRandomCamera(LWCameraType type, LWEnemySpawnPoint spawnPoint, bool fallbackToPlayerCamera = true)
	{
		List<Camera> candidates = new List<Camera>();
		foreach (CombatCamera combatCamera in cameras)
		{
			// A combat camera with no spawn point matches any spawn point; one with a spawn point
			// matches only that one.
			if (combatCamera.type == type && (combatCamera.spawnPoint == null || combatCamera.spawnPoint == spawnPoint))
			{
				candidates.Add(combatCamera.camera);
			}
		}

		// With no match, the view either falls back to the player camera, raising its event, or
		// stays unchanged with no event.
		if (candidates.Count == 0)
		{
			if (fallbackToPlayerCamera)
			{
				ActivatePlayerCamera();
			}
			return;
		}

		Camera camera = candidates[UnityEngine.Random.Range(0, candidates.Count)];
		SetCurrentCamera(camera);
		if (camera.animation != null)
		{
			// Stop rewinds the legacy animation, so the chosen camera's move starts over even if
			// it was playing.
			camera.animation.Stop();
			camera.animation.Play();
		}

		if (ActivateRandomCameraEvent != null)
		{
			ActivateRandomCameraEvent();
		}
	}
}
