/*
 * Maps one UI slot onto one index of Equipment.MerchantInfiniteChest, so every read and write goes
 * straight through to that container. ConfigSlot must be called first: until then the index is -1,
 * GetContent returns null and SetContent throws. Drop and GetDropRemainder share one private
 * routine, and GetDropRemainder runs it in simulate mode so the caller learns the leftover without
 * the chest changing.
 */
using UnityEngine;

/// <summary>
/// A slot of the merchant's chest (the player's infinite deposit), showing the item kept at its index.
/// </summary>
public class ShopChestContentSlot : InventorySlot {

    public UISprite disabler;
    public InventoryStackCounter stackCounter;

    /// <summary>
    /// -1 marks an unconfigured slot; GetContent treats any index outside 0..Slots-1 as empty.
    /// </summary>
    private int slot = -1;

    private LWItemContainer Chest {
        get { return Equipment.MerchantInfiniteChest; }
    }

    public void ConfigSlot(int slotId) {
        slot = slotId;
    }

    public override LWItem GetContent() {
        if (slot <= -1 || slot >= Chest.Slots) {
            return null;
        }
        return Chest.GetSlotContent(slot);
    }

    public override void SetContent(LWItem item) {
        if (slot > -1 && slot < Chest.Slots) {
            Chest.AddItemAt(item, slot);
        } else {
            throw new System.Exception(string.Format("Cannot set content for slot {0}: slot not correctly configured", slot));
        }
    }

    public override LWItem RemoveContent() {
        return Chest.RemoveItemAt(slot);
    }

    public override bool CanAcceptDrop(LWItem droppedItem) {
        // A container that holds anything is refused outright; an empty one falls through to the
        // chest's own content rules.
        var bag = droppedItem as LWItemContainer;
        if (bag != null && bag.UsedSlots > 0) {
            return false;
        }
        return Chest.IsAllowedContent(droppedItem);
    }

    public override LWItem GetDropRemainder(LWItem droppedItem) {
        return Drop(droppedItem, true);
    }

    public override bool IsAllowedRemainder(LWItem item) {
        return Chest.IsAllowedContent(item);
    }

    public override bool CanBeEmpty() {
        return true;
    }

    public override LWItem Drop(LWItem droppedItem) {
        return Drop(droppedItem, false);
    }

    protected override float GetIconScaleFactor() {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ShopChestContentSlot/IconScaleFactor", 0f);
    }

    protected override float GetIconDraggedScaleFactor() {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ShopChestContentSlot/IconDraggedScaleFactor", 0f);
    }

    protected override float GetFillerDraggedScaleFactor() {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ShopChestContentSlot/FillerDraggedScaleFactor", 0f);
    }

    // Same rules as a bag slot: stack onto the same item, else swap.
    private LWItem Drop(LWItem droppedItem, bool simulate) {
        var current = GetContent();
        LWItem remainder = null;

        // An empty slot takes the whole item, so nothing is left over; in simulate mode the chest
        // is not touched.
        if (IsEmpty) {
            if (!simulate) {
                Chest.AddItemAt(droppedItem, slot);
            }
            return null;
        }

        if (current.Prototype == droppedItem.Prototype && current.StackCounter < current.MaxStack) {
            // The part that does not fit. Example: current stack 7 with MaxStack 10 and 5 dropped
            // gives room 3 and remaining 2, so a new stack of 2 is returned, the dropped item
            // drops to 3 and the slot becomes 10; with 2 dropped the result clamps to 0 and no
            // remainder is made.
            var remaining = Mathf.Clamp(droppedItem.StackCounter - (current.MaxStack - current.StackCounter), 0, int.MaxValue);
            if (remaining > 0) {
                remainder = current.Prototype.Instantiate();
                remainder.StackCounter = remaining;
                if (!simulate) {
                    // Lowering the dropped count first makes the addition below add only what
                    // fits.
                    droppedItem.StackCounter = droppedItem.StackCounter - remaining;
                }
            }
            if (!simulate) {
                current.StackCounter = current.StackCounter + droppedItem.StackCounter;
            }
            return remainder;
        }

        // A different item, or a full stack of the same one, is swapped: the current item is
        // handed back as the remainder and the dropped one takes its index.
        remainder = current;
        if (!simulate) {
            Chest.RemoveItemAt(slot);
            Chest.AddItemAt(droppedItem, slot);
        }
        return remainder;
    }
}
