/*
 * Shows the save slots on a scroll page and lets the player start a new game in an empty slot,
 * after a difficulty popup, or continue an existing one by moving the bookstand focus to the book.
 * A first click selects a slot and turns on its continue and delete buttons, and a click on the
 * selected slot or on its continue button takes the same path as a double click. Delete asks for
 * confirmation, removes the slot's game data and refreshes that slot. In debug builds with the
 * debug setting on, holding a slot for one second opens a debug savegame popup, and
 * debugSlotIndexPressed and debugSavegamesPopupOpen carry that state between the press handler,
 * the coroutine and the popup callbacks.
 */
using UnityEngine;
using System.Collections;
using System;

public class DataSelectionPage : ScrollPage
{
	public GameObject[] slots;
    private Action<object> outputDelegate;
    /// <summary>
    /// -1 means no long press is being timed; otherwise it holds the index of the slot that
    /// WaitForLongPress is waiting on.
    /// </summary>
    private int debugSlotIndexPressed;
    /// <summary>
    /// While true, OnSlotSelectedClicked ignores clicks so no slot opens behind the popup; only the
    /// popup's back callback clears it.
    /// </summary>
    private bool debugSavegamesPopupOpen;

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.DataSelection;
    }

    public override void InitializePage(object inputData, Action<object> outputDelegate)
    {
        this.outputDelegate = outputDelegate;
        // Each time the page opens, every slot starts unselected with its buttons unclickable.
        DeselectAllSlots();
    }
    
    public override void FocusLost()
    {
        ExitPage();
    }

    private void ExitPage()
    {
        if (outputDelegate != null)
        {
            // The page has no result to hand back, so the caller gets null before the previous
            // scroll content returns.
            outputDelegate(null);
        }

        Scroll.Instance.RestorePreviousContent();
    }

    #region Main Methods
    protected void Awake()
    {
        // This Awake is not an override, so the base setup runs only through this explicit call.
        base.Awake();
        
         foreach(GameObject slot in slots)
        {
            OptionButton optionButton = slot.GetComponent<OptionButton>();
            optionButton.OnClickDelegate = OnSlotClicked;
            optionButton.OnClickSelectedDelegate = OnSlotSelectedClicked;
            
            DataSelectionSlot dataSelectionSlot = slot.GetComponent<DataSelectionSlot>();
            dataSelectionSlot.continueButton.OnButtonClicked = OnContinueClicked;
            // The buttons start unclickable, and OnSlotClicked enables them only for the selected
            // slot.
            dataSelectionSlot.continueButton.collider.enabled = false;

            dataSelectionSlot.deleteButton.OnButtonClicked = OnDeleteClicked;
            dataSelectionSlot.deleteButton.collider.enabled = false;

            if (Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/DebugGuiEnabled", false))
            {
                // The long-press hook is wired only when this is a debug build and the setting is
                // true.
                UIEventListener.Get(slot).onPress = OnDebugSlotPress;
            }
        }
        debugSlotIndexPressed = -1;
    }

    private void OnClick()
    {
        DeselectAllSlots();
    }

    private void OnSlotClicked(GameObject sender)
    {

        // The sender is ignored, and every slot is re-synced from its OptionButton state.
        // Unselected slots get alpha reset to 1 because their stopped tween may have left the
        // image partly faded.
        foreach (GameObject sl in slots)
        {
            OptionButton pressedButton = sl.GetComponent<OptionButton>();
            DataSelectionSlot dataSlot = sl.GetComponent<DataSelectionSlot>();
            if(pressedButton.IsSelected())
            {
                dataSlot.deleteButton.collider.enabled = true;
                dataSlot.continueButton.collider.enabled = true;
                TweenAlpha tAlpha = dataSlot.continueButton.foregroundImage.GetComponent<TweenAlpha>();
                tAlpha.enabled = true;
            }
            else
            {
                dataSlot.deleteButton.collider.enabled = false;
                dataSlot.continueButton.collider.enabled = false;
                TweenAlpha tAlpha = dataSlot.continueButton.foregroundImage.GetComponent<TweenAlpha>();
                tAlpha.enabled = false;
                Color alphaColor = dataSlot.continueButton.foregroundImage.color;
                alphaColor.a = 1f;
                dataSlot.continueButton.foregroundImage.color = alphaColor;
            }
        }

    }

    private void OnSlotDoubleClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");
        OnSlotDoubleClicked(sender.GetComponent<DataSelectionSlot>().slotIndex);
    }

    private void OnSlotDoubleClicked(int slotIndex)
    {
        LWApplication app = LWApplication.GetInstance();

        app.FromCheatsPage = false;
        
        // An empty slot defaults to Normal difficulty. The book gets focus only once
        // OnDifficultySelected runs, and a cancel resets CurrentSelectedSlot to -1.
        if (app.GetSlotInfo(slotIndex).IsEmpty)
        {
            app.CurrentSelectedSlot = slotIndex;
            app.CurrentSelectedSlotDifficulty = GameState.DifficultyLevel.Normal;
            BookstandFsm.Instance.ShowChangeDifficultyPopup(false, OnDifficultySelected, OnChooseDifficultyCanceled);                
        }
        else
        {
            app.CurrentSelectedSlot = slotIndex;
            BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
            NGUITools.Broadcast("Refresh");
        }

    }

    private void OnDifficultySelected()
    {
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
        NGUITools.Broadcast("Refresh");
    }

    private void OnChooseDifficultyCanceled()
    {
        LWApplication app = LWApplication.GetInstance();
        app.CurrentSelectedSlot = -1;
    }

    private void OnSlotSelectedClicked(GameObject sender)
    {
        if(debugSavegamesPopupOpen)
        {
            return;
        }
        OnSlotDoubleClicked(sender);
    }

    private void OnContinueClicked(GameObject sender)
    {
        // The continue button's parent is the slot itself
        OnSlotDoubleClicked(sender.transform.parent.gameObject);
    }

    private void OnDeleteClicked(GameObject sender)
    {
        BookstandFsm.Instance.ShowSimplePopup(PopupType.ConfirmPopup, 
                                   GUILocalization.Instance.Localize("MENU_DELETE_GAME_TITLE", "Delete Game Data"), 
                                   GUILocalization.Instance.Localize("MENU_DELETE_GAME_MESSAGE", "Do you really want to delete this game data?"),
                                   () =>
                                  {
                                      // The sender is the delete button, and DeleteSlotData finds
                                      // its slot by matching each slot's deleteButton against it.
                                      DeleteSlotData(sender.GetComponent<BookGuiButton>());
                                  }
                                  , null);
    }

    private void OnDebugSlotPress(GameObject sender, bool pressed)
    {
        foreach(GameObject slot in slots)
        {
            if(slot == sender)
            {
                DataSelectionSlot slotComponent = slot.GetComponent<DataSelectionSlot>();
                if(pressed)
                {
                    // A coroutine starts only when none is pending. For example, pressing slot 2
                    // stores 2; releasing at 0.5 s stores -1; at 1 s the check 2 == -1 fails, so
                    // no popup opens.
                    if(debugSlotIndexPressed == -1)
                    {
                        StartCoroutine(WaitForLongPress(slotComponent.slotIndex));
                    }
                }
                else
                {
                    debugSlotIndexPressed = -1;
                }
            }
        }
    }

    private IEnumerator WaitForLongPress(int slotIndex)
    {
        Action onBack = () => 
        {
            this.debugSavegamesPopupOpen = false;
        };
        Action<string> onLoad = debugSavegameName => 
        {
            // The chosen debug savegame is loaded into this slot, which is then opened as if
            // double-clicked.
            LWApplication.GetInstance().UseDebugSavegame(debugSavegameName, slotIndex);
            this.OnSlotDoubleClicked(slotIndex);
        };

        debugSlotIndexPressed = slotIndex;
        yield return new WaitForSeconds(1);
        if(debugSlotIndexPressed == slotIndex)
        {
            debugSavegamesPopupOpen = true;
            BookstandFsm.Instance.ShowDebugSavegamesPopup(onLoad, onBack);
        }
    }

    private void DeleteSlotData(BookGuiButton sender)
    {
        GameObject senderSlot = null;
        foreach (var sl in slots)
        {
            if (sl.GetComponent<DataSelectionSlot>().deleteButton == sender)
            {
                senderSlot = sl;
                break;
            }
        }
        
        LWApplication app = LWApplication.GetInstance();
        
        DataSelectionSlot dataSlot = senderSlot.GetComponent<DataSelectionSlot>();
        
        app.DeleteGame(app.GetSlotInfo(dataSlot.slotIndex));
        
        dataSlot.UpdateSlotAppearance();
    }

    private void DeselectAllSlots()
    {
        foreach (GameObject sl in slots)
        {
            // This applies the same reset as the unselected branch of OnSlotClicked, but to every
            // slot, and also clears the selection.
            sl.GetComponent<OptionButton>().ForceSelected(false);
            DataSelectionSlot dataSlot = sl.GetComponent<DataSelectionSlot>();
            dataSlot.deleteButton.collider.enabled = false;
            dataSlot.continueButton.collider.enabled = false;
            TweenAlpha tAlpha = dataSlot.continueButton.foregroundImage.GetComponent<TweenAlpha>();
            tAlpha.enabled = false;
            Color alphaColor = dataSlot.continueButton.foregroundImage.color;
            alphaColor.a = 1f;
            dataSlot.continueButton.foregroundImage.color = alphaColor;
        }
    }
    #endregion
}
