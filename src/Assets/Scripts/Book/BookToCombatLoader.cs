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
		string text = lWCombatSession.sceneName;
		if (LWApplication.GetInstance().GetQualityLevel() < 2)
		{
			string text2 = string.Format("{0}@half", text);
			if (Application.CanStreamedLevelBeLoaded(text2))
			{
				text = text2;
			}
		}
		this.loadOperation = Application.LoadLevelAsync(text);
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
		LoadingScreen.Instance().SetCompletion(Mathf.Clamp(this.loadOperation.progress / 0.9f, 0f, 1f));
		this.ButtonPressed();
	}
}
