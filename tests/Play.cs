using System.IO;
using System.Linq;
using UnityEngine;

// Plays the game as the host does: starts it from the first scene of the build and gives it a player's input.
public static class Play
{
    // Starts the game afresh, with its saves and preferences in a new folder unless one is given.
    public static void Boot(string dataPath = null)
    {
        Engine.Reset();
        // the same chances in every run
        UnityEngine.Random.seed = 1;
        Application.persistentDataPath = dataPath ?? Directory.CreateTempSubdirectory().FullName;
        PlayerPrefs.Reload();
        LWApplication.ReloadGlobalSettings();
        LWApplication.GetInstance().ClearCurrentGame();
        LWApplication.GetInstance().FromCheatsPage = false;
        Engine.RegisterBuilders(typeof(BuildSettings).Assembly);
        Application.LoadLevel(BuildSettings.Scenes[0]);
        Engine.Run(2f);
    }

    // The first active object of that name.
    public static GameObject Find(string name)
    {
        Transform found = Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy);
        return found != null ? found.gameObject : null;
    }

    // Clicks the active button that shows that text, then lets the game run.
    public static void ClickText(string text, float seconds = 1f)
    {
        UniTextBox box = Object.FindObjectsOfType<UniTextBox>().FirstOrDefault(t => t.text == text && t.gameObject.activeInHierarchy);
        Xunit.Assert.True(box != null, "no active text " + text);
        Xunit.Assert.True(UICamera.Click(box.transform.parent.gameObject), "no camera takes the click on " + text);
        Engine.Run(seconds);
    }

    // Starts a development build afresh and launches the session of the cheats page whose button shows that text.
    public static void LaunchFromCheats(string session)
    {
        Debug.isDebugBuild = true;
        Boot();
        Click("CheatsButton", 2f);
        ClickText(session, 0f);
    }

    // Draws a finger from the active object of that name (as the main camera shows it) by delta pixels over the time given.
    public static void Swipe(string name, float dx, float dy, float seconds)
    {
        GameObject target = Find(name);
        Xunit.Assert.True(target != null, "no active object named " + name);
        Input.Swipe(UICamera.TouchPoint(target, Camera.main), new Vector2(dx, dy), seconds);
    }

    // A new item of the prototype at that resource path, stacked to the count given.
    public static LWItem Item(string path, int count = 1)
    {
        LWItem item = Resources.Load<LWItemPrototype>(path).Instantiate();
        item.StackCounter = count;
        return item;
    }

    // Drags the object of that name onto another (an item of a slot of the book), by as many pixels as the book's camera
    // shows between them, then lets the game run.
    public static void Drag(string from, string to)
    {
        Vector3 delta = Find(to).transform.position - Find(from).transform.position;
        Xunit.Assert.True(UICamera.Drag(Find(from), delta * Screen.height / (2f * BookCameraController.Instance.Size)));
        Engine.Run(1f);
    }

    // Closes the popup of that name by its back button.
    public static void Back(string popup)
    {
        Xunit.Assert.True(UICamera.Click(Find(popup).GetComponent<PopupController>().objBackButton));
        Engine.Run(2f);
    }

    // Lets the game run until it has gone back to the book's scene.
    public static void WaitForTheBook()
    {
        for (int i = 0; i < 60 && Application.loadedLevelName != "BookMain"; i++)
            Engine.Run(0.5f);
        Engine.Run(2f);
    }

    // Lets the game run until a trial launched from the cheats page has gone back to the book, which shows its main menu.
    public static void ReturnToBook()
    {
        WaitForTheBook();
        Xunit.Assert.Equal("BookMain", Application.loadedLevelName);
        Xunit.Assert.NotNull(Find("MainMenuPage"));
    }

    // Clicks the active object of that name, then lets the game run.
    public static void Click(string name, float seconds = 1f)
    {
        GameObject target = Find(name);
        Xunit.Assert.True(target != null, "no active object named " + name);
        Xunit.Assert.True(UICamera.Click(target), "no camera takes the click on " + name);
        Engine.Run(seconds);
    }
}
