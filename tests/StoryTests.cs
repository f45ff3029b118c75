/*
 * Reads the first chapter through the book. StartStory skips character creation through a debug
 * setting, and the helpers turn pages with double taps on the corner until a wanted button shows,
 * then press it. Branch, TakeLoot and Climb build on Press to take the chapter's choices, loot and
 * QTE. The tests check the node reached, the stored branch choices and the page text, and what a
 * reboot, a death or the chapter's end lead to.
 */
using System.Linq;
using StorySchema;
using UnityEngine;
using Xunit;

public class StoryTests
{
    // A new game whose slot skips the character creation, as the debug slots do in a development build.
    internal static void StartStory(string dataPath = null)
    {
        // Both the debug flag and the skip setting must be on before the slot is opened; finally
        // clears them even if a click fails, so later tests see neither.
        Debug.isDebugBuild = true;
        try
        {
            Play.Boot(dataPath);
            LWApplication.GetInstance().Settings.SetBool("Book/Debug/Slot1/SkipCharacterCreation", true);
            Play.Click("WriteYourStoryButton", 2f);
            Play.Click("Slot1", 0.1f);
            // The first click selects the slot and the second opens the difficulty choice; Normal
            // is picked and Save starts the story.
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
        // Looks only under the current page, unlike Play.Find, which searches the whole scene.
        Transform found = CurrentPage.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name);
        return found != null ? found.gameObject : null;
    }

    // A double tap on the page's corner, which turns it.
    internal static void TapTheCorner()
    {
        GameObject corner = Play.Find("FlipForwardCenter");
        // Two presses, each held 0.05 seconds with 0.1 seconds after it, make the double tap.
        for (int tap = 0; tap < 2; ++tap)
        {
            Assert.True(UICamera.Press(corner, true));
            Engine.Run(0.05f);
            UICamera.Press(corner, false);
            Engine.Run(0.1f);
        }
    }

    // Turns the page as the reader does, with a double tap on its corner.
    internal static void TurnPage()
    {
        TapTheCorner();
        Engine.Run(2f);
        CharacterCreationTests.DismissHints();
    }

    // Turns the pages until the current one shows that object.
    internal static GameObject Reach(string name)
    {
        // Fails the assertion after ten page turns without the object.
        for (int pages = 0; OnPage(name) == null; ++pages)
        {
            Assert.True(pages < 10, "no page shows " + name);
            TurnPage();
        }
        return OnPage(name);
    }

    // Turns the pages until the current one shows that button, then presses it.
    internal static void Press(string button)
    {
        Assert.True(UICamera.Click(Reach(button)));
        Engine.Run(2f);
        CharacterCreationTests.DismissHints();
    }

    internal static void Branch(Icon choice)
    {
        // Choose opens the branch's choices; the waits let the choice screen appear and the chosen
        // page settle.
        Press("Choose");
        Engine.Run(3f);
        CharacterCreationTests.Choose(choice);
        Engine.Run(2f);
    }

    // Opens the loot that the book shows and takes all of it.
    internal static void TakeLoot()
    {
        Press("TakeLoot");
        Play.Click("TakeAllButton", 3f);
    }

    static string PageText()
    {
        // All text boxes of the current page joined with spaces, so phrases can be found with
        // Contains.
        return string.Join(" ", CurrentPage.GetComponentsInChildren<UniTextBox>().Select(b => b.text));
    }

    internal static string CurrentNode
    {
        get { return Book.Instance.StoryReadingState.CurrentNodeId; }
    }

    static LWApplication App
    {
        get { return LWApplication.GetInstance(); }
    }

    [Fact]
    public void TheStoryReadsFromItsTitleThroughABranchToTheChosenDestinationAndRemembersTheChoice()
    {
        StartStory();
        Assert.Equal("TitlePage", CurrentPage.tag);
        Assert.Contains("Chapter 1: The Burning Sky", PageText());

        Branch(Icon.GoLeft);

        // The crossroads choice is stored with its action and destination, and the left path has
        // given the KaiLetter and the OldKey.
        DecidedStoryBranch decided = App.CurrentGame.GetBranchChoiceData("Act1Chapter1", "crossroads");
        Assert.Equal(Icon.GoLeft, decided.action);
        Assert.Equal("forest", decided.destination);
        Assert.Contains("Among the roots of an old oak", PageText());
        Assert.Equal(new[] { "KaiLetter", "OldKey" }, App.CurrentPlayerState.StoryItems.Keys.OrderBy(k => k));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AConditionOnAStoryItemPicksOneOfTwoPaths()
    {
        StartStory();
        Branch(Icon.GoRight);
        // Going right and taking the loot leads to gate_locked with a lock to pick; going left
        // leads to the courtyard, whose text has the key turning.
        TakeLoot();
        Assert.Equal("gate_locked", CurrentNode);
        Assert.NotNull(Reach("PickLock"));

        StartStory();
        Branch(Icon.GoLeft);
        Assert.Equal("courtyard", CurrentNode);
        Reach("Choose");
        Assert.Contains("The rusted key turns in the lock", PageText());
    }

    [Fact]
    public void ACombatAndALootShowTheirButtons()
    {
        StartStory();
        Branch(Icon.GoLeft);
        Branch(Icon.ActReckless);
        Assert.NotNull(Reach("Fight"));

        StartStory();
        Branch(Icon.GoLeft);
        Branch(Icon.GoLeft);
        Assert.NotNull(Reach("TakeLoot"));
    }

    // Chooses the courtyard's climb, then taps its precision QTE that long after it starts.
    static void Climb(float tapAfter)
    {
        Press("Choose");
        Engine.Run(1f);
        // The skillful choice is taken with no wait, so the QTE's icon can be checked as it
        // starts.
        CharacterCreationTests.Choose(Icon.ActSkillful, 0f);
        Assert.NotNull(Play.Find("QteRoot"));
        Assert.Equal("qte_climb", Play.Find("QteIcon").GetComponent<UIFreeSprite>().spriteName);

        // Single fails unless exactly one precision QTE is enabled; tapAfter is measured from
        // here.
        LWPrecisionQTE qte = Object.FindObjectsOfType<LWPrecisionQTE>().Single(q => q.enabled);
        Engine.Run(tapAfter);
        Assert.True(UICamera.Click(qte.gameObject));
        Engine.Run(3f);
    }

    // The climb's precision QTE, played by the reader: a tap while the ring is still wide fails it (a fall, the end of the
    // story); a tap as it reaches the button's edge succeeds (over the battlements to the end of the chapter).
    [Theory]
    [InlineData(0.3f, "fall", false)]
    [InlineData(1.7f, "chapter_end", true)]
    public void AQTEChoiceLeadsToTheNodeThatThePlayedQTEDecides(float tapAfter, string node, bool success)
    {
        StartStory();
        Branch(Icon.GoLeft);
        Climb(tapAfter);

        Assert.Equal(node, CurrentNode);
        // The courtyard branch stores whether the QTE succeeded.
        Assert.Equal(success, App.CurrentGame.GetBranchChoiceData("Act1Chapter1", "courtyard").successStatus);
        if (!success)
            Assert.NotNull(Reach("EndStory"));
    }

    [Fact]
    public void TheEndOfTheChapterOpensTheEndChapterPageWhichGoesOnToTheNextStory()
    {
        StartStory();
        Branch(Icon.GoLeft);
        Branch(Icon.GoForward);
        Assert.Equal("chapter_end", CurrentNode);

        Press("EndStory");
        // The end-of-chapter page takes time to appear and its confirm time to load Act1Chapter2,
        // hence the 20 and 30 seconds.
        Engine.Run(20f);
        EndChapterPage page = Object.FindObjectOfType<EndChapterPage>();
        Assert.True(UICamera.Click(page.confirmButton.gameObject));
        Engine.Run(30f);

        Assert.Equal("Act1Chapter2", App.CurrentStory.storyId);
        Assert.Empty(Engine.Exceptions);
    }

    // The river road and the climb, both for dexterity (4 points in all): the chapter's three crystals all go to it.
    [Fact]
    public void AChapterWhoseChoicesAllFavourOneStatGivesItAllThreeCrystals()
    {
        StartStory();
        Branch(Icon.GoRight);
        TakeLoot();
        // The gates trial is given up, yet after the book returns the story goes on to the climb.
        LockpickingTests.StartTheGatesTrial();
        Play.Click("GiveUpButton");
        Play.Click("YesButton");
        Play.WaitForTheBook();
        Engine.Run(3f);
        Climb(1.7f);
        Assert.Equal("chapter_end", CurrentNode);

        Press("EndStory");
        Engine.Run(20f);

        Assert.Equal(3, App.CurrentGame.EndChapterDexterityCrystals);
        Assert.Equal(0, App.CurrentGame.EndChapterIntelligenceCrystals);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADeathOpensTheGameOverPagesAndTheLastCheckpointReopensTheSavedNode()
    {
        StartStory();
        Branch(Icon.GoLeft);
        Branch(Icon.GoBack);
        Press("EndStory");
        Engine.Run(2f);
        Assert.Equal("BookGameOverPage", CurrentPage.tag);

        Press("GameOverButton");
        Play.Click("CheckpointButton");
        // Going back to the last checkpoint returns to the start node on the title page, with the
        // crossroads choice undone.
        Play.Click("ConfirmCheckpoint", 5f);

        Assert.Equal("start", CurrentNode);
        Assert.Equal("TitlePage", CurrentPage.tag);
        Assert.False(App.CurrentGame.IsBranchDecided("Act1Chapter1", "crossroads"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AStartedStoryIsSavedInItsSlotAndReopensAtItsPage()
    {
        string data = System.IO.Directory.CreateTempSubdirectory().FullName;
        StartStory(data);
        Branch(Icon.GoLeft);

        Play.Boot(data);
        Play.Click("WriteYourStoryButton", 2f);
        // After the reboot the slot shows the act and the chapter title, and the 20 gold of the
        // saved game.
        Assert.Equal("Act 1 - Chapter Chapter 1: The Burning Sky", Play.Find("NameLabel").GetComponent<UniTextBox>().text);
        Assert.Equal("20", Play.Find("GoldLabel").GetComponent<UniTextBox>().text);
        Play.Click("Slot1", 0.1f);
        Play.Click("Slot1", 10f);
        CharacterCreationTests.DismissHints();

        // The story reopens at courtyard, the node the left branch reached, with that choice kept.
        Assert.Equal("courtyard", CurrentNode);
        Assert.NotNull(Reach("Choose"));
        Assert.True(App.CurrentGame.IsBranchDecided("Act1Chapter1", "crossroads"));
    }
}
