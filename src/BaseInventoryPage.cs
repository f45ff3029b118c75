/*
 * Defines the contract between inventory slots and the page that hosts them. Subclasses decide how
 * items are selected, discarded and handled, which slots allow those actions, and what happens
 * when a drag starts, ends or drops onto an object. Subclasses also assign the item-info popup
 * prefab, which is exposed read-only.
 */
using UnityEngine;

public abstract class BaseInventoryPage : ScrollPage
{

	public Transform horizontalDragLimit = null;
	public InventoryDragTarget dragTarget = null;

	protected GameObject itemInfoPopupPrefab = null;

	public GameObject ItemInfoPopupPrefab {
		get {
			return itemInfoPopupPrefab;
		}
	} 

	public abstract void SlotSelected(InventorySlot slot);

	public abstract ItemInfoPopup.DiscardResult DiscardItemCallback(LWItem item, int count = 1);

	public abstract ItemInfoPopup.HandleResult HandleItemCallback(LWItem item, int count = 1);

	public abstract bool CanHandleSlot(InventorySlot slot);

	public abstract bool CanDiscardSlot(InventorySlot slot);

	public abstract void SlotDraggedStart(InventorySlot slot);

	public abstract void SlotDraggedEnd(InventorySlot slot);

	public abstract void PerformDrop(InventorySlot source, GameObject destObj);

	public abstract bool IsSelected(InventorySlot slot);

	public abstract bool IsCurrentBag(ItemContainerSlot slot);
}
