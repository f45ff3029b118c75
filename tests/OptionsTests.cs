/*
 * Drives the options pages through Play's clicks and checks that each setting reaches the running
 * game. Where a setting is stored, the test checks it survives a second Play.Boot on the same data
 * folder. Menu options open from the main menu through OpenOptions, and the in-book options
 * through OpenInGameOptions after StoryTests.StartStory and a page turn or branch. Popups are
 * found by their instantiated name, which carries the (Clone) suffix. Each test ends by asserting
 * that Engine.Exceptions is empty, so anything recorded there during the run fails it.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class OptionsTests
{
    // Opens the options page from the main menu.
    static OptionsPage OpenOptions()
    {
        Play.Click("OptionsButton");
        // FindObjectOfType returns whichever OptionsPage Unity finds first, or null if the click
        // opened none; only the volume test uses the result.
        return Object.FindObjectOfType<OptionsPage>();
    }

    // Clicks an object of the popup of that name.
    static void ClickInPopup(string popup, string path, float seconds = 1f)
    {
        // A missing popup or child throws here rather than failing an assertion, since the lookup
        // result is dereferenced at once; the assertion itself fails when no UI camera accepts the
        // click.
        Assert.True(UICamera.Click(GameObject.Find(popup + "(Clone)").transform.Find(path).gameObject));
        Engine.Run(seconds);
    }

    // Opens the options of the story being read with the bookmark and the book GUI's options button.
    static void OpenInGameOptions()
    {
        InventoryTests.OpenGui("Panels/Top/OptionsRoot/Rotation/Button");
    }

    [Fact]
    public void RestartingTheChapterAndQuittingToTheMenuFromTheBookAskFirst()
    {
        StoryTests.StartStory();
        StoryTests.Branch(StorySchema.Icon.GoLeft);
        OpenInGameOptions();
        Play.Click("RestartButton");
        // Declining the restart must leave the reader on the node the left branch reached,
        // courtyard.
        Play.Click("NoButton");
        Assert.Equal("courtyard", StoryTests.CurrentNode);

        Play.Click("RestartButton");
        // Confirming reloads the chapter, so the 15 seconds let it reach its first node, start,
        // before the check.
        Play.Click("YesButton", 15f);
        Assert.Equal("start", StoryTests.CurrentNode);

        StoryTests.TurnPage();
        OpenInGameOptions();
        // Quitting to the menu also asks first; Yes leads back to the main menu page.
        Play.Click("ExitButton");
        Play.Click("YesButton", 15f);
        Assert.NotNull(Play.Find("MainMenuPage"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void VolumesAndTheDamageDisplayReachTheGameAndAreKeptAcrossARestart()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        Play.Boot(data);
        OpenOptions();

        // The music slider is dragged 30 pixels left and the sound effects slider 50, and each
        // channel is then expected to read 0.5.
        UICamera.Drag(Play.Find("MusicVolume"), new Vector2(-30f, 0f));
        UICamera.Drag(Play.Find("SfxVolume"), new Vector2(-50f, 0f));
        Play.Click("HideDamageButton");
        Assert.Equal(0.5f, AudioManager.instance.GetChannelVolume(AudioManager.ChannelType.Music), 3);
        Assert.Equal(0.5f, AudioManager.instance.GetChannelVolume(AudioManager.ChannelType.GUI), 3);
        Assert.False(LWApplication.GetInstance().UserPrefs.GetBool("Options/ShowDamageInCombat", true));
        // The second Boot reuses data, so the values read after it come from what this run stored
        // in that folder.
        Play.Click("WriteYourStoryButton");

        Play.Boot(data);
        Assert.Equal(0.5f, AudioManager.instance.GetChannelVolume(AudioManager.ChannelType.Music), 3);
        Assert.Equal(0.5f, AudioManager.instance.GetChannelVolume(AudioManager.ChannelType.SFX), 3);
        // The slider itself, not only the audio channel, must start at the stored 0.5 after the
        // restart.
        Assert.Equal(0.5f, OpenOptions().musicVolume.GetAmount(), 3);
        Assert.False(LWApplication.GetInstance().UserPrefs.GetBool("Options/ShowDamageInCombat", true));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBookFontCyclesAndIsKeptInThePreferences()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        Play.Boot(data);
        OpenOptions();
        // The font popup opens on Garamond; in this cycle Verdana comes before it and Baskerville
        // after it.
        Play.Click("FontButton");
        Assert.Equal("Garamond", Play.Find("FontName").GetComponent<UniTextBox>().text);

        ClickInPopup("ChangeFontPopup", "Contents/PreviousFontButton");
        Assert.Equal("Verdana", Play.Find("FontName").GetComponent<UniTextBox>().text);
        // Two steps forward from Verdana: back to Garamond, then on to Baskerville, which Save
        // stores.
        ClickInPopup("ChangeFontPopup", "Contents/NextFontButton");
        ClickInPopup("ChangeFontPopup", "Contents/NextFontButton");
        ClickInPopup("ChangeFontPopup", "Contents/SaveButton");

        Play.Boot(data);
        // Read after a fresh Boot on the same folder, so the preference must have been written
        // into data.
        Assert.Equal("Baskerville", LWApplication.GetInstance().UserPrefs.GetString("Options/BookFont"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ALanguageChangeReloadsTheBookWithTheStringsOfThatLanguageOrEnglish()
    {
        Play.Boot();
        OpenOptions();

        Play.Click("LanguageButton");
        Play.Click("FrenchButton");
        // Saving the language reloads the book scene, hence the 14 seconds and the BookMain check.
        Play.Click("SaveButton", 14f);
        Assert.Equal("BookMain", Engine.LoadedLevel);
        // French has its own strings, so both the book title and the button label change.
        Assert.Equal("Loup Solitaire de Joe Dever", Play.Find("Title").GetComponent<UniTextBox>().text);
        Assert.Equal("Langue", Play.Find("LanguageButton").GetComponentInChildren<UILabel>().text);

        Play.Click("LanguageButton");
        Play.Click("ItalianButton");
        Play.Click("SaveButton", 14f);
        // Italian is taken as the language, yet the title and label come out in English, the
        // fallback.
        Assert.Equal(SystemLanguage.Italian, LWApplication.GetInstance().SystemLanguage);
        Assert.Equal("Joe Dever's Lone Wolf", Play.Find("Title").GetComponent<UniTextBox>().text);
        Assert.Equal("Language", Play.Find("LanguageButton").GetComponentInChildren<UILabel>().text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ARebindChangesTheKeyThatTheGameReads()
    {
        Play.Boot();
        OpenOptions();
        Play.Click("ControlsButton");

        // Clicking the QTE_Action row makes it wait for a key; Q is pressed and the 0.1 seconds
        // let the row take it.
        Play.Click("QTE_Action");
        Input.PressKey(KeyCode.Q);
        Engine.Run(0.1f);

        Assert.Equal("Q", Play.Find("QTE_Action").transform.Find("KeyCodeName").GetComponent<UniTextBox>().text);
        // Q now reads as QTE Action down, and after the frame passes Space, the former key, no
        // longer does.
        Input.PressKey(KeyCode.Q);
        Assert.True(KeyBindingManager.Instance.GetVirtualKeyDown("QTE", "Action"));
        Engine.Run(0.1f);
        Input.PressKey(KeyCode.Space);
        Assert.False(KeyBindingManager.Instance.GetVirtualKeyDown("QTE", "Action"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AKeyNotAllowedIsRefusedABoundKeySwapsAndResetRestoresTheDefaults()
    {
        Play.Boot();
        OpenOptions();
        Play.Click("ControlsButton");
        KeyBindingManager keys = KeyBindingManager.Instance;

        Play.Click("QTE_Action");
        // F1 is refused: the invalid-key frame shows and the binding keeps its default, Space.
        Input.PressKey(KeyCode.F1);
        Engine.Run(0.1f);
        Assert.NotNull(Play.Find("InvalidKeyFrame"));
        Assert.Equal(KeyCode.Space, keys.GetKeyCode("QTE", "Action"));

        // UpArrow already belongs to QTE Up, so taking it swaps: Action gets UpArrow, Up gets
        // Space, and the frame closes.
        Input.PressKey(KeyCode.UpArrow);
        Engine.Run(0.1f);
        Assert.Null(Play.Find("InvalidKeyFrame"));
        Assert.Equal(KeyCode.UpArrow, keys.GetKeyCode("QTE", "Action"));
        Assert.Equal(KeyCode.Space, keys.GetKeyCode("QTE", "Up"));

        // Reset puts both back to Space and UpArrow, and the Up row's label follows.
        Play.Click("ResetButton");
        Assert.Equal(KeyCode.Space, keys.GetKeyCode("QTE", "Action"));
        Assert.Equal(KeyCode.UpArrow, keys.GetKeyCode("QTE", "Up"));
        Assert.Equal("UpArrow", Play.Find("QTE_Up").transform.Find("KeyCodeName").GetComponent<UniTextBox>().text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheHintsPageThroughTheTutorialsAndTheirToggleTurnsTutorialsOff()
    {
        StoryTests.StartStory();
        StoryTests.TurnPage();
        OpenInGameOptions();
        Play.Click("HelpButton");
        UniTextBox pageLabel = Play.Find("PageLabel").GetComponent<UniTextBox>();
        Assert.Equal("1/9", pageLabel.text);

        Play.Click("NextButton");
        Assert.Equal("2/9", pageLabel.text);
        Assert.NotNull(Play.Find("Page2"));
        // From 2/9 one step back gives 1/9, and a second step wraps round to 9/9.
        Play.Click("PrevButton");
        Play.Click("PrevButton");
        Assert.Equal("9/9", pageLabel.text);

        // Skip turns tutorials off in the current game, and after Back the world map no longer
        // asks for its tutorial popup.
        Play.Click("SkipButton");
        Assert.False(LWApplication.GetInstance().CurrentGame.ShowTutorialsBook);
        Play.Click("BackButton");
        Assert.False(BookstandFsm.Instance.ShowTutorialPopup("BookWorldMap"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheDifficultyOfTheCurrentGameChangesFromTheInGameOptions()
    {
        StoryTests.StartStory();
        StoryTests.TurnPage();
        OpenInGameOptions();
        Assert.NotNull(Play.Find("CurrentStoryOnly"));

        Play.Click("DifficultyButton");
        Play.Click("HardButton");
        Play.Click("SaveButton");

        // The current game takes Hard at once; after a second of running, the save of slot 0 read
        // back from its file holds Hard too.
        Assert.Equal(GameState.DifficultyLevel.Hard, LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel);
        Engine.Run(1f);
        GameState saved = LWApplication.DeserializeFromJSONFile<GameState>(LWApplication.GetInstance().GetSlotInfo(0).FullPathName, true);
        Assert.Equal(GameState.DifficultyLevel.Hard, saved.CurrentDifficultyLevel);
        Assert.Empty(Engine.Exceptions);
    }
}
