using UnityEngine;

/// <summary>
/// Map Button Controller.
/// </summary>
public class MapButtonController : GenericButtonController 
{
    /// <summary>
    /// Gets a value indicating whether this <see cref="MapButtonController"/> is decided.
    /// </summary>
    /// <value>
    /// <c>true</c> if is decided; otherwise, <c>false</c>.
    /// </value>
    public bool IsDecided
    {
        get { return this.isDecided; }
    }

    public bool IsLooting
    {
        get { return this.isLooting; }
    }

    /// <summary>
    /// Map outcome.
    /// </summary>
    [HideInInspector]
    public StorySchema.OutcomeMap mapOutcome;
    
    /// <summary>
    /// Loot object.
    /// </summary>
    public GameObject lootObject;

    /// <summary>
    /// Is decided flag.
    /// </summary>
    private bool isDecided;

    /// <summary>
    /// Is looting flag.
    /// </summary>
    private bool isLooting;

    /// <summary>
    /// Get active object.
    /// </summary>
    /// <returns>The active object.</returns>
    public override GameObject GetActiveObject()
    {
        // If loot object is active return it, else let the base do the rest.
        if(lootObject.activeSelf)
        {
            return lootObject;
        }
        else
        {
            return base.GetActiveObject();    
        }       
    }
    
    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake() 
    {
        // Invoke base
        base.Awake();
        
        // Start listening to button click event.
        GameObject lootButtonObject = lootObject.GetComponentsInChildren<BookGuiButton>(true)[0].gameObject;
        UIEventListener.Get(lootButtonObject).onClick = OnLootButtonClicked;
    }

    /// <summary>
    /// Show undecided state.
    /// </summary>
    public void ShowUndecided()
    {
        this.isDecided = false;
        this.isLooting = false;

        // Show/hide objects.
        pressableObject.SetActive(true);
        lootObject.SetActive(false);
        unpressableObject.SetActive(false);
    }

    /// <summary>
    /// Show loot state.
    /// </summary>
    public void ShowLoot()
    {
        this.isLooting = true;

        // Show/hide objects.
        pressableObject.SetActive(false);
        lootObject.SetActive(true);
        unpressableObject.SetActive(false);
        MapScrollPage.SetLootButtonActive(true);
    }
    
    /// <summary>
    /// Show decided state.
    /// </summary>
    public void ShowDecided()
    {
        this.isDecided = true;

        // Show/hide objects.
        pressableObject.SetActive(false);
        lootObject.SetActive(false);
        unpressableObject.SetActive(true);
    }

    /// <summary>
    /// Called when a button is clicked.
    /// </summary>
    /// <param name="sender">Sender.</param>
    protected override void OnClicked(GameObject sender)
    {
        // Change focus to scroll.
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.ScrollModal));

        // Update current map choice.
        LWApplication.GetInstance().CurrentGame.SetCurrentMapChoice(mapOutcome);

        // Show map page.
        Scroll.Instance.ShowContent(ScrollPageType.MapScroll, mapOutcome, null);  
    }

    /// <summary>
    /// Called when loot button is clicked.
    /// </summary>
    /// <param name="sender">Sender.</param>
    protected void OnLootButtonClicked(GameObject sender)
    {
        // Deactive self
        MapScrollPage.SetLootButtonActive(false);
        
        // Change focus to scroll.
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.ScrollModal));
        
        // Show loot page
        Scroll.Instance.ShowContent(ScrollPageType.Loot, null, Book.Instance.ReturnToMapAfterLoot);
    }
}
