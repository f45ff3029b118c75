/*
 * Drives a combat button through three displays (pressable, loot and done) by switching one of
 * three child objects on, with two flags recording which display applies. A press on the pressable
 * button sets up and starts combat. A click on the loot child's inner button opens the loot
 * scroll, whose completion callback finishes the combat.
 */
using UnityEngine;

public class CombatButtonController : GenericButtonController
{
    [HideInInspector]
    public StorySchema.OutcomeCombat combatToStart;
    public GameObject lootObject;
    private bool isDone;
    private bool isLooting;

    public bool IsDone { get { return isDone; } }

    public bool IsLooting { get { return isLooting; } }

    /// <summary>
    /// Only clears the flags; the child objects keep whatever visibility they had before.
    /// </summary>
    public void ShowActive()
    {
        isDone = false;
        isLooting = false;
    }

    public void ShowLoot()
    {
        isLooting = true;
        pressableObject.SetActive(false);
        lootObject.SetActive(true);
        unpressableObject.SetActive(false);
    }

    public void ShowDone()
    {
        isDone = true;
        pressableObject.SetActive(false);
        lootObject.SetActive(false);
        unpressableObject.SetActive(true);
    }

    /// <summary>
    /// Done wins over looting, so after ShowLoot and then ShowDone the unpressable object is
    /// returned.
    /// </summary>
    public override GameObject GetActiveObject()
    {
        if (isDone)
            return unpressableObject;
        else
        if (isLooting)
            return lootObject;
        else
            return pressableObject;
    }

    void Awake()
    {
        base.Awake();
        GameObject button = lootObject.transform.Find("CombatButtonNGUI").gameObject;
        UIEventListener listener = UIEventListener.Get(button);
        listener.onClick = OnCombatLootButtonClicked;
    }

    /// <summary>
    /// Consumables are re-enabled and the combat is configured from combatToStart before the state
    /// machine starts it.
    /// </summary>
    protected override void OnClicked(GameObject sender)
    {
        // Set up and then start combat
        LWApplication instance = LWApplication.GetInstance();
        instance.CurrentSave.ConsumablesInhibited = false;
        instance.ConfigureCombat(combatToStart);
        BookstandFsm.Instance.StartCombat();
    }

    // called when the NGUI button was clicked
    private void OnCombatLootButtonClicked(GameObject sender)
    {
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.ScrollModal));
        Scroll.Instance.ShowContent(ScrollPageType.Loot, null, Book.Instance.CompleteCombatAfterLoot);
    }
}
