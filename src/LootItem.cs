using UnityEngine;

/// <summary>
/// Loot list entry that tells single from double clicks. Every state also eases it toward targetY.
/// </summary>
public class LootItem : LWActorFSMGeneric<LootItem.LootItemState>
{
	public float doubleClickTime;
	public float speed;

    #region FSM
	private LootItemState IDLE;
	private LootItemState CLICKING; // wait to be clear the user click twice
	private LootItemState CLICKED;
	#endregion
	
	private LootPage lootPage;
	private LWItem item;
	
	private float currentTime;
	
	private float targetY;
	
	void Start()
	{
		IDLE = new Idle(this);
		CLICKING = new Clicking(this);
		CLICKED = new Clicked(this);
		
		InitialTransition(IDLE);
	}

    public void SetTargetY(float target)
	{
        targetY = target;
	}
	
	public void SetData(LootPage p, LWItem i)
	{
		lootPage = p;
		item = i;
	}

    /// <summary>
    /// Returns the LWItem which this LootItem represents.
    /// </summary>
    /// <returns></returns>
    public LWItem GetItem()
    {
        return item;
    }

    /// <summary>
    /// Method used to update the state of representation of the item.
    /// </summary>
	public void UpdateState()
    {
        // Set the item name
        UniTextBox itemTextBox = transform.FindChild("Name").GetComponent<UniTextBox>();
        itemTextBox.text = LWItemsStrings.instance.ItemDescription(item.Prototype.id).shortDesc;
        itemTextBox.FormatText();

        // Set the item price
        UniTextBox priceTextBox = transform.FindChild("Price").GetComponent<UniTextBox>();
        // Shows the total for the stack: price 3 with 5 stacked shows 15.
        priceTextBox.text = (item.Price * item.StackCounter).ToString();
        priceTextBox.FormatText();

        // Set the stack number
        UniTextBox stackTextBox = transform.FindChild("StackNumber").GetComponent<UniTextBox>();
        stackTextBox.text = item.StackCounter > 1 ? item.StackCounter.ToString() : string.Empty;
        stackTextBox.FormatText();

        // Enable/disable the background for the stack number depending on whether there are more than one item in it
        GameObject stackBackground = transform.FindChild("StackBackground").gameObject;
        stackBackground.SetActive(item.StackCounter > 1);

        // Set the sprites from the icon
        BookPageButton itemButton = GetComponent<BookPageButton>();
        itemButton.SetForegroundSprite(item.IconAtlasBlot, item.IconName, item.IconAtlasPressed, item.IconName);
	}

    //
    // Referenced by unity
    // when it is clicked
    //
	public void OnClick()
	{
		OnEvent((s)=>s.OnClick());
	}

    /// <summary>
    /// Default State for LootItem.
    /// </summary>
    public class LootItemState : LWActorState
    {
        protected LootItem owner;

        public LootItemState(LootItem owner)
        {
            this.owner = owner;
        }

        public override void OnUpdate()
        {
            Vector3 currentPos = owner.transform.localPosition;

            // Moves by speed's fraction of the remaining gap each frame. With speed 0.2 and a gap
            // of 100 it moves 20, then 16. The rate depends on frame rate.
            float diff = owner.targetY - currentPos.y;
            if (!Mathf.Approximately(diff, 0.0f))
            {
                currentPos.y += diff * owner.speed;
                owner.transform.localPosition = currentPos;
            }
        }

        public virtual void OnClick() { }
    }

    /// <summary>
    /// Waiting to be select.
    /// </summary>
    private class Idle : LootItemState
    {
        public Idle(LootItem owner) : base(owner) { }

        public override void OnClick()
        {
            // Only one item per page can be waiting. Nothing here clears clickingItem, and while
            // it is set Idle ignores clicks.
            if (owner.lootPage.clickingItem == null)
            {
                owner.lootPage.clickingItem = owner;
                // Transitions are raised as exceptions, so nothing after the throw runs.
                throw new LWChangeStateException(owner.CLICKING);
            }
        }
    }
    
    /// <summary>
    /// Waiting for a second click to tell a double click from a single one.
    /// </summary>
    private class Clicking : LootItemState
	{
		public Clicking(LootItem owner) : base(owner) { }

        public override void OnEnter()
        {
            // Restarts the double-click window on every entry.
            owner.currentTime = 0.0f;
        }

        public override void OnClick()
        {
            if (owner.lootPage.clickingItem == owner)
            {
                // A second click within doubleClickTime counts as a double click.
                owner.lootPage.OnItemDoubleClicked(owner);
                throw new LWChangeStateException(owner.IDLE);
            }
        }

		public override void OnUpdate()
		{
            // Keeps the position easing running in this state.
            base.OnUpdate();

			// Uses scaled time, so with a time scale of 0 the window never ends.
			owner.currentTime += Time.deltaTime;
			if (owner.currentTime >= owner.doubleClickTime)
			{
				throw new LWChangeStateException(owner.CLICKED);
			}
		}
	}
	
    /// <summary>
    /// Clicked, the states will change to show full description.
    /// </summary>
    private class Clicked : LootItemState
	{
		public Clicked(LootItem owner) : base(owner) { }
		
		public override void OnEnter()
		{
			owner.lootPage.OnItemClicked(owner);
		}
		
		public override void OnUpdate()
		{
            base.OnUpdate();

            // Lasts one update only: OnItemClicked fires on entry, then the item returns to IDLE.
            throw new LWChangeStateException(owner.IDLE);
		}
	}
}
