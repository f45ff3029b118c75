/*
 * Shows the current save's loot set as a vertical list of item widgets and moves items from it
 * into the player's equipment, or discards them. InitializePage builds one LootItem widget per
 * loot item and records each slot's Y position. The take, discard, take-all and discard-all paths
 * change lootSet.items and the widget list together, then UpdateItemPositionTargets shifts the
 * remaining widgets into the freed slots. Popups built from the item info prefab call back into
 * DiscardItem, TakeItem and OnItemInfoClosed. When no items remain, the loot gold is added to the
 * player and outputDelegate(null) leaves the page.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class LootPage : ScrollPage
{
    public GameObject lootItemPrefab;
    /// <summary>
    /// Split into four equal slots by InitializePage; the first slot sits at half this height.
    /// </summary>
    public float itemAreaHeight;
    public GameObject takeAllButton;
    public GameObject discardAllButton;

    [HideInInspector]
    public LootItem clickingItem;

    private GameObject itemInfoPopupPrefab;
    private Transform contentRoot;
    private UniTextBox goldAmount;
    private Transform lootItemsRoot;
    /// <summary>
    /// One widget per entry of the loot set; GetLootItem maps an LWItem back to its widget by
    /// reference.
    /// </summary>
    private List<LootItem> items;
    /// <summary>
    /// Slot Y positions fixed at page start; entry i is the target of whichever widget is currently
    /// at index i.
    /// </summary>
    private List<float> itemsYPositions;
    /// <summary>
    /// Invoked with null to leave the page; OnItemInfoClosed clears it so that path leaves only
    /// once.
    /// </summary>
    private Action<object> outputDelegate;

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.Loot;
    }

    /// <summary>
    /// Needs Awake to have found goldAmount and lootItemsRoot; throws if the save has no current
    /// loot set.
    /// </summary>
    public override void InitializePage(object inputData, Action<object> outputDelegate)
    {
        this.outputDelegate = outputDelegate;
        items = new List<LootItem>();
        itemsYPositions = new List<float>();

        LootSet lootSet = LWApplication.GetInstance().CurrentSave.GetCurrentLootSet();
        if (lootSet == null)
        {
            throw new Exception("No loot set found!");
        }

        goldAmount.text = lootSet.money.ToString();
        goldAmount.FormatText();

        clickingItem = null;

        // For itemAreaHeight 400 the span is 100, so items land at Y 200, 100, 0 and -100.
        float itemVerticalSpan = itemAreaHeight / 4.0f;
        float itemY = itemAreaHeight / 2;

        for (int i = 0; i < lootSet.items.Count; i++)
        {
            float currentY = itemY - i * itemVerticalSpan;
            itemsYPositions.Add(currentY);
            LWItem item = lootSet.items[i];
            GameObject instance = Instantiate(lootItemPrefab) as GameObject;
            LootItem lootItem = instance.GetComponent<LootItem>();
            items.Add(lootItem);

            lootItem.SetData(this, item);
            // Transform
            instance.transform.parent = lootItemsRoot;
            instance.transform.rotation = Quaternion.identity;
            instance.transform.localPosition = new Vector3(0.0f, currentY, 0.0f);
            // The target starts equal to the placed position, so a widget only moves once
            // UpdateItemPositionTargets gives it a new slot.
            lootItem.SetTargetY(currentY);
            instance.transform.localScale = Vector3.one;

            lootItem.UpdateState();
        }

        // Ended in FinalizePage.
        Flurry.BeginTimedEvent("PAGE_LOOT", "node", Book.Instance.GetCurrentNodeLongId());
    }

    // Called by discard and take all
    public ItemInfoPopup.DiscardResult DiscardItem(LWItem item, int count = 1)
    {
        LootItem lootItem = GetLootItem(item);
        // A partial count only lowers the stack, e.g. stack 5 with count 2 leaves 3. A count equal
        // to or above the stack removes the whole entry. The result is always Success.
        if (count < item.StackCounter)
        {
            item.StackCounter -= count;
            lootItem.UpdateState();
        }
        else
        {
            LootSet lootSet = LWApplication.GetInstance().CurrentSave.GetCurrentLootSet();
            lootSet.items.Remove(item);
            // The widget leaves the list before the reflow so the widgets after it move up one
            // slot.
            items.Remove(lootItem);
            Destroy(lootItem.gameObject);
            UpdateItemPositionTargets();
        }
        AudioManager.instance.PlaySound("sfx_item_discard");
        return ItemInfoPopup.DiscardResult.Success;
    }

    /// <summary>
    /// Makes no change on InventoryFull or CanOnlyTakeSome, so the caller can offer a smaller
    /// count. For example, with a stack of 10 and only 6 accepted, nothing moves and
    /// CanOnlyTakeSome is returned.
    /// </summary>
    private ItemInfoPopup.HandleResult TakeItem(LWItem item, int count = 1)
    {
        // A zero count throws rather than returning a result.
        if (count == 0)
            throw new Exception("Count cannot be zero!");

        PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
        LWEquipment inventory = playerState.Equipment;

        int availableCount = inventory.GetMaxAddableStack(item, count);
        if (availableCount == 0)
        {
            return ItemInfoPopup.HandleResult.InventoryFull;
        }
        else if (availableCount < count)
        {
            return ItemInfoPopup.HandleResult.CanOnlyTakeSome;
        }
        else
        {
            // Taking 3 of 10 creates a new instance from the prototype holding 3 and adds it,
            // while the loot entry keeps 7 and its widget is refreshed.
            if (item.StackCounter != count)
            {
                // Just moving some but not all items, create a duplicate
                LWItem taken = item.Prototype.Instantiate();
                taken.StackCounter = count;
                item.StackCounter -= count;
                inventory.AddItem(taken);

                LootItem lootItem = GetLootItem(item);
                lootItem.UpdateState();

                InventoryPage.PlayItemDropSound(item);
            }
            else
            {
                // The whole stack moves as the same object, so its widget is destroyed and the
                // list reflowed.
                LootSet lootSet = LWApplication.GetInstance().CurrentSave.GetCurrentLootSet();
                lootSet.items.Remove(item);
                inventory.AddItem(item);

                LootItem lootItem = GetLootItem(item);
                items.Remove(lootItem);
                Destroy(lootItem.gameObject);
                UpdateItemPositionTargets();

                InventoryPage.PlayItemDropSound(item);
            }
        }

        return ItemInfoPopup.HandleResult.Success;
    }

    public void OnItemClicked(LootItem item)
    {
        //
        // Show info popup
        //

        GameObject itemInfoPopupInstance = Instantiate(itemInfoPopupPrefab) as GameObject;
        ItemInfoPopup itemInfoPopup = itemInfoPopupInstance.GetComponent<ItemInfoPopup>();
        itemInfoPopupInstance.transform.position = BookstandFsm.Instance.CurrentCenterPosition;
        itemInfoPopup.Initialize(item.GetItem(), ItemInfoPopup.InfoType.OpenedFromLoot);
        // The popup drives the same DiscardItem and TakeItem paths as a double-click.
        itemInfoPopup.OnDiscardItem = DiscardItem;
        itemInfoPopup.OnHandleItem = TakeItem;
        itemInfoPopup.OnItemInfoClosed = OnItemInfoClosed;
    }

    public void OnItemDoubleClicked(LootItem item)
    {
        //
        // Move item from loot to player's inventory
        //

        ItemInfoPopup.HandleResult handleResult = TakeItem(item.GetItem(), item.GetItem().StackCounter);
        switch (handleResult)
        {
            case ItemInfoPopup.HandleResult.Success:
                {
                    clickingItem = null;
                    // If all items are moved, get out of loot page by taking all the gold and return the focus to the map.
                    if (items.Count == 0)
                    {
                        LWEquipment inventory = LWApplication.GetInstance().CurrentPlayerState.Equipment;
                        LootSet lootSet = LWApplication.GetInstance().CurrentSave.GetCurrentLootSet();
                        inventory.Gold += lootSet.money;
                        Achievements.IncreaseTotalEarnedGoldCrowns(lootSet.money);
                        lootSet.money = 0;
                        outputDelegate(null);
                    }
                }
                break;
            case ItemInfoPopup.HandleResult.InventoryFull:
                {
                    // Show popup to tell inventory is full
                    GameObject itemInfoPopupInstance = Instantiate(itemInfoPopupPrefab) as GameObject;
                    ItemInfoPopup itemInfoPopup = itemInfoPopupInstance.GetComponent<ItemInfoPopup>();
                    itemInfoPopupInstance.transform.position = BookstandFsm.Instance.CurrentCenterPosition;
                    itemInfoPopup.Initialize(null, ItemInfoPopup.InfoType.InventoryIsFull);
                    // Closing this popup only clears clickingItem; nothing is taken.
                    itemInfoPopup.OnItemInfoClosed = () => { clickingItem = null; };
                }
                break;
            case ItemInfoPopup.HandleResult.CanOnlyTakeSome:
                {
                    // Show item popup to allow user take some of the items
                    GameObject itemInfoPopupInstance = Instantiate(itemInfoPopupPrefab) as GameObject;
                    ItemInfoPopup itemInfoPopup = itemInfoPopupInstance.GetComponent<ItemInfoPopup>();
                    itemInfoPopupInstance.transform.position = BookstandFsm.Instance.CurrentCenterPosition;
                    // The popup lets the user pick a smaller count, which goes through TakeItem
                    // again.
                    itemInfoPopup.Initialize(item.GetItem(), ItemInfoPopup.InfoType.TakeMultipleItems);
                    itemInfoPopup.OnDiscardItem = DiscardItem;
                    itemInfoPopup.OnHandleItem = TakeItem;
                    itemInfoPopup.OnItemInfoClosed = OnItemInfoClosed;
                }
                break;
        }
    }

    /// <summary>
    /// Widget i gets slot i, so removing the second of three widgets moves the third from slot 2 to
    /// slot 1. The widget list never grows after InitializePage, so every index has a slot.
    /// </summary>
    private void UpdateItemPositionTargets()
    {
        for (int i = 0; i < items.Count; ++i)
        {
            items[i].SetTargetY(itemsYPositions[i]);
        }
    }

    public override void FocusLost()
    {
        Scroll.Instance.RestorePreviousContent();
    }

    public override void FinalizePage()
    {
        // items is null when InitializePage never ran.
        if (items != null)
        {
            foreach (LootItem item in items)
            {
                Destroy(item.gameObject);
            }
        }

        // Every component under the content root with an OnReset method gets the message; none is
        // required.
        contentRoot.BroadcastMessage("OnReset", SendMessageOptions.DontRequireReceiver);
        
        Flurry.EndTimedEvent("PAGE_LOOT");

        base.FinalizePage();
    }

    protected void Awake()
    {
        base.Awake();

        // These child paths must exist, or the lookups below dereference null.
        contentRoot = transform.FindChild("ContentRoot");
        goldAmount = contentRoot.FindChild("GoldRoot/GoldAmount").GetComponent<UniTextBox>();
        lootItemsRoot = contentRoot.FindChild("ItemRoot");

        UIEventListener listener;
        listener = UIEventListener.Get(takeAllButton);
        listener.onClick = OnTakeAllButtonClicked;
        listener = UIEventListener.Get(discardAllButton);
        listener.onClick = OnDiscardAllButtonClicked;
    }

    protected void Start()
    {
        base.Start();

        // Fetched once and reused for every popup this page opens.
        itemInfoPopupPrefab = BookResourceManager.GetPopupPrefab(PopupType.ItemInfoPopup);
    }

    // Handles the cases when user clicked an item again while that last item 
    // popup was closing
    private void OnItemInfoClosed()
    {
        clickingItem = null;

        // When items is null the page was never filled, so it is left at once without gold.
        if (items != null)
        {
            // If all items are moved, get out of loot page by taking all the gold and return the focus to the map.
            if (items.Count == 0 && outputDelegate != null)
            {
                LootSet lootSet = LWApplication.GetInstance().CurrentSave.GetCurrentLootSet();
                LWApplication.GetInstance().CurrentPlayerState.Equipment.Gold += lootSet.money;
                Achievements.IncreaseTotalEarnedGoldCrowns(lootSet.money);
                lootSet.money = 0;
                outputDelegate(null);
                // Cleared so a later close neither credits gold again nor leaves twice.
                outputDelegate = null;
            }
        }
        else
        {
            outputDelegate(null);
            outputDelegate = null;
        }
    }

    /// <summary>
    /// Moves stackable items, then one jewel and one bag, then the rest only if the equipment can
    /// take all of them together.
    /// </summary>
    private void OnTakeAllButtonClicked(GameObject sender)
    {
        //
        // Take all items that are currently dropped
        //

        LootSet lootSet = LWApplication.GetInstance().CurrentSave.GetCurrentLootSet();

        List<LWItem> stackable = new List<LWItem>();
        // Holds the last jewel seen; the loop overwrites earlier ones, which stay in the loot set
        // for the final step. The same applies to the bag below.
        LWJewel jewel = null;
        LWItemContainer bag = null;
        // First divide the item list into three category.
        // Those that are stackable.
        // Jewel.
        // Bags.
        // Weapons will be in stackable.
        foreach (LWItem item in lootSet.items)
        {
            // The stack check comes first, so a stackable jewel or bag goes with the stackable
            // items.
            if (item.MaxStack > 1)
            {
                stackable.Add(item);
            }
            // Is it a jewel?
            else if (item is LWJewel)
            {
                jewel = item as LWJewel;
            }
            // Is it a bag?
            else if (item is LWItemContainer)
            {
                bag = item as LWItemContainer;
            }
        }

        LWEquipment inventory = LWApplication.GetInstance().CurrentPlayerState.Equipment;
        // Move stackable items.
        foreach (LWItem item in stackable)
        {
            // The loop runs over the separate stackable list, so editing lootSet.items here is
            // allowed. An item that fails to stack is added back at the end of the loot set and
            // its widget is refreshed in place.
            lootSet.items.Remove(item);
            if (inventory.TryStackItem(item))
            {
                LootItem lootItem = GetLootItem(item);
                items.Remove(lootItem);
                Destroy(lootItem.gameObject);
            }
            else
            {
                lootSet.items.Add(item);
                GetLootItem(item).UpdateState();
            }
        }
        // Move jewel
        if (jewel != null && inventory.TryEquipJewel(jewel))
        {
            lootSet.items.Remove(jewel);
            LootItem lootItem = GetLootItem(jewel);
            items.Remove(lootItem);
            Destroy(lootItem.gameObject);
        }
        // Move bag
        if (bag != null && inventory.TryEquipBag(bag))
        {
            lootSet.items.Remove(bag);
            LootItem lootItem = GetLootItem(bag);
            items.Remove(lootItem);
            Destroy(lootItem.gameObject);
        }
        // One reflow after all the single removals above.
        UpdateItemPositionTargets();

        // Move the rest.
        if (inventory.CanAddItems(lootSet.items))
        {
            inventory.AddItems(lootSet.items);
            lootSet.items.Clear();
            
            inventory.Gold += lootSet.money;
            Achievements.IncreaseTotalEarnedGoldCrowns(lootSet.money);
            lootSet.money = 0;
            
            AudioManager.instance.PlaySound("sfx_item_take_all");

            outputDelegate(null);
        }
        else
        {
            GameObject itemInfoPopupInstance = Instantiate(itemInfoPopupPrefab) as GameObject;
            ItemInfoPopup itemInfoPopup = itemInfoPopupInstance.GetComponent<ItemInfoPopup>();
            itemInfoPopupInstance.transform.position = BookstandFsm.Instance.CurrentCenterPosition;
            itemInfoPopup.Initialize(null, ItemInfoPopup.InfoType.InventoryIsFull);
        }
    }

    /// <summary>
    /// Only asks for confirmation; DiscardAll runs once confirmed, and the close callback then
    /// leaves the page because the list is empty.
    /// </summary>
    private void OnDiscardAllButtonClicked(GameObject sender)
    {
        GameObject itemInfoPopupInstance = Instantiate(itemInfoPopupPrefab) as GameObject;
        ItemInfoPopup itemInfoPopup = itemInfoPopupInstance.GetComponent<ItemInfoPopup>();
        itemInfoPopupInstance.transform.position = BookstandFsm.Instance.CurrentCenterPosition;
        itemInfoPopup.Initialize(null, ItemInfoPopup.InfoType.ConfirmDiscardAll);
        itemInfoPopup.OnDiscardItem = null;
        itemInfoPopup.OnHandleItem = null;
        itemInfoPopup.OnItemInfoClosed = OnItemInfoClosed;
        itemInfoPopup.OnDiscardAllConfirmed = DiscardAll;
    }

    /// <summary>
    /// The items are destroyed, but the loot gold still goes to the player.
    /// </summary>
    private void DiscardAll()
    {
        LootSet lootSet = LWApplication.GetInstance().CurrentSave.GetCurrentLootSet();
        
        foreach (LootItem item in items)
        {
            Destroy(item.gameObject);
        }
        lootSet.items.Clear();
        
        LWEquipment inventory = LWApplication.GetInstance().CurrentPlayerState.Equipment;
        inventory.Gold += lootSet.money;
        Achievements.IncreaseTotalEarnedGoldCrowns(lootSet.money);
        lootSet.money = 0;
        items.Clear();
        AudioManager.instance.PlaySound("sfx_item_discard_all");

        UpdateItemPositionTargets();
    }

    private LootItem GetLootItem(LWItem item)
    {
        // Matches by reference and gives null when no widget holds the item.
        return items.Find(i => i.GetItem() == item);
    }
}
