/*
 * Runs a popup for choosing the application language among English, French, Italian, German and
 * Spanish, each with its own option button and checkmark. Start reads the current language, shows
 * only that button's checkmark, forces it selected, snaps buttonsRoot to the end of its "Exit"
 * animation and disables saving. When the popup appears, every checkmark is switched on. When it
 * begins to disappear, all are hidden except the one on currentlySelectedButton. A language click
 * records both the language and its button and enables saving. Save assigns the language to the
 * application, serializes global settings and dismisses with Yes.
 */
using UnityEngine;

public class ChangeLanguagePopupController : PopupController
{
    /// <summary>
    /// The language that save will apply; it starts as the application's current language and
    /// changes with each language click.
    /// </summary>
    private SystemLanguage						selectedLanguage;
    public BlotAnimationContent 				buttonsRoot;
    
    public OptionButton							englishButton;
    public OptionButton							frenchButton;
    public OptionButton							italianButton;
    public OptionButton							germanButton;
    public OptionButton							spanishButton;
    
    public BookPageButton						saveButton;
    
    /// <summary>
    /// Remembered so WillDisappear knows which checkmark to leave visible.
    /// </summary>
    private OptionButton						currentlySelectedButton;
    
    void Awake()
    {
        base.Awake();

        UIEventListener listener;
        listener = UIEventListener.Get(englishButton.gameObject); listener.onClick = OnEnglishButtonClicked;
        listener = UIEventListener.Get(frenchButton.gameObject); listener.onClick = OnFrenchButtonClicked;
        listener = UIEventListener.Get(italianButton.gameObject); listener.onClick = OnItalianButtonClicked;
        listener = UIEventListener.Get(germanButton.gameObject); listener.onClick = OnGermanButtonClicked;
        listener = UIEventListener.Get(spanishButton.gameObject); listener.onClick = OnSpanishButtonClicked;
        // Save is routed through a delegate so the shared save routine plays its sound.
        listener = UIEventListener.Get(saveButton.gameObject); listener.onClick = delegate(GameObject g) { OnSaveButtonClicked(true); };
    }

    void Start()
    {
        selectedLanguage = LWApplication.GetInstance().SystemLanguage;
        // GetButton returns null for any language other than the five handled here.
        OptionButton optionButton = GetButton(selectedLanguage);
        
        // All checkmarks are cleared first so that only the current language's mark is shown
        // afterwards.
        SetButtonCheckmarkActive(englishButton, false);
        SetButtonCheckmarkActive(frenchButton, false);
        SetButtonCheckmarkActive(italianButton, false);
        SetButtonCheckmarkActive(germanButton, false);
        SetButtonCheckmarkActive(spanishButton, false);

        currentlySelectedButton = optionButton;
        SetButtonCheckmarkActive(currentlySelectedButton, true);
        
        optionButton.ForceSelected(true);
        
        // Playing "Exit" and then skipping it leaves the buttons in that animation's final state
        // without it being visible.
        buttonsRoot.PlayAnimation("Exit");
        buttonsRoot.SkipCurrentAnimation();

        // Saving is only enabled after the player clicks a language.
        DisableSaveButton();
    }
    
    protected override void DidAppear()
    {
        base.DidAppear();
        
        // Once the popup has appeared, all five checkmarks are made active.
        SetButtonCheckmarkActive(englishButton, true);
        SetButtonCheckmarkActive(frenchButton, true);
        SetButtonCheckmarkActive(italianButton, true);
        SetButtonCheckmarkActive(germanButton, true);
        SetButtonCheckmarkActive(spanishButton, true);
    }
    
    protected override void WillDisappear()
    {
        base.WillDisappear();
        
        // Each checkmark except the selected button's is hidden, so only the chosen language keeps
        // its mark as the popup leaves.
        if( currentlySelectedButton != englishButton )
        {
            SetButtonCheckmarkActive(englishButton, false);
        }
        
        if( currentlySelectedButton != frenchButton )
        {
            SetButtonCheckmarkActive(frenchButton, false);
        }
        
        if( currentlySelectedButton != italianButton )
        {
            SetButtonCheckmarkActive(italianButton, false);
        }
        
        if( currentlySelectedButton != germanButton )
        {
            SetButtonCheckmarkActive(germanButton, false);
        }
        
        if( currentlySelectedButton != spanishButton )
        {
            SetButtonCheckmarkActive(spanishButton, false);
        }
    }

    private void EnableSaveButton()
    {
        saveButton.foregroundImage.color = Color.white;
        saveButton.collider.enabled = true;
        saveButton.blinkingForeground = true;
    }

    private void DisableSaveButton()
    {
        saveButton.blinkingForeground = false;
        saveButton.foregroundImage.color = new Color(1f, 1f, 1f, 0.24f);
        saveButton.collider.enabled = false;
    }
    
    /// <summary>
    /// Maps a language to its option button; the default case returns null for unsupported
    /// languages.
    /// </summary>
    private OptionButton GetButton(SystemLanguage lang)
    {
        switch( lang )
        {
            case SystemLanguage.English:
                return englishButton;
            case SystemLanguage.French:
                return frenchButton;
            case SystemLanguage.Italian:
                return italianButton;
            case SystemLanguage.German:
                return germanButton;
            case SystemLanguage.Spanish:
                return spanishButton;
            default:
                return null;
        }
    }
    
    private void SetButtonCheckmarkActive(OptionButton button, bool active)
    {
        // Finds the child named "Checkmark" under the button's transform and toggles it; the
        // checkmark may already be inactive, which is why this lookup is used.
        GameObject checkmark = Radical.FindChildIncludingDeactivated(button.transform, "Checkmark").gameObject;
        checkmark.SetActive(active);
    }
    
    /// <summary>
    /// Shared by all five language handlers. Checkmarks are not changed here, only the remembered
    /// button and the save button state.
    /// </summary>
    private void OnLanguageButtonClicked(OptionButton button)
    {
        currentlySelectedButton = button;
        EnableSaveButton();
    }
    
    private void OnEnglishButtonClicked(GameObject sender)
    {
        // Each handler sets selectedLanguage before the shared step, so save applies the language
        // of the last click.
        selectedLanguage = SystemLanguage.English;
        OnLanguageButtonClicked(englishButton);
    }
    
    private void OnFrenchButtonClicked(GameObject sender)
    {
        selectedLanguage = SystemLanguage.French;
        OnLanguageButtonClicked(frenchButton);
    }
    
    private void OnItalianButtonClicked(GameObject sender)
    {
        selectedLanguage = SystemLanguage.Italian;
        OnLanguageButtonClicked(italianButton);
    }
    
    private void OnGermanButtonClicked(GameObject sender)
    {
        selectedLanguage = SystemLanguage.German;
        OnLanguageButtonClicked(germanButton);
    }
    
    private void OnSpanishButtonClicked(GameObject sender)
    {
        selectedLanguage = SystemLanguage.Spanish;
        OnLanguageButtonClicked(spanishButton);
    }
    
    private void OnSaveButtonClicked(bool playSound)
    {
        if( playSound )
        {
            AudioManager.instance.PlaySound("sfx_paper_select");
        }

        // The language is assigned to the application first and then serialized, so the persisted
        // settings include it.
        LWApplication.GetInstance().SystemLanguage = selectedLanguage;

        LWApplication.GetInstance().SerializeGlobalSettings();
        
        Dismiss(StandardButton.Yes);
    }
}
