/// <summary>
/// Loot button that tracks whether its loot outcome is claimed and, when clicked, opens the loot
/// scroll page for it.
/// </summary>
public class LootButtonController : GenericButtonController 
{
    [UnityEngine.HideInInspector]
    public StorySchema.OutcomeLoot lootOutcome;

    private bool isClaimed;
    public bool IsClaimed 
    { 
        get { return isClaimed; } 
    }

    /// <summary>
    /// Only clears the flag; the pressable and unpressable objects keep their current state.
    /// </summary>
    public void ShowUnclaimed()
    {
        isClaimed = false;
    }

    public void ShowClaimed()
    {
        isClaimed = true;
        pressableObject.SetActive(false);
        unpressableObject.SetActive(true);
    }

    protected override void OnClicked(UnityEngine.GameObject sender)
    {
        BookstandFsm.Instance.OnEvent((s) => s.OnFocusChange(BookstandFsm.FocusType.ScrollModal));
        // The loot is set as current on the save before the page opens.
        LWApplication.GetInstance().CurrentSave.SetCurrentLoot(lootOutcome);
        Scroll.Instance.ShowContent(ScrollPageType.Loot, null, Book.Instance.OnLootPageExit);
    }
}
