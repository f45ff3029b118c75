using UnityEngine;

/// <summary>
/// Main menu page (shows only in main menu).
/// </summary>
public class MainMenuPage : MenuPage
{
    /// <summary>
    /// Page state.
    /// </summary>
    private enum StateEnum
    {
        Idle,
        DataSelection,
        DataSelected,
        Disposing,
        Options,
        Shop,
        Extras
    }

    /// <summary>
    /// Extras button.
    /// </summary>
    public OptionButton extrasButton;

    /// <summary>
    /// Options button.
    /// </summary>
    public OptionButton optionsButton;

    /// <summary>
    /// Shop.
    /// </summary>
    public OptionButton shopButton;

    /// <summary>
    /// Write your story.
    /// </summary>
    public OptionButton writeYourStoryButton;

    /// <summary>
    /// Exit.
    /// </summary>
    public OptionButton exitButton;

    /// <summary>
    /// Social bar.
    /// </summary>
    public SocialBar socialBar;

    /// <summary>
    /// Achievements button.
    /// </summary>
    public GameObject achievementsButton;

    /// <summary>
    /// Twitter button.
    /// </summary>
    public GameObject twitterButton;

    /// <summary>
    /// Facebook button.
    /// </summary>
    public GameObject facebookButton;

    /// <summary>
    /// More games button.
    /// </summary>
    public GameObject moreGamesButton;

    public GameObject websiteButton;

    /// <summary>
    /// Cheats.
    /// </summary>
    public GameObject cheatsButton;

    public GameObject resetAchievementsButton;
    
    /// <summary>
    /// Current state.
    /// </summary>
    private StateEnum state;

    /// <summary>
    /// Awake.
    /// </summary>
    protected void Awake()
    {
        // Invoke base awake.
        base.Awake();

        // Initialize state.
        state = StateEnum.Idle;

        // Assign listener to extra button.
        extrasButton.OnClickDelegate = ExtrasButtonClicked;

        // Assign listener to options button.
        optionsButton.OnClickDelegate = OptionsButtonClicked;

        // Assign listener to write story button.
        writeYourStoryButton.OnClickDelegate = WriteYourStoryButtonClicked;

        // Assign listener to shop button.
        if(shopButton != null)
        {
            shopButton.OnClickDelegate = ShopButtonClicked;
        }

        exitButton.OnClickDelegate = ExitButtonClicked;
        
        if(Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/DebugGuiEnabled", false))
        {
            resetAchievementsButton.SetActive(true);
            UIEventListener.Get(resetAchievementsButton).onClick = OnResetAchievementsButtonClicked;    
            cheatsButton.SetActive(true);
            UIEventListener.Get(cheatsButton).onClick = CheatsButtonClicked;
        }
        
        // Add listeners and events to social buttons.
        if(achievementsButton != null)   
        {
            UIEventListener.Get(achievementsButton).onClick = OnGameCenterButtonClicked;
        }
        if(twitterButton != null)  
        {
            UIEventListener.Get(twitterButton).onClick = OnTwitterButtonClicked;
        }
        if(facebookButton != null) 
        {
            UIEventListener.Get(facebookButton).onClick = OnFacebookButtonClicked;
        }
        if(moreGamesButton != null) 
        {
            UIEventListener.Get(moreGamesButton).onClick = OnMoreGamesButtonClicked;
        }
        if(websiteButton != null) 
        {
            UIEventListener.Get(websiteButton).onClick = OnWebsiteButtonClicked;     
        }

        BookshelfManager.Instance.ShowRateMePopup();   
    }
    
    /// <summary>
    /// Update.
    /// </summary>
    protected void Update()
    {
        // Invoke base update.
        base.Update();

        // If selected a slot data...
        switch(state)
        {
            case StateEnum.DataSelected:
                // Change state to disposing.
                state = StateEnum.Disposing;
                
                // Disable social bar.
                socialBar.Disable();

                // Request character creation page if empty, or else jump into the game.
                LWApplication application = LWApplication.GetInstance();

                // Check if the user is storing the slot as a cheatslot for debugging.
                bool isSkipCharacter = Debug.isDebugBuild && application.Settings.GetBool(string.Format("Book/Debug/Slot{0:D}/SkipCharacterCreation", application.CurrentSelectedSlot + 1), false);

                if (application.GetSlotInfo(application.CurrentSelectedSlot).IsEmpty && !isSkipCharacter) // If currently selected is unused, usage will begin
                {
                    Book.Instance.PushMenuPage(PageTypeEnum.CharacterCreation);       // Load character creation
                    Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, null);
                }
                else // the selected will continue its pre-existing storyline
                {
                    Book.Instance.PushMenuPage(PageTypeEnum.LoadingMenu);

                    AudioManager.instance.StopMusic
                    (
                        () =>
                        {
                            Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, null);
                        }
                    );
                }
            break;
        }
    }
    
    /// <summary>
    /// Ondestroy.
    /// </summary>
    protected void OnDestroy()
    {
        // Invoke base OnDestroy.
        base.OnDestroy();

        // Just to make sure...
        if(PageInputBypass.Instance != null && PageInputBypass.Instance.IsEnabled())
        {
            PageInputBypass.Instance.Disable();
        }
    }

    private void WriteYourStoryButtonClicked(GameObject sender)
    {
        ShowScrollPage(ScrollPageType.DataSelection, null, DataSelectionPageExited, BookstandFsm.FocusType.Scroll);
    }

    private void ExtrasButtonClicked(GameObject sender)
    {
        state = StateEnum.Extras;

        ShowScrollPage(ScrollPageType.Extras, null, ExtrasPageExited, BookstandFsm.FocusType.Scroll);
    }

    private void CheatsButtonClicked(GameObject sender)
    {
        ShowScrollPage(ScrollPageType.Cheats, null, null, BookstandFsm.FocusType.Scroll);
    }

    private void ShopButtonClicked(GameObject sender)
    {
        state = StateEnum.Shop;

        MerchantPage.InputData data = new MerchantPage.InputData();
        data.merchantName = "PremiumShop";
        data.fromMainMenu = true;

        ShowScrollPage(ScrollPageType.Merchant, data, MerchantPageExited, BookstandFsm.FocusType.Scroll);
    }

    private void ExitButtonClicked(GameObject sender)
    {
        exitButton.ForceSelected(false);

        LWApplication.AskUserToQuit();
    }

    private void OptionsButtonClicked(GameObject sender)
    {
        state = StateEnum.Options;

        OptionsPage.InputData data = new OptionsPage.InputData();
        data.fromMainMenu = true;

        ShowScrollPage(ScrollPageType.Options, data, OptionsPageExited, BookstandFsm.FocusType.Scroll);
    }

    private void OnGameCenterButtonClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");
        Achievements.OpenAchievementsUI();
    }
    
    private void OnTwitterButtonClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");
        Application.OpenURL("http://www.twitter.com/examplestudio");
    }
    
    private void OnFacebookButtonClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");
        Application.OpenURL("http://www.facebook.com/000000000");
    }
    
    private void OnMoreGamesButtonClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");
        Playhaven.sendContentRequest("more_games", false, true, null);
    }

    private void OnWebsiteButtonClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");
        Application.OpenURL("http://www.game.example");
    }

    private void OnResetAchievementsButtonClicked(GameObject sender)
    {
    }
    
    private void DataSelectionPageExited(object outputData)
    {
        // Reset options
        Reset();

        if (LWApplication.GetInstance().CurrentSelectedSlot != -1) 
        {
            state = StateEnum.DataSelected;

            PageInputBypass.Instance.Enable();        
        }
        else
        {
            state = StateEnum.Idle;
        }
    }

    private void MerchantPageExited(object outputData)
    {
        // Reset options
        Reset();
    }

    private void ExtrasPageExited(object outputData)
    {
        // Reset options
        Reset();
    }

    private void OptionsPageExited(object outputData)
    {
        // Reset options
        Reset();
    }

    private void Reset()
    {
        // Reset options
        extrasButton.ForceSelected(false);
        optionsButton.ForceSelected(false);
        writeYourStoryButton.ForceSelected(false);

        if(shopButton != null)
        {
            shopButton.ForceSelected(false);
        }
    }
}
