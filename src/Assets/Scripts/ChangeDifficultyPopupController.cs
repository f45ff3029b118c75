/*
 * Lets the player choose easy, normal or hard difficulty, shows the matching description and
 * applies the choice when save is pressed. Awake wires the click handlers. Start reads the current
 * level from the running game, or from the selected slot when there is none, and replays that
 * button's click to set up the selection. A save on a running game sets a flag. DidDisappear then
 * starts a coroutine that rewrites the serialized game with the new level. Checkmarks show on all
 * three buttons while the popup is visible and stay only on the selected one as it leaves.
 */
using UnityEngine;
using System.Collections;

public class ChangeDifficultyPopupController : PopupController
{
    /// <summary>
    /// Level picked in the popup; it reaches the game or slot only when save is pressed.
    /// </summary>
    private GameState.DifficultyLevel			selectedDifficultyLevel;
    public BlotAnimationContent 				buttonsRoot;

    public OptionButton							easyButton;
    public OptionButton							normalButton;
    public OptionButton							hardButton;

    public GameObject 							easyDescription;
    public GameObject 							normalDescription;
    public GameObject 							hardDescription;

    public BookPageButton						saveButton;

    /// <summary>
    /// When set, the back button is hidden and CanDismiss refuses the Back button.
    /// </summary>
    public bool									mandatory;
    
    
    private OptionButton						currentlySelectedButton;
    private GameObject							currentDescription;

    /// <summary>
    /// Set only by a save on a running game and consumed in DidDisappear; WillAppear clears it so a
    /// flag from an earlier showing cannot carry over.
    /// </summary>
    private bool								saveDifficultyLevel = false;

    void Awake()
    {
        base.Awake();

        UIEventListener listener;
        listener = UIEventListener.Get(easyButton.gameObject); listener.onClick = OnEasyButtonClicked;
        listener = UIEventListener.Get(normalButton.gameObject); listener.onClick = OnNormalButtonClicked;
        listener = UIEventListener.Get(hardButton.gameObject); listener.onClick = OnHardButtonClicked;
        // The save button goes through a delegate so it passes true and plays the click sound.
        listener = UIEventListener.Get(saveButton.gameObject); listener.onClick = delegate(GameObject g) { OnSaveButtonClicked(true); };
    }

    void Start()
    {
        if( mandatory )
        {
            objBackButton.SetActive(false);
        }

        if( LWApplication.GetInstance().CurrentGame == null )
        {
            selectedDifficultyLevel = LWApplication.GetInstance().CurrentSelectedSlotDifficulty;
        }
        else
        {
            selectedDifficultyLevel = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;
        }
        
        OptionButton optionButton = GetButton(selectedDifficultyLevel);
        // Invoking onClick directly runs the option handler as if clicked, setting
        // currentlySelectedButton, the description and an enabled save button.
        UIEventListener listener = UIEventListener.Get(optionButton.gameObject);
        listener.onClick(null);
        SetButtonCheckmarkActive(easyButton, false);
        SetButtonCheckmarkActive(normalButton, false);
        SetButtonCheckmarkActive(hardButton, false);
        SetButtonCheckmarkActive(currentlySelectedButton, true);
        optionButton.ForceSelected(true);
        
        // Skipping the Exit animation snaps the buttons to its end pose without visible motion.
        buttonsRoot.PlayAnimation("Exit");
        buttonsRoot.SkipCurrentAnimation();

        // With a running game, save stays enabled only when the game forced this popup, and that
        // flag is cleared so it applies once; with no game it stays enabled from the replayed
        // click.
        if( LWApplication.GetInstance().CurrentGame != null )
        {
            if( LWApplication.GetInstance().CurrentGame.ShouldForceDifficultyPopup )
            {
                LWApplication.GetInstance().CurrentGame.ShouldForceDifficultyPopup = false;
            }
            else
            {
                DisableSaveButton();
            }
        }
    }
    
    protected override void WillAppear()
    {
        saveDifficultyLevel = false;
    }
    
    protected override void DidAppear()
    {
        base.DidAppear();
        
        SetButtonCheckmarkActive(easyButton, true);
        SetButtonCheckmarkActive(normalButton, true);
        SetButtonCheckmarkActive(hardButton, true);
    }
    
    protected override void WillDisappear()
    {
        base.WillDisappear();
        
        // Hides every checkmark except the selected button's.
        if( currentlySelectedButton != easyButton )
        {
            SetButtonCheckmarkActive(easyButton, false);
        }
        
        if( currentlySelectedButton != normalButton )
        {
            SetButtonCheckmarkActive(normalButton, false);
        }
        
        if( currentlySelectedButton != hardButton )
        {
            SetButtonCheckmarkActive(hardButton, false);
        }
    }

    protected override void DidDisappear()
    {
        base.DidDisappear();

        if( saveDifficultyLevel )
        {
            GUILocalization.Instance.StartCoroutine(FixSavegame());
            saveDifficultyLevel = false;
        }
    }

    protected override bool CanDismiss(StandardButton button)
    {
        if( button == StandardButton.Back && mandatory )
            return false;

        return true;
    }

    private IEnumerator FixSavegame()
    {
        LWApplication application = LWApplication.GetInstance();
        if( !application.FromCheatsPage )
        {
            // The level is copied into a local so the delegate writes the value read before the
            // yield.
            GameState.DifficultyLevel difficulty = application.CurrentGame.CurrentDifficultyLevel;
            BookGuiManager.Instance.SetBusyIcon(true);
            // Waits one frame so the busy icon can be shown before FixCurrentSerializedGame runs.
            yield return null;
            application.FixCurrentSerializedGame( delegate(GameState g) { g.CurrentDifficultyLevel = difficulty; } );
            BookGuiManager.Instance.SetBusyIcon(false);
        }
        else
        {
            yield return null;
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
        // Dims the button to 24% alpha and disables its collider so it cannot be clicked.
        saveButton.foregroundImage.color = new Color(1f, 1f, 1f, 0.24f);
        saveButton.collider.enabled = false;
    }
    
    private OptionButton GetButton(GameState.DifficultyLevel level)
    {
        switch( level )
        {
            case GameState.DifficultyLevel.Easy:
                return easyButton;
            case GameState.DifficultyLevel.Normal:
                return normalButton;
            case GameState.DifficultyLevel.Hard:
                return hardButton;
            default:
                return null;
        }
    }
    
    private void SetButtonCheckmarkActive(OptionButton button, bool active)
    {
        // Looks up the child named Checkmark even when it is inactive.
        GameObject checkmark = Radical.FindChildIncludingDeactivated(button.transform, "Checkmark").gameObject;
        checkmark.SetActive(active);
    }
    
    /// <summary>
    /// Swaps the visible description without playing animations. On the first call, such as the
    /// replayed click in Start, the new description is snapped to its Exit end state. On later
    /// calls, for example going from normal to hard, the old one is snapped out and hidden and the
    /// new one is snapped to its Intro end state.
    /// </summary>
    private void ChangeDescription(GameObject newDescription)
    {
        bool enableInstantIntro = false;
        if( currentDescription != null )
        {
            ContentAnimationPlayer exitAnimation = new ContentAnimationPlayer(currentDescription, "Exit");
            exitAnimation.SkipAnimation();
            currentDescription.SetActive(false);   
            enableInstantIntro = true;
        }
        
        currentDescription = newDescription;
        currentDescription.SetActive(true);
        if( enableInstantIntro )
        {
            ContentAnimationPlayer introAnimation = new ContentAnimationPlayer(currentDescription, "Intro");
            introAnimation.SkipAnimation();
        }
        else
        {
            ContentAnimationPlayer exitAnimation = new ContentAnimationPlayer(currentDescription, "Exit");
            exitAnimation.SkipAnimation();
        }
    }
    
    private void OnEasyButtonClicked(GameObject sender)
    {
        currentlySelectedButton = easyButton;
        selectedDifficultyLevel = GameState.DifficultyLevel.Easy;
        ChangeDescription(easyDescription);
        EnableSaveButton();
    }
    
    private void OnNormalButtonClicked(GameObject sender)
    {
        currentlySelectedButton = normalButton;
        selectedDifficultyLevel = GameState.DifficultyLevel.Normal;
        ChangeDescription(normalDescription);
        EnableSaveButton();
    }
    
    private void OnHardButtonClicked(GameObject sender)
    {
        currentlySelectedButton = hardButton;
        selectedDifficultyLevel = GameState.DifficultyLevel.Hard;
        ChangeDescription(hardDescription);
        EnableSaveButton();
    }
    
    private void OnSaveButtonClicked(bool playSound)
    {
        if( playSound )
        {
            AudioManager.instance.PlaySound("sfx_paper_select");
        }
        
        LWApplication app = LWApplication.GetInstance();
        // With no running game the level goes to the selected slot; otherwise it goes to the game,
        // and the serialized save is fixed after the popup disappears.
        if( app.CurrentGame == null )
        {
            app.CurrentSelectedSlotDifficulty = selectedDifficultyLevel;
        }
        else
        {
            app.CurrentGame.CurrentDifficultyLevel = selectedDifficultyLevel;
            saveDifficultyLevel = true;
        }
        
        // Dismissing with Yes is always allowed by CanDismiss, even when mandatory.
        Dismiss(StandardButton.Yes);
    }
}
