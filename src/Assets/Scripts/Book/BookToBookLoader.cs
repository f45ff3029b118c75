/*
 * Loads the BookMain scene in the background with activation held back and reports progress to the
 * loading screen. The scene is allowed to activate once the loading screen calls back as ready.
 */
using System;
using UnityEngine;

public class BookToBookLoader : MonoBehaviour
{
	private AsyncOperation loadOperation;

	private bool readyToLoad;

	private void Start()
	{
		this.readyToLoad = false;
		Resources.UnloadUnusedAssets();
		GC.Collect();
		this.loadOperation = Application.LoadLevelAsync("BookMain");
		this.loadOperation.allowSceneActivation = false;
		LoadingScreen.Instance().ContinueWhenReady(new Action(this.LoadingReady), null);
	}

	private void LoadingReady()
	{
		this.readyToLoad = true;
	}

	private void Update()
	{
		if (this.readyToLoad)
		{
			if (!this.loadOperation.allowSceneActivation)
			{
				this.loadOperation.allowSceneActivation = true;
			}
			LoadingScreen.Instance().SetCompletion(1f);
		}
		else
		{
			// Async progress stops at 0.9 while activation is held, so it is rescaled to fill the
			// bar: 0.45 shows as 0.5.
			LoadingScreen.Instance().SetCompletion(Mathf.Clamp(this.loadOperation.progress / 0.9f, 0f, 1f));
		}
	}
}
