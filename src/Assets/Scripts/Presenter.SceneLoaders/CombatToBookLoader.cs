using System;
using UnityEngine;

public class CombatToBookLoader : MonoBehaviour
{
    private AsyncOperation loadOperation;
    private bool readyToLoad;

    private void Start()
    {
        readyToLoad = false;

        GC.Collect();
        Resources.UnloadUnusedAssets();
        GC.Collect();

        LWApplication instance = LWApplication.GetInstance();

        if (instance.CurrentGame != null)
        {
            instance.CurrentGame.GameRestartCounter = 0;
        }

        // Load the book scene
        loadOperation = Application.LoadLevelAsync(instance.Settings.GetString("Book/MainScene", string.Empty));
        loadOperation.allowSceneActivation = false;

        // Make sure that the backend scenes and the loading screen are loaded before we start animating.
        LoadingScreen.Instance().ContinueWhenReady(LoadingReady, null);
    }

    // called on the main thread once backend and loading screen scenes are ready
    private void LoadingReady()
    {
        readyToLoad = true;

        // Unload unused assets that may still be hanging around memory
        GC.Collect();
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private void ButtonPressed()
    {
        if (!loadOperation.allowSceneActivation && loadOperation.progress >= 0.9f && readyToLoad)
        {
            loadOperation.allowSceneActivation = true;
        }
    }

    private void Update()
    {
        LoadingScreen.Instance().SetCompletion(Mathf.Clamp(loadOperation.progress / 0.9f, 0, 1));
        ButtonPressed();
    }
}
