/*
 * Loads the current minigame's scene. Start reads the session's minigame type and descriptor name,
 * loads the matching descriptor asset from Resources, stores it on the current game and takes the
 * scene name from it. The scene then loads in the background with activation held back while the
 * loading screen waits for landscape. Activation is allowed only once loading has reached 0.9 and
 * the loading screen has reported ready.
 */
using System;
using UnityEngine;

public class BookToMinigameLoader : MonoBehaviour
{
	private AsyncOperation loadOperation;

	private bool readyToLoad;

	private void Start()
	{
		LWApplication instance = LWApplication.GetInstance();
		this.readyToLoad = false;
		Resources.UnloadUnusedAssets();
		GC.Collect();
		StorySchema.MinigameType type = instance.CurrentGame.CurrentMinigameSession.type;
		string descriptor = instance.CurrentGame.CurrentMinigameSession.descriptor;
		string levelName;
		// Only lockpicking and cube trials are handled; any other type throws before a load
		// starts.
		switch (type)
		{
		case StorySchema.MinigameType.Lockpicking:
		{
			UnityEngine.Object obj = Resources.Load(string.Format("Minigame/Lockpicking/{0}", descriptor));
			if (obj == null)
			{
				throw new Exception("Lockpicking trial descriptor " + descriptor + " could not be found!");
			}
			LockpickingTrialDescriptor lockpickingTrialDescriptor = obj as LockpickingTrialDescriptor;
			instance.CurrentGame.CurrentLockpickingDescriptor = lockpickingTrialDescriptor;
			levelName = lockpickingTrialDescriptor.lockpickingSceneName;
			break;
		}
		case StorySchema.MinigameType.ShiantiCube:
		{
			UnityEngine.Object obj2 = Resources.Load(string.Format("Minigame/ShantiCube/{0}", descriptor));
			if (obj2 == null)
			{
				throw new Exception("ShantiCube trial descriptor " + descriptor + " could not be found!");
			}
			ShantiCubeTrialDescriptor currentShantiCubeDescriptor = obj2 as ShantiCubeTrialDescriptor;
			instance.CurrentGame.CurrentShantiCubeDescriptor = currentShantiCubeDescriptor;
			levelName = currentShantiCubeDescriptor.sceneName;
			break;
		}
		default:
			throw new Exception(string.Format("Unsupported minigame type: {0}", type.ToString()));
		}
		this.loadOperation = Application.LoadLevelAsync(levelName);
		this.loadOperation.allowSceneActivation = false;
		LoadingScreen.Instance().WaitForLandscape(new Action(this.LoadingReady), new Action(this.ButtonPressed));
	}

	private void LoadingReady()
	{
		this.readyToLoad = true;
	}

	private void ButtonPressed()
	{
		// This is checked both from the loading screen's button callback and every frame from
		// Update. So once both conditions hold, the scene activates without a further press.
		if (!this.loadOperation.allowSceneActivation && this.loadOperation.progress >= 0.9f && this.readyToLoad)
		{
			this.loadOperation.allowSceneActivation = true;
		}
	}

	private void Update()
	{
		// Dividing by 0.9 makes held-back progress at 0.9 read as full.
		LoadingScreen.Instance().SetCompletion(Mathf.Clamp(this.loadOperation.progress / 0.9f, 0f, 1f));
		this.ButtonPressed();
	}
}
