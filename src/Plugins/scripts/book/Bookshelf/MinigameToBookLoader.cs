/*
 * Loads the main book scene in the background after freeing unused assets, holding activation
 * until the load reaches 0.9 and the loading screen reports ready.
 */
using UnityEngine;

public class MinigameToBookLoader : MonoBehaviour
{
    AsyncOperation loadOperation;
    bool readyToLoad;

    // Use this for initialization
    void Start()
    {
        readyToLoad = false;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        LWApplication app = LWApplication.GetInstance();
        if (app.CurrentGame != null) {
            app.CurrentGame.GameRestartCounter = 0;
        }

        loadOperation = Application.LoadLevelAsync(app.Settings.GetString("Book/MainScene", string.Empty));
        loadOperation.allowSceneActivation = false;

        LoadingScreen.Instance().ContinueWhenReady(LoadingReady);
    }

    void LoadingReady()
    {
        readyToLoad = true;
    }

    /// <summary>
    /// Runs every frame from Update; Unity pauses an async load at 0.9 while activation is held, so
    /// 0.9 counts as loaded.
    /// </summary>
    void ButtonPressed()
    {
        if (!loadOperation.allowSceneActivation && loadOperation.progress >= 0.9f && readyToLoad)
        {
            loadOperation.allowSceneActivation = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Scales progress so 0.9 shows as full: 0.45 becomes 0.5.
        LoadingScreen.Instance().SetCompletion(Mathf.Clamp(loadOperation.progress / 0.9f, 0f, 1f));

        ButtonPressed();
    }
}
