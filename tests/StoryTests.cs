using System.Linq;
using StorySchema;
using UnityEngine;
using Xunit;

public class StoryTests
{
    // A new game whose slot skips the character creation, as the debug slots do in a development build.
    static void StartStory(string dataPath = null)
    {
        Debug.isDebugBuild = true;
        try
        {
            Play.Boot(dataPath);
            LWApplication.GetInstance().Settings.SetBool("Book/Debug/Slot1/SkipCharacterCreation", true);
            Play.Click("WriteYourStoryButton", 2f);
            Play.Click("Slot1", 0.1f);
            Play.Click("Slot1", 1f);
            Play.Click("NormalButton", 0.1f);
            Play.Click("SaveButton", 8f);
        }
        finally
        {
            Debug.isDebugBuild = false;
            LWApplication.GetInstance().Settings.SetBool("Book/Debug/Slot1/SkipCharacterCreation", false);
        }
        CharacterCreationTests.DismissHints();
    }

    static Transform CurrentPage
    {
        get { return Book.Instance.DynamicPageManager.CurrentPage; }
    }

    static GameObject OnPage(string name)
    {
        Transform found = CurrentPage.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name);
        return found != null ? found.gameObject : null;
    }

    // Turns the page as the reader does, with a double tap on its corner.
    static void TurnPage()
    {
        GameObject corner = Play.Find("FlipForwardCenter");
        for (int tap = 0; tap < 2; ++tap)
        {
            Assert.True(UICamera.Press(corner, true));
            Engine.Run(0.05f);
            UICamera.Press(corner, false);
            Engine.Run(0.1f);
        }
        Engine.Run(2f);
        CharacterCreationTests.DismissHints();
    }

    // Turns the pages until the current one shows that button, then presses it.
    static void Press(string button)
    {
        for (int pages = 0; OnPage(button) == null; ++pages)
        {
            Assert.True(pages < 10, "no page shows " + button);
            TurnPage();
        }
        Assert.True(UICamera.Click(OnPage(button)));
        Engine.Run(2f);
        CharacterCreationTests.DismissHints();
    }

    static void Branch(Icon choice)
    {
        Press("Choose");
        for (int i = 0; i < 6; i++) { System.Console.WriteLine("anim " + BookCameraController.Instance.IsAnimating + " state " + BookstandFsm.Instance.GetCurrentState() + " paused " + TimeManager.Instance.GetUnpausedDeltaTime()); Engine.Run(0.5f); }
        CharacterCreationTests.Choose(choice);
        Engine.Run(2f);
    }

    static string PageText()
    {
        return string.Join(" ", CurrentPage.GetComponentsInChildren<UniTextBox>().Select(b => b.text));
    }

    static string CurrentNode
    {
        get { return Book.Instance.StoryReadingState.CurrentNodeId; }
    }

    [Fact]
    public void Walk()
    {
        StartStory();
        Branch(Icon.GoLeft);
        Press("Choose");
        Engine.Run(1f);
        CircularMenuOption option = Object.FindObjectsOfType<CircularMenuOption>().First(o => o.OptionType.type == Icon.ActSkillful && o.gameObject.activeInHierarchy);
        UICamera.Click(option.gameObject); Engine.Run(0.5f);
        Play.Click("CircularConfirmButton", 1f);
        System.Console.WriteLine("qte root " + (Play.Find("QteRoot") != null) + " icon " + Play.Find("QteIcon")?.GetComponent<UIFreeSprite>().spriteName);
        Object.FindObjectOfType<ScrollChoicePage>().SendMessage("OnBookQTEResult", 0.8f);
        Engine.Run(3f);
        System.Console.WriteLine("node " + CurrentNode + " text " + PageText());
        foreach (var e in Engine.Exceptions) System.Console.WriteLine(e);
    }
}
