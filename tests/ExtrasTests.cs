/*
 * Drives the game's Extras menu end to end through the Play, UICamera and Engine helpers. Each
 * test boots the game, opens one section, then asserts on what the UI shows or what the game
 * stores. The helpers find on-screen objects by their text: EntryButton finds a codex button by
 * the label it shows, Shows searches visible text boxes for a substring, and
 * CreditsAchievementUnlocked reads the unlocked-achievements preference. Two tests use a fresh
 * temporary data folder, so a second boot can read back what the first one saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ExtrasTests
{
    const string CreditsAchievement = "com.melvifen.lonewolf.achievement.011";

    /// <summary>
    /// Boots with the given data folder (null passes straight to Play.Boot), then clicks into the
    /// named Extras section. The Extras button gets two seconds of game time for its transition
    /// before the section click.
    /// </summary>
    static void OpenExtras(string section, string dataPath = null)
    {
        Play.Boot(dataPath);
        Play.Click("ExtrasButton", 2f);
        Play.Click(section);
    }

    static CodexEntryButton EntryButton(string label)
    {
        // Single throws if no active button, or more than one, has an enabled text with this
        // label, so a label shown twice fails the test instead of picking one.
        return Object.FindObjectsOfType<CodexEntryButton>().Single(b => b.gameObject.activeInHierarchy && b.GetComponentsInChildren<UniTextBox>().Any(t => t.enabled && t.text == label));
    }

    static bool Shows(string text)
    {
        return Object.FindObjectsOfType<UniTextBox>().Any(t => t.enabled && t.gameObject.activeInHierarchy && t.text.Contains(text));
    }

    static bool CreditsAchievementUnlocked()
    {
        // The unlocked achievements are read as one string and searched for the id, so this is a
        // substring check. A missing key yields an empty string, which gives false.
        return LWApplication.GetInstance().UserPrefs.GetString("Achievements/Unlocked", string.Empty).Contains(CreditsAchievement);
    }

    [Fact]
    public void AnUnlockedCodexEntryShowsItsTextAndALockedOneDoesNot()
    {
        OpenExtras("CodexButton");
        Play.Click("CategoryHistoryAndCulture");
        Assert.Equal("History and culture", Play.Find("CategoryTitle").GetComponent<UniTextBox>().text);
        Assert.True(UICamera.Click(EntryButton("Border Rangers").gameObject));
        Engine.Run(1f);

        Assert.Equal("Border Rangers", Play.Find("EntryTitle").GetComponent<UniTextBox>().text);
        Assert.True(Shows("The Border Rangers patrol the frontiers of Sommerlund."));

        Play.Click("BackButton");
        Play.Click("BackButton");
        Play.Click("CategoryMonstersAndCreatures");
        // Once the category is switched, only one entry button is active, as Single requires. Its
        // null Entry is what marks the entry as locked.
        CodexEntryButton giaks = Object.FindObjectsOfType<CodexEntryButton>().Single(b => b.gameObject.activeInHierarchy);
        Assert.Null(giaks.Entry);
        Assert.True(giaks.lockedLabel.enabled);
        Assert.False(giaks.label.enabled);
        UICamera.Click(giaks.gameObject);
        Engine.Run(1f);

        // Clicking the locked entry must open no entry page and show none of its text.
        Assert.Null(Play.Find("EntryTitle"));
        Assert.False(Shows("Giaks are small"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBiographyShowsItsText()
    {
        OpenExtras("SoltanexButton");

        Assert.True(Shows("Joe Dever (1956-2016) was an English writer"));
    }

    // The achievement is kept in the global settings that the game saves as it leaves (Exit), and found after a restart.
    [Fact]
    public void TheCreditsScrollOnAfterTheReaderDragsThemAndTheirEndUnlocksTheirAchievementKeptAfterExit()
    {
        // A fresh temporary folder keeps this test's saved settings apart from other tests. The
        // same path is passed to the second boot below.
        string data = System.IO.Directory.CreateTempSubdirectory().FullName;
        OpenExtras("CreditsButton", data);
        AutoScrollItemList list = Play.Find("CreditsPage").GetComponentInChildren<AutoScrollItemList>();
        UICamera.Drag(list.gameObject, new Vector2(0f, 400f));
        Engine.Run(1f);

        // A 400-pixel drag leaves the list half way, checked to two decimals. The end has not been
        // reached yet, so the achievement is still locked.
        Assert.Equal(0.5f, list.GetSliderPosition(), 2);
        Assert.False(CreditsAchievementUnlocked());

        // Six more seconds let the auto scroll carry the list to its end at 1, and reaching the
        // end unlocks the achievement.
        Engine.Run(6f);

        Assert.Equal(1f, list.GetSliderPosition());
        Assert.True(CreditsAchievementUnlocked());

        Play.Click("ExitButton");
        Assert.True(Application.isQuitting);
        // Booting again on the same folder must find the achievement that was saved as the game
        // quit.
        Play.Boot(data);
        Assert.True(CreditsAchievementUnlocked());
    }

    // The intro that a new game plays is the Prologue.
    [Fact]
    public void TheIntroOfANewGameUnlocksThePrologueWhichPlaysAgainAndAnUnseenMovieStaysLocked()
    {
        string data = System.IO.Directory.CreateTempSubdirectory().FullName;
        CharacterCreationTests.NewGame(data);
        CharacterCreationTests.ChooseEverything();
        Play.Click("YesButton", 30f);
        Play.Boot(data);
        Play.Click("ExtrasButton", 2f);
        Play.Click("MoviesButton");

        Assert.Equal("Prologue", Play.Find("Movie1").GetComponent<ExtrasMovieEntryButton>().label.text);
        // UICamera.Click returns false when nothing takes the click, so the unseen second movie
        // cannot be clicked.
        Assert.False(UICamera.Click(Play.Find("Movie2")));

        // Clearing the record first means only the movie played by this click is listed.
        Handheld.PlayedMovies.Clear();
        Play.Click("Movie1", 20f);

        Assert.Equal(new[] { "Android/mv_intro.mp4" }, Handheld.PlayedMovies);
        // After playback the loading screen's input mask must be disabled again.
        Assert.False(LoadingScreen.Instance().inputMask.enabled);
        Assert.Empty(Engine.Exceptions);
    }
}
