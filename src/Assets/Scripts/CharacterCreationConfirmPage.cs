/*
 * Shows a scroll page that displays the player's selected story choices as a tree of icon buttons,
 * connections and a confirm button. InitializePage receives the choice list and the exit callback,
 * sets each button's icon, and starts a coroutine. The coroutine waits for the scroll transition,
 * then plays the page's "Open" animation, which any click can skip. EnableChoice, EnableConnection
 * and EnableConfirm switch on single parts of the tree, jumping each part to the end of its
 * "Intro". Clicking a choice shows its details. Confirming asks yes or no, restores the previous
 * scroll content, returns focus to the book and passes the answer to the exit callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterCreationConfirmPage : ScrollPage
{
    public CircularMenuConfiguration circularMenuConfiguration;
    public CharacterCreationConfirmChoiceButton[] choiceButtons;
    public GameObject[] connections;
    public BookGuiButton confirmButton;
    /// <summary>
    /// Receives the confirm answer as a boxed bool.
    /// </summary>
    private System.Action<object> onExit;
    /// <summary>
    /// Indexed by each button's choiceIndex, so it must hold at least as many entries as the
    /// highest choiceIndex plus one.
    /// </summary>
    private List<StorySchema.Choice> selectedChoices;
    private bool skipAnimation = false;

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.CharacterCreationConfirm;
    }

    public override void InitializePage(object inputData, System.Action<object> outputDelegate)
    {
        onExit = outputDelegate;
        // The "as" cast yields null if the input is not a list of choices.
        selectedChoices = inputData as List<StorySchema.Choice>;
        foreach (CharacterCreationConfirmChoiceButton choiceButton in choiceButtons)
        {
            // Each button takes the choice at its own choiceIndex, not its position in the
            // choiceButtons array.
            ConfigButton(choiceButton, selectedChoices[choiceButton.choiceIndex]);
        }

        this.confirmButton.OnButtonClicked = OnConfirmButtonClicked;

        StartCoroutine(ChoicesTreeAnimation());
    }

    public override void FinalizePage()
    {
        DisableChoicesTree();
    }

    public override void FocusLost()
    {
    }

    public override bool CanBeRestored()
    {
        // This page is never restored from history.
        return false;
    }

    public override void PlayEnterAnimation(OnAnimationEnded onEnded)
    {
        // Children that have an "Idle" animation start it before the base enter animation runs.
        ContentAnimation[] children = transform.GetComponentsInChildren<ContentAnimation>();
        foreach ( ContentAnimation child in children )
        {
            if ( child.HasAnimation("Idle") )
            {
                child.PlayAnimation("Idle");
            }
        }

        base.PlayEnterAnimation(onEnded);
    }

    public override void SkipAnimation()
    {
        ContentAnimation[] children = transform.GetComponentsInChildren<ContentAnimation>();
        // Idle animations are left running; every other child animation is skipped, and
        // fadeAnimationCount, inherited from the base page, decides whether to stop after the
        // first one.
        foreach ( ContentAnimation child in children )
        {
            if ( child.HasAnimation("Idle") )
            {
                continue;
            }
            child.SkipCurrentAnimation();
            if (this.fadeAnimationCount == 0)
            {
                // only need to skip one animation!
                break;
            }
        }
    }
    
    public void EnableConfirm()
    {
        this.confirmButton.gameObject.SetActive(true);
        // The element is activated and its "Intro" is skipped at once, so it appears in its final
        // intro state.
        ContentAnimationPlayer introAnimation = new ContentAnimationPlayer(this.confirmButton.gameObject, "Intro");
        introAnimation.SkipAnimation();
    }

    public void EnableChoice(int choiceIndex)
    {
        foreach (CharacterCreationConfirmChoiceButton choiceButton in choiceButtons)
        {
            if ( choiceButton.choiceIndex == choiceIndex )
            {
                choiceButton.gameObject.SetActive(true);
                ContentAnimationPlayer introAnimation = new ContentAnimationPlayer(choiceButton.gameObject, "Intro");
                introAnimation.SkipAnimation();
                // Stops at the first button with a matching index.
                break;
            }
        }
    }
        
    public void EnableConnection(int connectionIndex)
    {
        // connectionIndex indexes the connections array directly.
        this.connections[connectionIndex].SetActive(true);
    }

    protected void Awake()
    {
        base.Awake();
    }

    protected void Start()
    {
        base.Start();
    }

    private void ConfigButton(CharacterCreationConfirmChoiceButton button, StorySchema.Choice choice)
    {
        button.OnClickDelegate = OnChoiceButtonPressed;
        // The icon comes from the circular menu configuration for the choice's icon, using that
        // option's selected sprite.
        CircularMenuOptionConfiguration optionConfiguration = this.circularMenuConfiguration.GetConfiguration(choice.icon);
        button.icon.atlas = optionConfiguration.atlas;
        button.icon.spriteName = optionConfiguration.optionSpriteSelected;
        button.icon.MakePixelPerfect();
    }

    private void OnChoiceButtonPressed(int choiceIndex)
    {
        StorySchema.Choice choice = selectedChoices[choiceIndex];
        // An info popup with the choice's title and description and no callbacks.
        BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup, choice.Title, choice.Description, null, null, null);
    }
    
    private void OnConfirmButtonClicked(GameObject sender)
    {
        // Yes calls OnConfirm(true) and No calls OnConfirm(false); both paths leave the page.
        BookstandFsm.Instance.ShowSimplePopup(
            PopupType.YesNoPopup, 
            GUILocalization.Instance.Localize("CHCREATE_CONFIRM_TITLE", "Confirm Choices"),
            GUILocalization.Instance.Localize("CHCREATE_CONFIRM_MESSAGE", "Is this your story? Is this your past?"),
            delegate() { OnConfirm(true); },
            delegate() { OnConfirm(false); },
            null);
    }

    /// <summary>
    /// Turns off the confirm button's alpha tween, which the coroutine switched on, then restores
    /// the previous scroll content, moves focus back to the book and only then reports the answer.
    /// </summary>
    private void OnConfirm(bool confirmed)
    {
        ( this.confirmButton.foregroundImage.GetComponent<TweenAlpha>() ).enabled = false;
        Scroll.Instance.RestorePreviousContent();
        BookstandFsm.Instance.OnEvent(delegate(BookstandFsm.BookstandState s) { s.OnFocusChange(BookstandFsm.FocusType.Book); });
        if ( onExit != null )
        {
            onExit(confirmed);
        }
    }
    
    private IEnumerator ChoicesTreeAnimation() 
    {
        // wait one frame before starting the animation
        yield return null;
        // wait until we have finsished the entering animation of this scroll page
        while (Scroll.Instance.IsInContentTransition)
        {
            yield return null;
        }
        // wait half a second for better consistency
        yield return new WaitForSeconds(0.5f);
        
        // The skip flag is reset and the input bypass is enabled, so any click during the
        // animation sets skipAnimation through OnAnimationSkipped.
        skipAnimation = false;
        PageInputBypass.Instance.Enable();
        PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

        // Looping is only possible in debug builds, and only when the settings flag is set.
        bool loopAnimation = (Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/CharacterCreation/LoopConfirmAnimation", false));
        
        do
        {
            ContentAnimationPlayer player = new ContentAnimationPlayer(gameObject, "Open", null, 0f, 0.5f);
            
            // wait until animation finishes
            while (!player.HasFinished())
            {
                if (skipAnimation)
                {
                    // While skipAnimation is set, SkipAnimation is called every frame until the
                    // player reports that it has finished.
                    player.SkipAnimation();
                }
                yield return null;
            }
            
            if (loopAnimation)
            {
                // wait 2 secs to skip in the loop mode
                float time = Time.time;
                // In loop mode there is a pause of about 2 seconds after each pass, cut short by a
                // click.
                while (!skipAnimation && Time.time - time <= 2.0f)
                {
                    yield return null;
                }
            }

            // disable choices if looping for next iteration
            if (loopAnimation && !skipAnimation)
            {
                // Between loop passes the tree is hidden, so the next "Open" pass starts from
                // nothing.
                DisableChoicesTree();
            }
        }
        // if we skipped the loop animation, we no longer need to loop
        while (loopAnimation && !skipAnimation);

        // The handler is removed along with the bypass, so later clicks no longer set the flag.
        PageInputBypass.Instance.Disable();
        PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
        
        // After the tree is done, the character creation sound cue fades out over 1 second, and
        // the confirm button's alpha tween is switched on.
        AudioManager.instance.GetCue("sfx_character_creation").FadeOut(1.0f);
        
        ( this.confirmButton.foregroundImage.GetComponent<TweenAlpha>() ).enabled = true;
    }

    private void OnAnimationSkipped()
    {
        skipAnimation = true;
    }
    
    /// <summary>
    /// Hides every choice button, every connection and the confirm button; it is used by
    /// FinalizePage and between loop passes.
    /// </summary>
    private void DisableChoicesTree()
    {
        foreach ( CharacterCreationConfirmChoiceButton choiceButton in choiceButtons )
        {
            choiceButton.gameObject.SetActive(false);
        }

        foreach ( GameObject connection in connections )
        {
            connection.SetActive(false);
        }
        
        this.confirmButton.gameObject.SetActive(false);
    }
}
