/*
 * Runs a drag-and-drop item screen that moves items between bag slots, a grid showing the chosen
 * bag's contents, a single chest drop slot and a scrolling list of chest rows of five slots each.
 * Awake caches the slots and hooks the list callbacks. InitMerchantData builds the chest rows and
 * must run before InitInventory, whose SetChestContent walks that row list. During a drag,
 * SlotDraggedStart fills allowedDrops, PerformDrop accepts only a destination found in that set,
 * and SlotDraggedEnd clears it. After any chest change, UpdateShopChest grows or shrinks the rows
 * to follow how many chest slots are used.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Content;

public class IngameDepositTab : MonoBehaviour {

    public BaseInventoryPage merchantPage;
    public GameObject itemsListRoot;

    /// <summary>
    /// Filled once in Awake, including inactive children, so slots hidden at startup still take
    /// part.
    /// </summary>
    ItemContainerSlot[] bagSlots;
    BagContentSlot[] bagContentSlots;
    ShopChestSlot shopChestSlot;
    /// <summary>
    /// Holds the slots of every chest row in row order; it is rebuilt by InitMerchantData and grown
    /// or shrunk in step with the rows by UpdateShopChest.
    /// </summary>
    List<ShopChestContentSlot> shopChestContentSlots;

    /// <summary>
    /// Destinations that passed IsAllowedDrop when the current drag began; it stays valid only
    /// until SlotDraggedEnd clears it.
    /// </summary>
    HashSet<InventorySlot> allowedDrops;

    ItemContainerSlot backpackSlot;
    ItemContainerSlot currentBagSlot;
    InventorySlot selectedSlot;
    Merchant currentMerchant;


    /// <summary>
    /// Selecting a container slot switches the content grid to that bag; every other non-empty
    /// enabled slot is then faded so the selection stands out.
    /// </summary>
    public void SlotSelected(InventorySlot slot) {
        selectedSlot = slot;
        if (selectedSlot is ItemContainerSlot) {
            SetCurrentBag(selectedSlot as ItemContainerSlot);
        }

        FadeAllSlots(selectedSlot);
    }

    /// <summary>
    /// A different selection is dropped first so it is not left emphasized during the drag. Grid
    /// slots allow a swap only when the dragged slot is itself a grid slot, and the chest slot is
    /// not offered as a target when dragging out of the chest list.
    /// </summary>
    public void SlotDraggedStart(InventorySlot slot) {
        if (selectedSlot != null && selectedSlot != slot) {
            selectedSlot.OnEvent(s => s.Deemphasize());
            selectedSlot = null;
        }

        bool isShopListElement = slot is BagContentSlot;
        bool isShopChestElement = slot is ShopChestContentSlot;

        foreach (ItemContainerSlot bag in bagSlots) {
            if (IsAllowedDrop(slot, bag, false)) {
                allowedDrops.Add(bag);
            }
        }
        foreach (BagContentSlot bagContent in bagContentSlots) {
            if (IsAllowedDrop(slot, bagContent, isShopListElement)) {
                allowedDrops.Add(bagContent);
            }
        }
        if (!isShopChestElement && IsAllowedDrop(slot, shopChestSlot, false)) {
            allowedDrops.Add(shopChestSlot);
        }
        // Chest row slots always allow swapping but must lie inside the list's visible bounds, so
        // rows scrolled out of view are never targets.
        var shopItemList = itemsListRoot.GetComponent<ShopItemList>();
        foreach (ShopChestContentSlot chestContent in shopChestContentSlots) {
            if (IsAllowedDrop(slot, chestContent, true, shopItemList)) {
                allowedDrops.Add(chestContent);
            }
        }
        ShowDropInfo(slot);
    }

    public void SlotDraggedEnd(InventorySlot slot) {
        allowedDrops.Clear();
        HideDropInfo(slot);
    }

    /// <summary>
    /// The remainder returned by Drop, either a swapped item or a leftover, goes back into the
    /// source, and the grid, chest rows and selection are then brought back in line with the new
    /// contents.
    /// </summary>
    public void PerformDrop(InventorySlot source, GameObject destObj) {
        InventorySlot dest = null;

        var dragDestList = destObj != null ? destObj.GetComponent<ShopItemList>() : null;
        // Chest row slots have no collider of their own, so a drop on the list is resolved to the
        // slot under the drag target's position; a drop on any other list object gives no
        // destination.
        if (dragDestList != null) {
            if (dragDestList == itemsListRoot.GetComponent<ShopItemList>()) {
                var collider2d = dragDestList.GetColliderAt(merchantPage.dragTarget.transform.position);
                if (collider2d != null) {
                    dest = collider2d.GetComponent<InventorySlot>();
                }
            }
        } else {
            dest = destObj != null ? destObj.GetComponent<InventorySlot>() : null;
        }

        bool isValidDest = dest != null && allowedDrops.Contains(dest);
        if (isValidDest) {
            var player = LWApplication.GetInstance().CurrentPlayerState;

            // The source is emptied before Drop, so the destination sees its own content; any
            // remainder is put back into the source.
            LWItem lwSource = source.RemoveContent();
            LWItem lwDestRemainder = dest.Drop(lwSource);
            bool hasDestRemainder = lwDestRemainder != null;
            if (hasDestRemainder) {
                source.SetContent(lwDestRemainder);
            }

            player.Health.Refresh(false);
            player.Endurance.Refresh(false);
            player.KaiPower.Refresh(false);

            // When the shown bag is moved or replaced, the grid is rebuilt for the bag now in the
            // destination slot, skipping the source grid slot, which FixContentSlot configures
            // afterwards.
            if (dest is ItemContainerSlot) {
                if (source == currentBagSlot || dest == currentBagSlot) {
                    SetCurrentBag(dest as ItemContainerSlot, source as BagContentSlot);
                }
            } else if (dest is ShopChestSlot || dest is ShopChestContentSlot) {
                // If the shown bag went into the chest, the grid falls back to the backpack so it
                // never shows a bag that is no longer carried.
                if (source == currentBagSlot) {
                    SetCurrentBag(backpackSlot);
                }
            }
            // A drop on the chest slot can land in any chest row slot, so all chest row slots are
            // configured again.
            if (dest is ShopChestSlot) {
                SetChestContent();
            }

            dest.OnEvent(s => s.ContentChanged());
            source.OnEvent(s => s.StopDrag(true));
            source.OnEvent(s => s.ContentChanged());

            // This reconfigures only the source slot when it is a grid slot; for any other source
            // the cast gives null and the method does nothing.
            FixContentSlot(dest as ItemContainerSlot, source as BagContentSlot);

            // The selection survives only when the source still holds its own item; a swap or an
            // emptied source clears it.
            if (source == selectedSlot) {
                if (source.IsEmpty || hasDestRemainder) {
                    selectedSlot = null;
                } else {
                    source.OnEvent(s => s.Select());
                }
            }
            SlotDraggedEnd(source);

            PlayDropSound(source, lwSource, dest, lwDestRemainder);

            if (source is ShopChestContentSlot || dest is ShopChestContentSlot
                || (dest is ShopChestSlot)) {
                UpdateShopChest();
            }
            // True whenever an item crosses between the chest and a slot outside it; moves from
            // one chest row slot to another skip the ammo check.
            bool isDepositFromDeposit = !(source is ShopChestContentSlot) && (dest is ShopChestSlot || dest is ShopChestContentSlot);
            bool isWithdrawFromDeposit = (source is ShopChestContentSlot) && !(dest is ShopChestContentSlot);
            if (isDepositFromDeposit || isWithdrawFromDeposit) {
                var equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
                equipment.FixRangedWeaponAmmoLevel(false);
            }
        } else {
            source.OnEvent(s => s.StopDrag(false));
        }
    }

    public bool IsSelected(InventorySlot slot) {
        return slot != null && selectedSlot == slot;
    }

    public bool IsCurrentBag(ItemContainerSlot slot) {
        return slot != null && currentBagSlot == slot;
    }

    /// <summary>
    /// The row count comes from the used chest slots, and the chest is sized to five slots per row;
    /// for example, 12 used slots give 12 / 5 + 3 = 5 rows and a minimum size of 25. New row slots
    /// are only collected here and are configured later by SetChestContent.
    /// </summary>
    public void InitMerchantData(Merchant m) {
        currentMerchant = m;
        var skillList = itemsListRoot.GetComponent<ShopItemList>();
        skillList.Init();

        var chestPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementChest);

        if (shopChestContentSlots == null) {
            shopChestContentSlots = new List<ShopChestContentSlot>();
        }
        shopChestContentSlots.Clear();

        GameObject chestRow;
        ShopChestContentMultiSlot chestMultiSlot;

        var equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
        int rows = GetRequiredRows(equipment.MerchantInfiniteChest.UsedSlots);
        int size = GetRequiredSlots(equipment.MerchantInfiniteChest.UsedSlots);
        equipment.MerchantInfiniteChest.SetMinSize(size);
        for (int i = 0; i < rows; i++) {
            chestRow = Instantiate(chestPrefab) as GameObject;
            var animPlayer = new ContentAnimationPlayer(chestRow, "Intro");
            animPlayer.SkipAnimation();
            // Rows are named Row00, Row01 and so on by their index.
            chestRow.name = string.Format("Row{0:D2}", i);
            chestMultiSlot = chestRow.GetComponent<ShopChestContentMultiSlot>();

            for (int slot = 0; slot < chestMultiSlot.slots.Length; slot++) {
                chestMultiSlot.slots[slot].parent = merchantPage;
                shopChestContentSlots.Add(chestMultiSlot.slots[slot]);
            }
            skillList.Add(chestRow.transform);
        }
    }

    /// <summary>
    /// Rows are deactivated first because Destroy only completes at the end of the frame, so they
    /// vanish at once. The chest slot list is left as it is and cleared by the next
    /// InitMerchantData.
    /// </summary>
    public void ClearMerchantData() {
        var itemList = itemsListRoot.GetComponent<ShopItemList>();
        var objectsToRemove = itemList.RemoveAll();
        foreach (var objToRemove in objectsToRemove) {
            objToRemove.gameObject.SetActive(false);
            GameObject.Destroy(objToRemove.gameObject);
        }
        currentMerchant = null;
    }

    /// <summary>
    /// The backpack is enabled but not draggable, Bag1 and Bag2 are enabled and draggable, and
    /// every other container slot starts disabled. A Backpack slot must exist, or the Select call
    /// below fails on null.
    /// </summary>
    public void InitInventory() {
        backpackSlot = null;
        currentBagSlot = null;
        selectedSlot = null;
        for (int i = 0; i < bagSlots.Length; i++) {
            switch (bagSlots[i].containerType) {
                case ItemContainerSlot.ContainerType.Backpack:
                    InitializeBagSlot(i, true, false);
                    backpackSlot = bagSlots[i];
                    break;
                case ItemContainerSlot.ContainerType.Bag1:
                case ItemContainerSlot.ContainerType.Bag2:
                    InitializeBagSlot(i, true, true);
                    break;
                default:
                    InitializeBagSlot(i, false, true);
                    break;
            }
        }
        InitializeShopChestSlot(shopChestSlot);
        SetChestContent();

        backpackSlot.OnEvent(s => s.Select());
        // This clears any emphasis left over from earlier use of the screen.
        OnClick();
    }

    /// <summary>
    /// Expects children named InventoryRoot/BagRoot, InventoryRoot/BagContentRoot and
    /// ChestRoot/Chest; a missing one yields null and the next lookup throws.
    /// </summary>
    private void Awake() {
        var inventoryRoot = transform.FindChild("InventoryRoot");
        var bagRoot = inventoryRoot.FindChild("BagRoot");
        var bagContentRoot = inventoryRoot.FindChild("BagContentRoot");
        var chestRoot = transform.FindChild("ChestRoot");
        var chestSlot = chestRoot.FindChild("Chest");

        bagSlots = bagRoot.GetComponentsInChildren<ItemContainerSlot>(true);
        bagContentSlots = bagContentRoot.GetComponentsInChildren<BagContentSlot>(true);
        shopChestSlot = chestSlot.GetComponent<ShopChestSlot>();
        allowedDrops = new HashSet<InventorySlot>();

        var itemList = itemsListRoot.GetComponent<ShopItemList>();
        // Taps and list scrolls that no slot handles clear all emphasis; holding an item for 0.15
        // seconds starts a slot drag through OnChestSlotDragStart.
        itemList.OnClickUnconsumed = OnClick;
        itemList.OnListDragStart = OnClick;
        itemList.OnItemDragStart = OnChestSlotDragStart;
        itemList.ItemDragTimeout = 0.15f;
    }

    /// <summary>
    /// When the screen is shown again with a merchant already set, the rows are resized to match
    /// the chest's current use.
    /// </summary>
    private void OnEnable() {
        if (currentMerchant != null) {
            UpdateShopChest();
        }
    }

    /// <summary>
    /// Disabling before ContentChanged and then enabling again resets the slot's visual state
    /// before the refresh; a disabled slot is skipped by AllEnabledSlots.
    /// </summary>
    private void InitializeBagSlot(int index, bool isEnabled, bool isDraggable) {
        bagSlots[index].OnEvent(s => s.Disable());
        bagSlots[index].OnEvent(s => s.ContentChanged());
        if (isEnabled) {
            bagSlots[index].OnEvent(s => s.Enable());
        }
        bagSlots[index].SetDraggable(isDraggable);
        bagSlots[index].SetSelectable(true);
        bagSlots[index].UseCollider(true);
    }

    private void InitializeBagContent(BagContentSlot bagContentSlot, int slotId, bool isEnabled, bool isDraggable, LWItemContainer bag) {
        bagContentSlot.OnEvent(s => s.Disable());
        bagContentSlot.ConfigSlot(bag, slotId);
        bagContentSlot.OnEvent(s => s.ContentChanged());
        if (isEnabled) {
            bagContentSlot.OnEvent(s => s.Enable());
        }
        bagContentSlot.SetDraggable(isDraggable);
        bagContentSlot.SetSelectable(true);
        bagContentSlot.UseCollider(true);
    }

    private void InitializeShopChestSlot(ShopChestSlot shopChestSlot) {
        shopChestSlot.OnEvent(s => s.Disable());
        shopChestSlot.OnEvent(s => s.ContentChanged());
        shopChestSlot.OnEvent(s => s.Enable());
        shopChestSlot.SetDraggable(false);
        shopChestSlot.SetSelectable(false);
        shopChestSlot.UseCollider(true);
    }

    /// <summary>
    /// UseCollider(false) relies on PerformDrop resolving hits on chest row slots through the list.
    /// </summary>
    private void InitializeShopChestContentSlot(int index) {
        shopChestContentSlots[index].OnEvent(s => s.Disable());
        shopChestContentSlots[index].ConfigSlot(index);
        shopChestContentSlots[index].OnEvent(s => s.ContentChanged());
        shopChestContentSlots[index].OnEvent(s => s.Enable());
        shopChestContentSlots[index].SetDraggable(true);
        shopChestContentSlots[index].SetSelectable(true);
        shopChestContentSlots[index].UseCollider(false);
    }

    private void SetChestContent() {
        for (int i = 0; i < shopChestContentSlots.Count; i++) {
            InitializeShopChestContentSlot(i);
        }
    }

    private void OnClick() {
        DeemphasizeAllSlots(null);
    }

    /// <summary>
    /// A drag is started only for a slot that holds an item; returning false leaves the gesture to
    /// the list.
    /// </summary>
    private bool OnChestSlotDragStart(GameObject slotObject) {
        var slot = slotObject.GetComponent<InventorySlot>();
        if (slot != null && slot.GetContent() != null) {
            slotObject.SendMessage("OnDrag", new Vector2(-2f, 2f));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Besides clearing emphasis, this forgets the selection unless the selection is the exempt
    /// slot.
    /// </summary>
    private void DeemphasizeAllSlots(InventorySlot exceptThis) {
        foreach (var slot in AllEnabledSlots()) {
            if (slot != exceptThis && slot.IsEmphasized) {
                slot.OnEvent(ss => ss.Deemphasize());
            }
        }
        if (selectedSlot != null && selectedSlot != exceptThis) {
            selectedSlot = null;
        }
    }

    private void FadeAllSlots(InventorySlot exceptThis) {
        foreach (var slot in AllEnabledSlots()) {
            if (slot != exceptThis && !slot.IsEmpty) {
                slot.OnEvent(ss => ss.Fade());
            }
        }
    }

    /// <summary>
    /// Lazily yields bag slots, grid slots, the chest slot and then chest row slots, checking
    /// IsEnabled at the moment each one is reached.
    /// </summary>
    private IEnumerable<InventorySlot> AllEnabledSlots() {
        foreach (var itemSlot in bagSlots) {
            if (itemSlot.IsEnabled) {
                yield return itemSlot;
            }
        }
        foreach (var bagSlot in bagContentSlots) {
            if (bagSlot.IsEnabled) {
                yield return bagSlot;
            }
        }
        if (shopChestSlot.IsEnabled) {
            yield return shopChestSlot;
        }
        foreach (var chestSlot in shopChestContentSlots) {
            if (chestSlot.IsEnabled) {
                yield return chestSlot;
            }
        }
    }

    /// <summary>
    /// Grid position maps to bag index row * maxCols + col. For a 6-slot bag, maxCols is 3: row 1,
    /// col 2 gives index 5 and is enabled, row 2, col 0 gives 6 and is disabled, and any slot with
    /// col 3 or more is disabled. The bag slot must hold an LWItemContainer, or bag.Slots throws.
    /// </summary>
    private void SetCurrentBag(ItemContainerSlot bagSlot, BagContentSlot dontUpdateThis = null) {
        currentBagSlot = bagSlot;

        var bag = currentBagSlot.GetContent() as LWItemContainer;
        int maxCols = GetMaxCols(bag.Slots);

        foreach (var bagContentSlot in bagContentSlots) {
            if (bagContentSlot == dontUpdateThis) {
                continue;
            }
            if (bagContentSlot.col < maxCols) {
                int i = bagContentSlot.row * maxCols + bagContentSlot.col;
                if (i < bag.Slots) {
                    InitializeBagContent(bagContentSlot, i, true, true, bag);
                } else {
                    InitializeBagContent(bagContentSlot, -1, false, true, null);
                }
            } else {
                InitializeBagContent(bagContentSlot, -1, false, true, null);
            }
        }
    }

    /// <summary>
    /// Uses the same index mapping as SetCurrentBag but for one slot only; Array.IndexOf returns -1
    /// for null, so a non-grid source is skipped.
    /// </summary>
    private void FixContentSlot(ItemContainerSlot bagSlot, BagContentSlot contentSlot) {
        var bag = currentBagSlot.GetContent() as LWItemContainer;
        int maxCols = GetMaxCols(bag.Slots);

        bool isBagContentSlot = Array.IndexOf(bagContentSlots, contentSlot) >= 0;
        if (isBagContentSlot) {
            if (contentSlot.col < maxCols) {
                int i = contentSlot.row * maxCols + contentSlot.col;
                if (i < bag.Slots) {
                    InitializeBagContent(contentSlot, i, true, true, bag);
                } else {
                    InitializeBagContent(contentSlot, -1, false, true, null);
                }
            } else {
                InitializeBagContent(contentSlot, -1, false, true, null);
            }
        }
    }

    /// <summary>
    /// Both slots must be enabled and different, and the destination must accept the item. If there
    /// is a remainder, the source must be able to take it, and a remainder equal to the
    /// destination's current content is a swap that needs swapAllowed. With no remainder, the
    /// source must be allowed to become empty.
    /// </summary>
    private bool IsAllowedDrop(InventorySlot source, InventorySlot dest, bool swapAllowed) {
        if (source.IsEnabled && dest.IsEnabled && source != dest) {
            var lwSource = source.GetContent();
            if (dest.CanAcceptDrop(lwSource)) {
                var lwDestRemainder = dest.GetDropRemainder(lwSource);
                bool hasDestRemainder = lwDestRemainder != null;
                if (hasDestRemainder && source.IsAllowedRemainder(lwDestRemainder)) {
                    if (lwDestRemainder != dest.GetContent() || swapAllowed) {
                        return true;
                    }
                } else if (!hasDestRemainder && source.CanBeEmpty()) {
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsAllowedDrop(InventorySlot source, InventorySlot dest, bool swapAllowed, ShopItemList list) {
        if (list.ContainsInBounds(dest.collider)) {
            return IsAllowedDrop(source, dest, swapAllowed);
        }
        return false;
    }

    /// <summary>
    /// The dragged slot is left as it is, and every other enabled slot is marked as a valid or
    /// invalid target.
    /// </summary>
    private void ShowDropInfo(InventorySlot exceptThis) {
        foreach (var slot in AllEnabledSlots()) {
            if (slot != exceptThis) {
                if (allowedDrops.Contains(slot)) {
                    slot.OnEvent(ss => ss.ShowCanDropInfo());
                } else {
                    slot.OnEvent(ss => ss.ShowCannotDropInfo());
                }
            }
        }
    }

    /// <summary>
    /// When a selection exists, non-empty slots go back to faded, matching the state SlotSelected
    /// set up; otherwise everything is deemphasized.
    /// </summary>
    private void HideDropInfo(InventorySlot exceptThis) {
        foreach (var slot in AllEnabledSlots()) {
            if (slot != exceptThis) {
                if (selectedSlot != null && !slot.IsEmpty) {
                    slot.OnEvent(ss => ss.Fade());
                } else {
                    slot.OnEvent(ss => ss.Deemphasize());
                }
            }
        }
    }

    /// <summary>
    /// Growing adds rows until the required count is reached and configures each new slot at once.
    /// Shrinking removes rows from the end only while TryShrinkShopChest agrees, so rows that still
    /// hold items stay; for example, dropping from 27 used slots (8 rows) to 8 (4 rows) removes up
    /// to four rows.
    /// </summary>
    private void UpdateShopChest() {
        var shopChest = LWApplication.GetInstance().CurrentPlayerState.Equipment.MerchantInfiniteChest;

        var itemList = itemsListRoot.GetComponent<ShopItemList>();
        int rows = GetRequiredRows(shopChest.UsedSlots);
        int size = GetRequiredSlots(shopChest.UsedSlots);

        if (itemList.Count < rows) {
            shopChest.SetMinSize(size);
            var chestPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementChest);
            while (itemList.Count < rows) {
                GameObject chestRow = Instantiate(chestPrefab) as GameObject;
                var animPlayer = new ContentAnimationPlayer(chestRow, "Intro");
                animPlayer.SkipAnimation();
                chestRow.name = string.Format("Row{0:D2}", itemList.Count);
                var chestMultiSlot = chestRow.GetComponent<ShopChestContentMultiSlot>();

                for (int slot = 0; slot < chestMultiSlot.slots.Length; slot++) {
                    chestMultiSlot.slots[slot].parent = merchantPage;
                    shopChestContentSlots.Add(chestMultiSlot.slots[slot]);
                    InitializeShopChestContentSlot(shopChestContentSlots.Count - 1);
                }
                itemList.Add(chestRow.transform);
            }
        } else if (itemList.Count > rows) {
            while (itemList.Count > rows) {
                if (TryShrinkShopChest()) {
                    var lastRow = itemList.RemoveLast();
                    var chestMultiSlot = lastRow.GetComponent<ShopChestContentMultiSlot>();
                    foreach (var slot in chestMultiSlot.slots) {
                        shopChestContentSlots.Remove(slot);
                    }
                    lastRow.gameObject.SetActive(false);
                    GameObject.Destroy(lastRow.gameObject);
                } else {
                    break;
                }
            }
            itemList.FixRootPosition();
        }

    }

    private bool TryShrinkShopChest() {
        var shopChest = LWApplication.GetInstance().CurrentPlayerState.Equipment.MerchantInfiniteChest;
        // Ten slots and a shrink of five: the last two rows of five must be empty, and only one
        // row is taken away, so an empty row is still left at the end.
        int shrinkValue = 10;
        for (int i = 0; i < shrinkValue; i++) {
            // With a 40-slot chest this checks indices 30 to 39; a chest with fewer than 10 slots
            // is never shrunk.
            int index = shopChest.Slots - shrinkValue + i;
            if (index >= 0) {
                var item = shopChest.GetSlotContent(index);
                if (item != null) {
                    return false;
                }
            } else {
                return false;
            }
        }
        shopChest.ShrinkBy(5);
        return true;
    }

    /// <summary>
    /// The item that picks the sound is the moved item when the drop is onto a container slot,
    /// which counts as an equip. When a container slot is the source and a remainder came back, it
    /// is the returned item, also counted as an equip. Otherwise it is the moved item, counted as a
    /// plain drop.
    /// </summary>
    private void PlayDropSound(InventorySlot sourceSlot, LWItem sourceItem, InventorySlot destSlot, LWItem destItem) {
        bool isEquip;
        LWItem equipItem;

        if (destSlot is ItemContainerSlot) {
            equipItem = sourceItem;
            isEquip = true;
        } else if (sourceSlot is ItemContainerSlot && destItem != null) {
            equipItem = destItem;
            isEquip = true;
        } else {
            equipItem = sourceItem;
            isEquip = false;
        }

        // Tags are tested in this order and the first match wins, so an item tagged both Shield
        // and Weapon plays the shield sound.
        string sound = string.Empty;
        if (equipItem.HasTag(ItemTag.Shield)) {
            sound = "sfx_item_drop_s";
        } else if (equipItem.HasTag(ItemTag.Weapon) || equipItem.HasTag(ItemTag.Ammo)) {
            sound = "sfx_item_drop_w";
        } else if (equipItem.HasTag(ItemTag.Outfit)) {
            sound = "sfx_item_drop_a";
        } else if (equipItem.HasTag(ItemTag.Necklace) || equipItem.HasTag(ItemTag.Ring)) {
            sound = "sfx_item_drop_n";
        } else if (equipItem.HasTag(ItemTag.Potion) || equipItem.HasTag(ItemTag.Elixir)) {
            sound = "sfx_item_drop_p";
        } else if (equipItem.HasTag(ItemTag.Crafting) || equipItem.HasTag(ItemTag.Food) || equipItem.HasTag(ItemTag.Gadget)) {
            sound = "sfx_item_drop_c";
        } else if (equipItem.HasTag(ItemTag.Bag)) {
            // Only bags choose between an equip and a drop sound.
            sound = string.Format("sfx_item_{0}_b", isEquip ? "equip" : "drop");
        } else {
            sound = "sfx_item_drop_c";
        }

        if (!string.IsNullOrEmpty(sound)) {
            AudioManager.instance.PlaySound(sound);
        }
    }

    /// <summary>
    /// Gives the grid width for a bag size, for example 6 slots give 3 columns; sizes not listed,
    /// such as 10, 13 or 0, fall back to 5.
    /// </summary>
    private int GetMaxCols(int slots) {
        switch (slots) {
            case 1:
                return 1;
            case 2:
            case 4:
                return 2;
            case 3:
            case 5:
            case 6:
            case 9:
                return 3;
            case 7:
            case 8:
            case 11:
            case 12:
            case 16:
                return 4;
            default:
                return 5;
        }
    }

    /// <summary>
    /// Three spare rows are kept beyond the full rows of five used slots, with at least four rows
    /// in total; 0 to 4 used slots give 3, which is raised to 4, and 5 used slots also give 4.
    /// </summary>
    private int GetRequiredRows(int slots) {
        int rows = (slots / 5) + 3;
        if (rows == 3) {
            rows++;
        }
        return rows;
    }

    /// <summary>
    /// The chest size matching the row count, at five slots per row.
    /// </summary>
    private int GetRequiredSlots(int slots) {
        return GetRequiredRows(slots) * 5;
    }
}
