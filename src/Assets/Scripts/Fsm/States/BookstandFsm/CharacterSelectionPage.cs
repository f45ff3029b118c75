/*
 * Presents a stack of choice sessions one at a time on a circular menu and collects the player's
 * picks. InitializePage takes the stack and shows the choices of the top session. Confirming an
 * option pops that session and records the pick. Then either a coroutine animates the menu closed
 * and reopens it with the next session, or the bookstand FSM is asked to move focus back to the
 * book. When focus is lost, the exit delegate receives every pick in order if all sessions have
 * been consumed, and an empty list otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using StorySchema;

public class CharacterSelectionPage : ScrollPage
{
    public UniTextBox       currentChoiceText;
    public UniTextBox       currentChoiceTextSegue;
    public GameObject       menuPrefab;
    public Transform        menuPosition;

    /// <summary>
    /// Instantiated from menuPrefab in Awake, so InitializePage and every handler rely on Awake
    /// having run first.
    /// </summary>
    CircularMenuRoot        menu;
    /// <summary>
    /// Sessions still to be answered; the top one is on display, and each confirm pops one, so
    /// Count reaches zero once all are answered.
    /// </summary>
    Stack<List<Choice>>     choiceSessions;
    /// <summary>
    /// One entry per popped session, in confirm order; FinalizePage clears it.
    /// </summary>
    List<Choice>            selectedChoices;
    /// <summary>
    /// Maps menu keys back to choices for the current session only; SetChoices rebuilds it, and the
    /// key's index tells apart choices that share an icon.
    /// </summary>
    Dictionary<IconKey, Choice>  choiceMap;
    System.Action<object>   onExit;
    /// <summary>
    /// Set by a click on the input bypass during NextChoiceSession; from then on, each remaining
    /// animation frame is skipped.
    /// </summary>
    bool                    skipAnimation;
    /// <summary>
    /// Layout anchor that SetChoiceText offsets from, so repeated calls never accumulate shifts.
    /// </summary>
    Vector3                 originalChoiceTextPosition;
    /// <summary>
    /// True only while the shown session contains an ActReckless choice; GetTutorials reads it.
    /// </summary>
    bool                    firstStep;

    #region Inherited members.

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.CharacterSelection;
    }

    // Pass the stack of choice sessions.
    public override void InitializePage(object inputData, System.Action<object> outputDelegate)
    {
        onExit = outputDelegate;
        // The as-cast gives null for any other input type, and Peek below needs at least one
        // session, so callers must pass a non-empty Stack<List<Choice>>.
        choiceSessions = inputData as Stack<List<Choice>>;

        SetChoiceText(GUILocalization.Instance.Localize("CHCREATE_CHOICE_PROMPT", "Make your choice!"));
        SetChoices(choiceSessions.Peek());
    }

    public override void FinalizePage()
    {
        selectedChoices.Clear();
        menu.ResetMenu();
    }

    // From IPageFocusReceiver
    public override void FocusLost() 
    {
        Scroll.Instance.RestorePreviousContent();

        DeselectCheckboxes();
        menu.DisableCurrentConfirm();

        // Return an empty list if more choices need to happen before chargen completes,
        // otherwise return the complete choice list in the order in which it was made.
        if (onExit != null) {
            // A copy is passed so that FinalizePage clearing selectedChoices cannot empty the
            // receiver's list. For example, with two sessions both confirmed, Count is 0 and both
            // picks go out; after only one confirm, an empty list goes out.
            onExit(choiceSessions.Count == 0 ? new List<Choice>(selectedChoices) : new List<Choice>());
        }
    }

    public override bool CanBeRestored()
    {
        return false;
    }

    public override string[] GetTutorials()
    {
        // A null result means this page has no tutorial.
        return firstStep ? new string[] {"BookMultipleChoice"} : null;
    }

    // From ScrollPage
    protected override void WillPlayExitAnimation()
    {
        base.WillPlayExitAnimation();
        menu.DisableCurrentOption();
        menu.DisableCurrentConfirm();
    }

    #endregion

    #region Unity events.

    protected void Awake()
    {
        base.Awake();
        choiceMap = new Dictionary<IconKey, Choice>();
        selectedChoices = new List<Choice>();
        // Captured before SetChoiceText ever moves the box, so it holds the prefab position.
        originalChoiceTextPosition = currentChoiceText.transform.localPosition;

        CreateChoiceMenu();
    }

    protected void Start()
    {
        base.Start();
    }

    #endregion

    #region Menu Setup

    void CreateChoiceMenu()
    {
        GameObject menuObject = Instantiate( menuPrefab ) as GameObject;
        // Gives the menu instance this page's layer so it renders with the page.
        NGUITools.SetLayer(menuObject, gameObject.layer);
        menu = menuObject.GetComponent<CircularMenuRoot>();

        //Attach to position
        menu.transform.parent = menuPosition.transform;
        // Local transform is reset so the menu sits exactly at menuPosition whatever the prefab's
        // own values are.
        menu.transform.localPosition = Vector3.zero;
        menu.transform.localRotation = Quaternion.identity;
        menu.transform.localScale = Vector3.one;
    }

    void SetChoices(List<Choice> choices)
    {
        choiceMap.Clear();
        firstStep = false;
        foreach (Choice choice in choices) {
            // The index counts up past keys already taken, so three choices with the same icon get
            // keys (icon,0), (icon,1) and (icon,2).
            IconKey key = new IconKey(choice.icon, 0);
            while (choiceMap.ContainsKey(key)) {
                key.index += 1;
            }
            choiceMap.Add(key, choice);
            menu.ShowOption(key, OnOptionSelected, OnOptionConfirmed);
            if (choice.icon == Icon.ActReckless) {
                firstStep = true;
            }
        }
        // Positioning runs once, after all options are shown, so the layout accounts for the full
        // count.
        menu.PositionOptions();
    }

    #endregion

    #region Action handlers
    /// <summary>
    /// Keeps the main box to three lines and spills the rest into the segue box, starting at the
    /// pivot character that TruncateToLines returns.
    /// </summary>
    private void SetChoiceText(string choiceText)
    {
        currentChoiceText.text = choiceText;
        currentChoiceText.FormatText(null, false);
        // Apply the tri-line rule
        int pivot = currentChoiceText.TruncateToLines(3);
        // When the text was cut, the main box rises 42 units and the segue box sits half the
        // three-row height, rounded up, below that; for a row height giving 61, the segue ends at
        // original y + 42 - 31.
        if (pivot > 0) {
            Vector3 pos = originalChoiceTextPosition;
            pos.y += 42.0f;
            currentChoiceText.transform.localPosition = pos;

            currentChoiceTextSegue.enabled = true;
            currentChoiceTextSegue.text = choiceText.Substring(pivot);
            currentChoiceTextSegue.FormatText(null, false);
            pos.y -= Mathf.Ceil(currentChoiceText.GetHeightWithRows(3) * 0.5f);
            currentChoiceTextSegue.transform.localPosition = pos;
        } else {
            currentChoiceText.transform.localPosition = originalChoiceTextPosition;
            currentChoiceTextSegue.enabled = false;
        }
    }

    private void OnOptionSelected(IconKey type)
    {
        // Selecting only previews the description; nothing is recorded until confirm.
        Choice choice = choiceMap[type];
        SetChoiceText(choice.Description);
    }

    private void OnOptionConfirmed(IconKey type)
    {
        // The pop comes first so Count reflects the sessions still to answer; with one left, it
        // drops to 0 and focus goes to the book.
        choiceSessions.Pop();
        selectedChoices.Add(choiceMap[type]);
        if (choiceSessions.Count > 0) {
            StartCoroutine(NextChoiceSession());
        } else {
            BookstandFsm.Instance.OnEvent((BookstandFsm.BookstandState state) => {
                state.OnFocusChange(BookstandFsm.FocusType.Book);
            });
        }
    }

    /// <summary>
    /// Runs the Close animation on the menu buttons, rebuilds the menu for the new top session,
    /// then runs Open. The input bypass stays enabled for the whole sequence so a click can
    /// fast-forward both animations.
    /// </summary>
    IEnumerator NextChoiceSession()
    {
        skipAnimation = false;
        PageInputBypass.Instance.Enable();
        PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

        // Clears the previous pick's selected state before the menu closes.
        DeselectCheckboxes();
        menu.DisableCurrentConfirm();
        ContentAnimationPlayer p = new ContentAnimationPlayer( menu.transform.FindChild("ButtonsRoot").gameObject,
                                                                "Close", null, 0.0f, 1.0f );

        while( !p.HasFinished() ) {
            if( skipAnimation ) {
                p.SkipAnimation();
            }
            yield return null;
        }

        // Reset happens only after Close finishes, so the old options vanish while hidden.
        menu.ResetMenu();
        SetChoiceText(GUILocalization.Instance.Localize("CHCREATE_CHOICE_PROMPT", "Make your choice!"));
        SetChoices(choiceSessions.Peek());

        p = new ContentAnimationPlayer( menu.transform.FindChild("ButtonsRoot").gameObject,
                                                        "Open", null, 0.0f, 1.0f );

        while( !p.HasFinished() ) {
            if( skipAnimation ) {
                p.SkipAnimation();
            }
            yield return null;
        }

        // The handler is removed before disabling so later bypass clicks do not set skipAnimation.
        PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
        PageInputBypass.Instance.Disable();
    }

    #endregion

    #region Utilities

    private void DeselectCheckboxes()
    {
        UICheckbox[] checkBoxes = GetComponentsInChildren<UICheckbox>();
        foreach( UICheckbox checkBox in checkBoxes ) {
            checkBox.isChecked = false;
        }
    }

    private void OnAnimationSkipped()
    {
        skipAnimation = true;
    }

    #endregion
}
