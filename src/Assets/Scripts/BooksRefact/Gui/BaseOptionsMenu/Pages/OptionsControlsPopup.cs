/*
 * Builds a list of every rebindable key and lets the user rebind one by clicking its row and then
 * pressing a key. Awake creates one row per rebindable virtual key in each KeyBindingManager
 * group, stacks the rows downward, and wires the reset button, the input bypass and the key-down
 * event. A click stores the selected row, group and virtual key, then shows the press-key frame
 * and the bypass. OnKeyDown then rebinds, swaps or rejects the pressed key. StopWaitingForKey
 * clears that shared selection state and redraws every row, and each completed or cancelled wait
 * ends there.
 */
using System.Collections.Generic;
using UnityEngine;

// Represents the popup for accessing Options/Controls
public class OptionsControlsPopupController : PopupController
{
    public GameObject inputBypass;
    public OptionButton resetButton;
    public GameObject pressKeyFrame;
    public GameObject invalidKeyFrame;
    public KeyEventComponent keyEventComponent;
    public GameObject keyElementsRoot;

    /// <summary>
    /// Vertical spacing between rows: row n sits at y = -40 * n, so the third row (index 2) sits at
    /// -80.
    /// </summary>
    private const float elementHeight = 40f;

    private List<KeyBindingListElement> keyElements;
    private KeyBindingListElement selectedElement;
    private string selectedGroupName;
    private string selectedVirtualKeyName;

    /// <summary>
    /// Hides the base Awake with new and calls it first, so the base setup runs before the list is
    /// built.
    /// </summary>
    private new void Awake()
    {
        base.Awake();

        // One element for each key the user can rebind
        KeyBindingManager kbm = KeyBindingManager.Instance;
        GameObject elementPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.KeyBindingListElement);
        keyElements = new List<KeyBindingListElement>();
        foreach (string groupName in kbm.GetGroupNames())
        {
            foreach (string virtualKeyName in kbm.GetVirtualKeys(groupName))
            {
                if (kbm.IsRebindable(groupName, virtualKeyName))
                {
                    GameObject elementObject = Instantiate(elementPrefab) as GameObject;
                    elementObject.transform.parent = keyElementsRoot.transform;
                    // Uses the count before Add, so rows follow the order in which groups and
                    // virtual keys are enumerated, each one elementHeight below the last.
                    elementObject.transform.localPosition = new Vector3(0f, -elementHeight * keyElements.Count, 0f);
                    elementObject.name = string.Format("{0}_{1}", groupName, virtualKeyName);
                    KeyBindingListElement element = elementObject.GetComponent<KeyBindingListElement>();
                    element.SetData(groupName, virtualKeyName);
                    // The lambda captures this iteration's element, so the handler knows which row
                    // to highlight, while the element passes its own group and virtual key names
                    // back.
                    element.onClickDelegate = (g, v) => OnKeyElementClicked(element, g, v);
                    keyElements.Add(element);
                }
            }
        }

        resetButton.OnClickDelegate = OnResetButtonClicked;
        UIEventListener.Get(inputBypass).onPress = OnInputBypassPressed;
        keyEventComponent.KeyDownEvent += OnKeyDown;

        // Starts with nothing selected and both frames and the bypass hidden; keyElements must
        // already be filled, because StopWaitingForKey iterates it.
        StopWaitingForKey();
    }

    // The user chose a key to rebind: wait for the new key
    private void OnKeyElementClicked(KeyBindingListElement element, string groupName, string virtualKeyName)
    {
        // Clears any earlier selection first, so only one row is highlighted at a time.
        StopWaitingForKey();
        selectedElement = element;
        selectedElement.SetSelected(true);
        selectedGroupName = groupName;
        selectedVirtualKeyName = virtualKeyName;
        pressKeyFrame.SetActive(true);
        // Shows the bypass so that a press outside the list can cancel the wait.
        inputBypass.SetActive(true);
    }

    private void OnKeyDown(KeyCode keyCode)
    {
        // Key presses are ignored unless a row is waiting for a key.
        if (selectedVirtualKeyName == null)
        {
            return;
        }

        // A key already bound to another virtual key swaps with it
        KeyBindingManager kbm = KeyBindingManager.Instance;
        bool allowed = kbm.IsAllowedKey(selectedGroupName, keyCode);
        string boundVirtualKeyName = allowed ? kbm.GetVirtualKeyNameBound(selectedGroupName, keyCode) : null;
        // Rejects a key the group does not allow, or one already held by a virtual key that cannot
        // be rebound. The selection is kept and the invalid frame is shown, so the user can press
        // another key.
        if (!allowed || (boundVirtualKeyName != null && !kbm.IsRebindable(selectedGroupName, boundVirtualKeyName)))
        {
            AudioManager.instance.PlaySound("sfx_paper_cancel");
            pressKeyFrame.SetActive(false);
            invalidKeyFrame.SetActive(true);
            return;
        }

        // A free key is bound directly. A key held by another rebindable virtual key swaps
        // bindings with it. A key already on the selected virtual key changes nothing, but the
        // success sound still plays.
        if (boundVirtualKeyName == null)
        {
            kbm.Rebind(selectedGroupName, selectedVirtualKeyName, keyCode);
        }
        else if (boundVirtualKeyName != selectedVirtualKeyName)
        {
            kbm.SwapKeyCode(selectedGroupName, selectedVirtualKeyName, boundVirtualKeyName);
        }
        AudioManager.instance.PlaySound("sfx_paper_select");
        StopWaitingForKey();
    }

    private void OnResetButtonClicked(GameObject sender)
    {
        KeyBindingManager kbm = KeyBindingManager.Instance;
        foreach (string groupName in kbm.GetGroupNames())
        {
            // Resets every group, then clears any pending selection so the rows are redrawn with
            // the defaults.
            kbm.ResetToDefaultKeyCodes(groupName);
        }
        StopWaitingForKey();
        // Returns the reset button to its normal state, so the next click calls OnClickDelegate
        // again instead of its selected-click path.
        resetButton.ForceSelected(false);
    }

    // A tap outside the list stops waiting for a key
    private void OnInputBypassPressed(GameObject sender, bool pressed)
    {
        // Acts on press-down only.
        if (pressed)
        {
            StopWaitingForKey();
        }
    }

    private void StopWaitingForKey()
    {
        if (selectedElement != null)
        {
            selectedElement.SetSelected(false);
        }
        selectedElement = null;
        selectedGroupName = null;
        selectedVirtualKeyName = null;
        pressKeyFrame.SetActive(false);
        invalidKeyFrame.SetActive(false);
        inputBypass.SetActive(false);

        // Every exit from waiting passes through here, so each row's UpdateAppearance runs after
        // any rebind, swap or reset.
        foreach (KeyBindingListElement element in keyElements)
        {
            element.UpdateAppearance();
        }
    }
}
