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
        System.Console.WriteLine("node " + CurrentNode + " text " + PageText());
        Branch(Icon.GoForward);
        System.Console.WriteLine("node " + CurrentNode + " text " + PageText());
        Press("EndStory");
        Engine.Run(5f);
        foreach (var e in Engine.Exceptions) System.Console.WriteLine(e);
        System.Console.WriteLine("endchapter " + (Play.Find("EndChapterPage") != null));
    }
}
