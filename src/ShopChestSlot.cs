/*
 * A drop target with no content of its own: each drop goes into Equipment.MerchantInfiniteChest
 * and no remainder is ever handed back. SetContent forwards to Drop, GetContent always reports
 * empty and RemoveContent throws.
 */
using UnityEngine;

/// <summary>
/// The merchant's chest: items dropped on it are deposited in the first free slot of the player's infinite chest,
/// which grows by a row when it is full.
/// </summary>
public class ShopChestSlot : InventorySlot {

    /// <summary>
    /// Slots added to the chest each time a drop finds no room.
    /// </summary>
    private const int RowSize = 5;

    private LWItemContainer Chest {
        get { return Equipment.MerchantInfiniteChest; }
    }

    public override LWItem GetContent() {
        return null;
    }

    public override void SetContent(LWItem item) {
        Drop(item);
    }

    public override LWItem RemoveContent() {
        throw new System.Exception(string.Format("Can't remove content from {0}", name));
    }

    public override bool CanAcceptDrop(LWItem droppedItem) {
        var bag = droppedItem as LWItemContainer;
        if (bag != null && bag.UsedSlots > 0) {
            return false;
        }
        return Chest.IsAllowedContent(droppedItem);
    }

    /// <summary>
    /// Drop always takes the whole item, so there is never a leftover to report.
    /// </summary>
    public override LWItem GetDropRemainder(LWItem droppedItem) {
        return null;
    }

    public override bool IsAllowedRemainder(LWItem item) {
        return false;
    }

    public override bool CanBeEmpty() {
        return true;
    }

    public override LWItem Drop(LWItem droppedItem) {
        // A false result from AddItem is handled as no free slot: the chest grows by one row and
        // the item goes into the first new slot, whose index is the old size. Example: 10 full
        // slots give SetMinSize(15) and the item is placed at index 10.
        if (!Chest.AddItem(droppedItem)) {
            int free = Chest.Slots;
            Chest.SetMinSize(free + RowSize);
            Chest.AddItemAt(droppedItem, free);
        }
        return null;
    }

    protected override float GetIconScaleFactor() {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ShopChestSlot/IconScaleFactor", 0f);
    }

    protected override float GetIconDraggedScaleFactor() {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ShopChestSlot/IconDraggedScaleFactor", 0f);
    }

    protected override float GetFillerDraggedScaleFactor() {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ShopChestSlot/FillerDraggedScaleFactor", 0f);
    }
}
