/*
 * Drives the options page of the scroll. It shows music and sound volumes, the damage display
 * choice and a font preview, and it opens popups for language, font, difficulty, controls, hints,
 * restart, checkpoint and exit. InitializePage snapshots the stored preferences into oldPrefs,
 * picks the main-menu or in-story controls, and pushes the snapshot into the widgets. Each widget
 * change writes straight to the preferences and sets oldPrefs.isFlagged when the new value differs
 * from the snapshot. A press on the input bypass asks for confirmation: yes takes a new snapshot,
 * no writes the old one back, and either way focus returns to the book.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// A page for controlling the general options and the options of the current story.
/// </summary>
public class OptionsPage : ScrollPage
{
    /// <summary>
    /// Represents the data transfered from the outside world to initialize the page.
    /// </summary>
    public class InputData
    {
        // Set by the outside world when the page is opened from the main menu
        public bool fromMainMenu;
    }

    /// <summary>
    /// Represents a caching structure for the options recorded in this page.
    /// </summary>
	private struct PrefsCache
	{
        /// <summary>
        /// Set by the change handlers when a value differs from the snapshot; both Snapshot and
        /// Apply clear it.
        /// </summary>
        public bool isFlagged;
        public string bookFont;
        /// <summary>
        /// Font chosen while a story is open. It is stored apart from bookFont, and when it is not
        /// empty it is previewed instead of bookFont outside the main menu.
        /// </summary>
        public string bookFontDelayed;
        public float musicVolume;
        public float sfxVolume;
        public bool showBlood;
        public bool showDamage;
	    
	    /// <summary>
	    /// Reads the current stored values. The defaults are 0.8 for music, 1 for sound, and empty
	    /// strings for both fonts.
	    /// </summary>
	    public void Snapshot()
	    {
            var userMenuPrefs = LWApplication.GetInstance().UserPrefs;
            showBlood = userMenuPrefs.GetBool("Options/ShowBlood", false);
            showDamage = userMenuPrefs.GetBool("Options/ShowDamageInCombat", false);
            bookFont = userMenuPrefs.GetString("Options/BookFont", string.Empty);
            bookFontDelayed = userMenuPrefs.GetString("Options/BookFontDelayed", string.Empty);
            var localUserPrefs = LWApplication.GetInstance().LocalUserPrefs;
            musicVolume = localUserPrefs.GetFloat("Options/MusicVolume", 0.8f);
            sfxVolume = localUserPrefs.GetFloat("Options/SfxVolume", 1f);
            isFlagged = false;
        }
        /// <summary>
        /// Writes every cached value back and pushes the volumes to AudioManager, so a rejected
        /// volume change is also heard again; sfxVolume fills both of the last two arguments.
        /// </summary>
        public void Apply()
        {
            var app = LWApplication.GetInstance();
            var userMenuPrefs = app.UserPrefs;
            userMenuPrefs.SetBool("Options/ShowBlood", showBlood);
            userMenuPrefs.SetBool("Options/ShowDamageInCombat", showDamage);
            userMenuPrefs.SetString("Options/BookFont", bookFont);
            userMenuPrefs.SetString("Options/BookFontDelayed", bookFontDelayed);
            var localUserPrefs = LWApplication.GetInstance().LocalUserPrefs;
            // Update the local prefs, along with the
            // current audio volumes
            localUserPrefs.SetFloat("Options/MusicVolume", musicVolume);
            localUserPrefs.SetFloat("Options/SfxVolume", sfxVolume);
            AudioManager.instance.UpdateAudioVolumes(musicVolume, sfxVolume, sfxVolume);
            // Finally remember that we have applied the new settings
            isFlagged = false;
        }
	}
    
    public GameObject menuOnlyRoot;
    public GameObject currentStoryOnlyRoot;
    public UniTextBox testFontBox;
    public GameObject nextFontButton;
    public GameObject previousFontButton;
    public GameObject inputBypass;
    public TwoTextureSlider musicVolume;
    public TwoTextureSlider sfxVolume;
    public OptionButton showDamage;
    public OptionButton hideDamage;
    public OptionsPageConfirmButton confirmButton;
    public OptionButton checkpointButton;
    public OptionButton exitButton;
    public OptionButton helpButton;
    public OptionButton restartButton;
    public OptionButton languageButton;
    public OptionButton fontButton;
    public OptionButton difficultyButton;
    public OptionButton controlsButton;

    /// <summary>
    /// Names of the font assets in the preview box's style, in style order; the font arrows step
    /// through this list by index.
    /// </summary>
    private List<string> allowedFonts;

    private Action<object> outputDelegate;

    private InputData inputData;
    private List<string> helpHints;
    /// <summary>
    /// Baseline taken on open and again on a confirmed yes; a no restores it. Because it is a
    /// struct, the handlers update this field directly.
    /// </summary>
    private PrefsCache oldPrefs;

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.Options;
    }
    
    public override void InitializePage(object inputData, Action<object> outputDelegate)
    {
        // The input is cast with as and then read without a null check, so callers must pass an
        // InputData.
        this.inputData = inputData as InputData;
        this.outputDelegate = outputDelegate;
        
        oldPrefs = new PrefsCache();
        oldPrefs.Snapshot();
        
        // Exactly one of the two roots is shown: the main-menu controls or the in-story controls.
        menuOnlyRoot.SetActive(this.inputData.fromMainMenu);
        currentStoryOnlyRoot.SetActive(!this.inputData.fromMainMenu);
        inputBypass.SetActive(false);

        allowedFonts = new List<string>();
        // Rebuilt on every open from the preview box's style descriptions.
        foreach (var desc in testFontBox.style.descriptions)
        {
            allowedFonts.Add(desc.FontAsset.name);
        }

        // Runs after inputData is stored, because SyncGUIToData reads fromMainMenu to choose which
        // font to preview.
        SyncGUIToData(oldPrefs);
        
        FlurryLogBeginEvent();
    }
    
    public override void FinalizePage()
    {
        // The story buttons are released only when the in-story root was shown.
        if (currentStoryOnlyRoot.activeSelf)
        {
            OnResetStoryOptions();
        }
    	
    	// Store any change to the common settings between books
    	var app = LWApplication.GetInstance();
    	// Saves the common settings even without a confirmation, since every widget change was
    	// already written to the preferences.
    	app.SerializeGlobalSettings();

        FlurryLogEndEvent();
    }

    public override bool CanBeRestored()
    {
        return false;
    }

    public override void FocusGained()
    {
        FlurryLogBeginEvent();
    }

    public override void FocusLost()
    {
        // Ends the timed event, calls the opener back with null, then brings back the scroll's
        // previous content, in that order.
        FlurryLogEndEvent();
        if (outputDelegate != null)
        {
            outputDelegate(null);
        }
        Scroll.Instance.RestorePreviousContent();
    }

    /// <summary>
    /// Wires the handlers once. Both font arrows share one handler, as do the two damage buttons;
    /// each handler tells its buttons apart by sender.
    /// </summary>
    protected void Awake()
    {
        base.Awake();
        
        UIEventListener listener;
        listener = UIEventListener.Get(nextFontButton);
        listener.onClick = OnBookFontChanged;
        listener = UIEventListener.Get(previousFontButton);
        listener.onClick = OnBookFontChanged;
        // Input collection
        listener = UIEventListener.Get(inputBypass);
        listener.onPress = OnInputBypassPressed;
        // Value changed events in the options menu
        musicVolume.OnValueChangedDelegate = OnMusicVolumeChanged;
        sfxVolume.OnValueChangedDelegate = OnSfxVolumeChanged;
        sfxVolume.OnPressDelegate = OnSfxVolumePressed;
        showDamage.OnClickDelegate = OnShowDamageChanged;
        hideDamage.OnClickDelegate = OnShowDamageChanged;
        checkpointButton.OnClickDelegate = OnCheckpointButtonClicked;
        exitButton.OnClickDelegate = OnExitButtonClicked;
        helpButton.OnClickDelegate = OnHelpButtonClicked;
        restartButton.OnClickDelegate = OnRestartButtonClicked;
        languageButton.OnClickDelegate = OnChangeLanguageButtonClicked;
        fontButton.OnClickDelegate = OnChangeFontButtonClicked;
        difficultyButton.OnClickDelegate = OnDifficultyButtonClicked;
        controlsButton.OnClickDelegate = OnControlsButtonClicked;
    }

    protected void Update()
    {
        base.Update();
    }

    private void SyncGUIToData(PrefsCache data)
    {
        musicVolume.SetAmount(data.musicVolume);
        sfxVolume.SetAmount(data.sfxVolume);
        SetShowDamage(data.showDamage);

        // Outside the main menu, a pending delayed font wins, so the preview shows the font chosen
        // in this story. From the main menu, the plain font is shown.
        if (inputData.fromMainMenu || String.IsNullOrEmpty(data.bookFontDelayed))
        {
            SetBookFont(data.bookFont);
        }
        else
        {
            SetBookFont(data.bookFontDelayed);
        }
    }

    private void SetBookFont(string fontName)
    {
        // The preview text stays fixed; only the font applied by FormatText changes.
        testFontBox.text = "Lone Wolf";
        testFontBox.FormatText(fontName, false);
    }

    private void SetShowDamage(bool show)
    {
        if (show)
        {
            showDamage.ForceSelected(true);
        }
        else
        {
            hideDamage.ForceSelected(true);
        }
    }

    // Value changed events
    private void OnBookFontChanged(GameObject sender)
    {
        var prefs = LWApplication.GetInstance().UserPrefs;
        int oldSelection;
        // Finds the current index using the same key that SyncGUIToData used for the preview; a
        // name missing from allowedFonts gives -1.
        if (inputData.fromMainMenu || String.IsNullOrEmpty(prefs.GetString("Options/BookFontDelayed", string.Empty)))
        {
            oldSelection = allowedFonts.IndexOf(prefs.GetString("Options/BookFont", string.Empty));
        }
        else
        {
            oldSelection = allowedFonts.IndexOf(prefs.GetString("Options/BookFontDelayed", string.Empty));
        }

        if (sender == nextFontButton)
        {
            ++oldSelection;
        }
        else
        {
            --oldSelection;
        }

        // Wraps at both ends. With three fonts, next from index 2 gives 0 and previous from 0
        // gives 2. An unknown font (-1) gives 0 on next, and on previous -2 becomes 2.
        if (oldSelection >= allowedFonts.Count)
        {
            oldSelection = 0;
        }
        else if (oldSelection <0)
        {
            oldSelection = allowedFonts.Count - 1;
        }

        // From the main menu the choice goes to BookFont. Inside a story it goes to
        // BookFontDelayed, and BookFont is left unchanged.
        if (inputData.fromMainMenu)
        {
            prefs.SetString("Options/BookFont", allowedFonts[oldSelection]);
        }
        else 
        {
            prefs.SetString("Options/BookFontDelayed", allowedFonts[oldSelection]);
        }

        var newFont = allowedFonts[oldSelection];
        SetBookFont(newFont);
        // Compares with the snapshot's bookFont even when the delayed key was written. Once set,
        // the flag stays set until Snapshot or Apply.
        oldPrefs.isFlagged = oldPrefs.isFlagged || newFont != oldPrefs.bookFont;
    }
    
    private void OnMusicVolumeChanged(GameObject sender, float value)
    {
        var prefs = LWApplication.GetInstance().LocalUserPrefs;
        // The volume is applied live and stored at once; the snapshot is what a no falls back to.
        AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.Music, value);
        prefs.SetFloat("Options/MusicVolume", value);
        oldPrefs.isFlagged = oldPrefs.isFlagged || value != oldPrefs.musicVolume;
    }

    private void OnSfxVolumeChanged(GameObject sender, float value)
    {
        var prefs = LWApplication.GetInstance().LocalUserPrefs;
        // One slider drives both the SFX and the GUI channels.
        AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.SFX, value);
        AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.GUI, value);
        prefs.SetFloat("Options/SfxVolume", value);
        oldPrefs.isFlagged = oldPrefs.isFlagged || value != oldPrefs.sfxVolume;
    }

    private void OnSfxVolumePressed(GameObject sender, bool pressed)
    {
        if (!pressed)
        {
            // Gives an audio feedback to the user the sound has been applyied and can be heard
            AudioManager.instance.PlaySound("sfx_paper_switch");
        }
    }
    
    private void OnShowDamageChanged(GameObject sender)
    {
        var prefs = LWApplication.GetInstance().UserPrefs;
        // True when the show button sent the click, false for the hide button.
        bool showDamage = sender == ((Component)this.showDamage).gameObject;
        prefs.SetBool("Options/ShowDamageInCombat", showDamage);
        oldPrefs.isFlagged = oldPrefs.isFlagged || !(oldPrefs.showDamage == showDamage);
    }
    
    private void OnConfirmButtonClicked()
    {
        // Called from OnInputBypassPressed. Yes keeps the stored changes as the new baseline; no
        // restores the snapshot.
        var body = GUILocalization.Instance.Localize("OPTIONS_CONFIRM_CHANGES", "Do you want to confirm the changes? Changes to the font will be applied upon loading a game from the Main Menu.");
        BookstandFsm.Instance.ShowSimplePopup(
            PopupType.YesNoPopup,
            string.Empty,
            body,
            new Action(OnConfirmYes),
            new Action(OnConfirmNo));
    }
    
    private void OnConfirmYes()
    {
        // Takes the current stored values as the new baseline, which also clears isFlagged.
        oldPrefs.Snapshot();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
    }
    
    private void OnConfirmNo()
    {
        // Writes the baseline back over the fonts, damage choice and volumes that the widgets
        // stored.
        oldPrefs.Apply();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
    }

    private void OnCheckpointButtonClicked(GameObject sender)
    {
        var body = GUILocalization.Instance.Localize(
            "OPTIONS_RESTART_FROM_CHECKPOINT",
            "Do you really want to restart your story from the last saved checkpoint?");
            // Yes restarts from the checkpoint; both remaining callbacks only release the story
            // buttons.
            BookstandFsm.Instance.ShowSimplePopup(
                PopupType.YesNoPopup,
                string.Empty,
                body,
                OnCheckpointConfirmed,
                OnResetStoryOptions,
                OnResetStoryOptions);
    }
    
    private void OnExitButtonClicked(GameObject sender)
    {
        var body = GUILocalization.Instance.Localize(
            "OPTIONS_QUIT_TO_MENU",
            "Do you really want to stop writing your story and return to the main menu?");
            BookstandFsm.Instance.ShowSimplePopup(
                PopupType.YesNoPopup,
                string.Empty,
                body,
                OnExitConfirmed,
                OnResetStoryOptions,
                OnResetStoryOptions);
    }
    
    private void OnHelpButtonClicked(GameObject sender)
    {
        BookstandFsm.Instance.ShowHintsPopup(OnResetStoryOptions);
    }
    
    private void OnRestartButtonClicked(GameObject sender)
    {
        var body = GUILocalization.Instance.Localize(
            "OPTIONS_RESTART_CHAPTER",
            "Do you really want to restart your story from the beginning of the current chapter?");
        BookstandFsm.Instance.ShowSimplePopup(
                PopupType.YesNoPopup,
                string.Empty,
                body,
                OnRestartConfirmed,
                OnResetStoryOptions,
                OnResetStoryOptions);
    }
    
    private void OnLanguageChanged()
    {
        // This Rendezvous will wait until both callbacks are convened
        // before reloading the book
        var barrier = new Rendezvous(2, ReloadBookOnLanguageChange);
        // Stop the music and wait for the channel to be completed
        AudioManager.instance.StopMusic(barrier.Guest("StopMusic"));
        // Show the loading screen and wait for it as well
        LoadingScreen.Instance().ShowLoadingNoWait(barrier.Guest("ShowLoadingNoWait"));
    }
    
    /// <summary>
    /// Does the same as ReloadBookOnFontChange, plus a reload of the localized database before the
    /// BookToBook scene loads.
    /// </summary>
    private void ReloadBookOnLanguageChange()
    {
        var app = LWApplication.GetInstance();
        app.ReopenGameSettings = true;
        if (Book.Instance.StoryReadingState != null)
        {
            // Saves the reading position only when a story is being read.
            Book.Instance.UpdateStoryState();
        }
        app.ReloadLocalizedDatabase();
        if (app.CurrentGame != null)
        {
            // Marks the loaded game's story state invalid before the scene reload; the step is
            // skipped when no game is loaded.
            app.CurrentStoryState.ForceInvalid = true;
        }
        
        Application.LoadLevel("BookToBook");
    }
    
    private void OnFontChanged()
    {
        // This Rendezvous will wait until both callbacks are convened
        // before reloading the book
        var barrier = new Rendezvous(2, ReloadBookOnFontChange);
        // Stop the music and wait for the channel to be completed
        AudioManager.instance.StopMusic(barrier.Guest("StopMusic"));
        // Show the loading screen and wait for it as well
        LoadingScreen.Instance().ShowLoadingNoWait(barrier.Guest("ShowLoadingNoWait"));
    }
    
    private void ReloadBookOnFontChange()
    {
        LWApplication.GetInstance().ReopenGameSettings = true;
        if (Book.Instance.StoryReadingState != null)
        {
            Book.Instance.UpdateStoryState();
        }
        if (LWApplication.GetInstance().CurrentGame != null)
        {
            LWApplication.GetInstance().CurrentStoryState.ForceInvalid = true;
        }
        Application.LoadLevel("BookToBook");
    }
    
    private void OnChangeLanguageButtonClicked(GameObject sender)
    {
        BookstandFsm.Instance.ShowChangeLanguagePopup(
            OnLanguageChanged,
            OnResetStoryOptions,
            OnResetCommonOptions);
    }

    private void OnChangeFontButtonClicked(GameObject sender)
    {
        // From the main menu, no callback reloads the book; each one only releases the common
        // buttons. Inside a story, the first callback reloads the book through OnFontChanged.
        if (inputData.fromMainMenu)
        {
            BookstandFsm.Instance.ShowChangeFontPopup(
                inputData.fromMainMenu,
                OnResetCommonOptions,
                OnResetCommonOptions,
                OnResetCommonOptions);
        }
        else
        {
            BookstandFsm.Instance.ShowChangeFontPopup(
                inputData.fromMainMenu,
                OnFontChanged,
                OnResetCommonOptions,
                OnResetCommonOptions);
        }
    }
    
    private void OnDifficultyButtonClicked(GameObject sender)
    {
        BookstandFsm.Instance.ShowChangeDifficultyPopup(
            false,
            OnResetStoryOptions,
            OnResetStoryOptions);
    }
    
    private void OnControlsButtonClicked(GameObject sender)
    {
        BookstandFsm.Instance.ShowOptionsControlsPopup(OnResetCommonOptions);
    }

    private void OnInputBypassPressed(GameObject sender, bool pressed)
    {
        if (pressed)
        {
            // Any press on the bypass opens the confirmation popup.
            OnConfirmButtonClicked();
        }
    }
    
    private void OnRestartConfirmed()
    {
        // Restart and checkpoint share these steps: clear the scroll and its history, leave retype
        // mode, give focus to the book, then force an empty next page tagged with the destination
        // and flip to it.
        OnResetStoryOptions();
        Scroll.Instance.ShowContent(ScrollPageType.EmptyScroll, null, null);
        Scroll.Instance.ClearPreviousPage();
        ScriptEvaluator.GetInstance().SetStoryRetypeMode(null);
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
        Book.Instance.DynamicPageManager.ForceNextPageEmpty("BackToChapterStart");
        Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, null);
        Flurry.LogEvent("BOOK_EXITED", "action", "restartChapter");
    }
    
    private void OnCheckpointConfirmed()
    {
        OnResetStoryOptions();
        Scroll.Instance.ShowContent(ScrollPageType.EmptyScroll, null, null);
        Scroll.Instance.ClearPreviousPage();
        ScriptEvaluator.GetInstance().SetStoryRetypeMode(null);
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
        Book.Instance.DynamicPageManager.ForceNextPageEmpty("BackToLastCheckpoint");
        Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, null);
        Flurry.LogEvent("BOOK_EXITED", "action", "restartCheckpoint");
    }
    
    private void OnExitConfirmed()
    {
        // Stop the music but don't wait for the channel to be silenced, since
        // the channel component may disappear after the below call to Book.ExitToMenu
        AudioManager.instance.StopMusic(null);
        OnResetStoryOptions();
        Scroll.Instance.ShowContent(ScrollPageType.EmptyScroll, null, null);
        Scroll.Instance.ClearPreviousPage();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
        // The tag passed here picks the flip's destination, the transition page back to the menu.
        Book.Instance.DynamicPageManager.ForceNextPageEmpty("BackToMenuTransitionPage");
        Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, null);
        Flurry.LogEvent("BOOK_EXITED", "action", "quitToMenu");
    }
    
    private void OnResetCommonOptions()
    {
        // Releases the buttons of the options shared by all books, so a later click calls
        // OnClickDelegate again instead of the selected-click path.
        fontButton.ForceSelected(false);
        languageButton.ForceSelected(false);
        controlsButton.ForceSelected(false);
    }
    
    private void OnResetStoryOptions()
    {
        // Releases the story-only buttons the same way, so each one can be clicked again.
        difficultyButton.ForceSelected(false);
        checkpointButton.ForceSelected(false);
        exitButton.ForceSelected(false);
        helpButton.ForceSelected(false);
        restartButton.ForceSelected(false);
    }
    
    // Flurry stuff
    private void FlurryLogBeginEvent()
    {
        Flurry.BeginTimedEvent("PAGE_OPTIONS");
    }
    
    private void FlurryLogEndEvent()
    {
        // Volumes are reported as tenths rounded to an integer, so 0.8 becomes "8" and 0.33
        // becomes "3".
        Flurry.EndTimedEvent("PAGE_OPTIONS",
            "musicVolume", Mathf.RoundToInt(musicVolume.GetAmount()*10.0f).ToString(),
            "sfxVolume", Mathf.RoundToInt(sfxVolume.GetAmount()*10.0f).ToString(),
            "showDamage", showDamage.ToString());
    }
}
