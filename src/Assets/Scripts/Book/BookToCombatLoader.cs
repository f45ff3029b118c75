/*
 * Loads the combat scene in the background with activation held back, and activates it only once
 * the loading screen has called LoadingReady and the load has reached Unity's 0.9 hold point.
 * Update drives the progress bar and retries activation each frame.
 */
using System;
using UnityEngine;

public class BookToCombatLoader : MonoBehaviour
{
	private AsyncOperation loadOperation;

	private bool readyToLoad;

	private void Start()
	{
		this.readyToLoad = false;
		Resources.UnloadUnusedAssets();
		GC.Collect();
		LWCombatSession lWCombatSession = LWApplication.GetInstance().ConfigureCombatSession();
		string sceneName = lWCombatSession.sceneName;
		// Below quality level 2, the "@half" variant of the scene is used when it can be loaded.
		if (LWApplication.GetInstance().GetQualityLevel() < 2)
		{
			string halfSceneName = string.Format("{0}@half", sceneName);
			if (Application.CanStreamedLevelBeLoaded(halfSceneName))
			{
				sceneName = halfSceneName;
			}
		}
		this.loadOperation = Application.LoadLevelAsync(sceneName);
		this.loadOperation.allowSceneActivation = false;
		LoadingScreen.Instance().WaitForLandscape(new Action(this.LoadingReady), new Action(this.ButtonPressed));
	}

	private void LoadingReady()
	{
		this.readyToLoad = true;
	}

	private void ButtonPressed()
	{
		if (!this.loadOperation.allowSceneActivation && this.loadOperation.progress >= 0.9f && this.readyToLoad)
		{
			this.loadOperation.allowSceneActivation = true;
		}
	}

	private void Update()
	{
		// Progress stops at 0.9 while activation is held, so dividing by 0.9 maps that point to a
		// full bar.
		LoadingScreen.Instance().SetCompletion(Mathf.Clamp(this.loadOperation.progress / 0.9f, 0f, 1f));
		this.ButtonPressed();
	}
}
