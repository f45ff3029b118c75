/*
 * Runs an inventory page that lays out bag, bag-content, belt, single-item and ranged-ammo slots,
 * reacts to selection and drag callbacks from those slots, and moves items between them. Awake,
 * which is guarded so it runs once and is also called from InitializePage, finds the slot arrays.
 * InitializePage then configures every slot and starts with nothing emphasized. A drag start fills
 * allowedDrops through IsAllowedDrop, and a gesture drop is accepted only onto a slot in that set;
 * the move then refreshes player stats, rebuilds the bag grid and plays a sound. selectedSlot and
 * currentBagSlot are shared state that selection, drops and ContentChanged keep in step, and the
 * SetDisplayedContent coroutine switches between the inventory view and the model view.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryPage : BaseInventoryPage {
    public GameObject inventoryContent;
    public GameObject loneWolfModelContent;
    public GameObject loneWolfModelButton;

	public BookGuiButton infoButton;

	/// <summary>
	/// Container slots found under BagRoot. InitializePage picks the backpack and the two bag slots
	/// out of this array by their containerType.
	/// </summary>
	ItemContainerSlot[] bagSlots;

	/// <summary>
	/// A fixed grid of cells, each with a row and a col. SetCurrentBag maps these cells onto the
	/// slot indices of the current bag.
	/// </summary>
	BagContentSlot[] bagContentSlots;
	/// <summary>
	/// Belt cells. A cell is enabled only when its row is below the belt's slot count.
	/// </summary>
	BeltContentSlot[] beltContentSlots;
	SingleItemSlot[] singleItemSlots;

	WeaponAmmoSlot rangedWeaponAmmoSlot;

	ItemContainerSlot backpackSlot;
	/// <summary>
	/// The bag whose contents are shown in bagContentSlots. SetCurrentBag sets it, and
	/// ContentChanged clears it when the selected bag becomes empty.
	/// </summary>
	ItemContainerSlot currentBagSlot;

	/// <summary>
	/// Null means nothing is selected. This value drives whether the info button is enabled and
	/// which slots get faded.
	/// </summary>
	InventorySlot selectedSlot;

	// for fast access
	SingleItemSlot mainWeaponSlot;
	SingleItemSlot offhandWeaponSlot;
	SingleItemSlot rangedWeaponSlot;
	SingleItemSlot necklaceSlot;
	SingleItemSlot ring1Slot;
	SingleItemSlot ring2Slot;
	ItemContainerSlot bag1Slot;
	ItemContainerSlot bag2Slot;

	/// <summary>
	/// Starts true so the first SetDisplayedContent switches without animation. The coroutine sets
	/// it to false after each switch, and OnAnimationSkipped sets it back to true.
	/// </summary>
	bool skipContentAnimation = true;
	GameObject displayedContent = null;

	/// <summary>
	/// Filled in SlotDraggedStart and cleared in SlotDraggedEnd. The GameObject overload of
	/// PerformDrop rejects any destination that is not in this set.
	/// </summary>
	HashSet<InventorySlot> allowedDrops;

	// for lazy initialization
	bool awakeExecuted = false;
	
	#region Initialization

	public override ScrollPageType GetPageType() { return ScrollPageType.Inventory; }
	public override void InitializePage(object inputData, System.Action<object> outputDelegate) {
		// Awake is guarded by awakeExecuted, so calling it here makes sure the slot arrays and
		// allowedDrops exist before the code below uses them, and any second call does nothing.
		Awake();

		skipContentAnimation = true;
		// With skipContentAnimation true the coroutine never yields, so StartCoroutine finishes
		// the switch to the inventory view before returning.
		StartCoroutine(SetDisplayedContent(inventoryContent, null, null));
		
		// Bag and equipment fast-access fields are reassigned by the loops below, but these three
		// must be cleared here because no loop sets them back.
		backpackSlot = null;
		currentBagSlot = null;
		selectedSlot = null;
		
		LWEquipment equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		
		equipment.FixRangedWeaponAmmoLevel(false);
		
		// Backpack slots are enabled but not draggable, Bag1 and Bag2 are enabled and draggable,
		// and any other container type is disabled.
		for (int i = 0; i < bagSlots.Length; ++i) {
			switch (bagSlots[i].containerType) {
			case ItemContainerSlot.ContainerType.Backpack:
				InitializeBagSlot(i, true, false);
				this.backpackSlot = bagSlots[i];
				break;
			case ItemContainerSlot.ContainerType.Bag1:
				InitializeBagSlot(i, true, true);
				this.bag1Slot = bagSlots[i];
				break;
			case ItemContainerSlot.ContainerType.Bag2:
				InitializeBagSlot(i, true, true);
				this.bag2Slot = bagSlots[i];
				break;
			default:
				InitializeBagSlot(i, false, true);
				break;
			}
		}
		
		// Armor is enabled but not draggable. The other listed types are enabled, draggable and
		// cached for HandleItemCallback, and unlisted types are disabled.
		for (int i = 0; i < singleItemSlots.Length; ++i) {
			switch(singleItemSlots[i].itemType) {
			case SingleItemSlot.ItemType.Armor:
				InitializeSingleItemSlot(i, true, false);
				break;
			case SingleItemSlot.ItemType.MainWeapon:
				InitializeSingleItemSlot(i, true, true);
				this.mainWeaponSlot = singleItemSlots[i];
				break;
			case SingleItemSlot.ItemType.Necklace:
				InitializeSingleItemSlot(i, true, true);
				this.necklaceSlot = singleItemSlots[i];
				break;
			case SingleItemSlot.ItemType.OffHandWeapon:
				InitializeSingleItemSlot(i, true, true);
				this.offhandWeaponSlot = singleItemSlots[i];
				break;
			case SingleItemSlot.ItemType.RangedWeapon:
				InitializeSingleItemSlot(i, true, true);
				this.rangedWeaponSlot = singleItemSlots[i];
				break;
			case SingleItemSlot.ItemType.Ring1:
				InitializeSingleItemSlot(i, true, true);
				this.ring1Slot = singleItemSlots[i];
				break;
			case SingleItemSlot.ItemType.Ring2:
				InitializeSingleItemSlot(i, true, true);
				this.ring2Slot = singleItemSlots[i];
				break;
			default:
				InitializeSingleItemSlot(i, false, true);
				break;
			}
		}

		foreach (BeltContentSlot beltContentSlot in beltContentSlots) {
			// For example, a belt with 3 slots enables rows 0 to 2, while rows 3 and up are bound
			// to id -1 and stay disabled.
			if (beltContentSlot.row < equipment.Belt.Slots) {
				InitializeBeltContent(beltContentSlot, beltContentSlot.row, true, true);
			} else {
				InitializeBeltContent(beltContentSlot, -1, false, true);
			}
		}

		// Uses the same Disable, ContentChanged, Enable order as the Initialize helpers below.
		rangedWeaponAmmoSlot.OnEvent(s => s.Disable());
		rangedWeaponAmmoSlot.OnEvent(s => s.ContentChanged());
		rangedWeaponAmmoSlot.OnEvent(s => s.Enable());

		rangedWeaponAmmoSlot.SetDraggable(true);
		rangedWeaponAmmoSlot.SetSelectable(true);
		rangedWeaponAmmoSlot.UseCollider(true);
		
		// Selects the backpack, then OnClick removes emphasis, clears selectedSlot and disables
		// the info button.
		backpackSlot.OnEvent(s => s.Select());
		OnClick();

		// Starts a timed analytics event tagged with the current node id. FinalizePage and
		// FocusLost end it, and FocusGained starts it again.
		Flurry.BeginTimedEvent ("PAGE_INVENTORY", new string[]{"node", Book.Instance.GetCurrentNodeLongId ()});
	}

	public override void FinalizePage() {
		if (displayedContent != null) {
			// OnLoneWolfModelButtonClicked toggles the button icon when it shows the model, so the
			// icon is toggled back here. Setting displayedContent to null makes the next
			// InitializePage see a change and activate inventoryContent.
			if (displayedContent == loneWolfModelContent) {
				BookGuiButton backgroundButton = loneWolfModelButton.GetComponentInChildren<BookGuiButton>();
				backgroundButton.SwitchForegroundIcon();
			}
			displayedContent.SetActive(false);
			displayedContent = null;
		}

		Flurry.EndTimedEvent ("PAGE_INVENTORY");
	}

	public override void FocusGained() {
		Flurry.BeginTimedEvent ("PAGE_INVENTORY", new string[]{"node", Book.Instance.GetCurrentNodeLongId ()});
	}
	
	public override void FocusLost() {
		Flurry.EndTimedEvent ("PAGE_INVENTORY");
	}

	public override void PlayExitAnimation(ScrollPage.OnAnimationEnded onEnded) {
		// Clears emphasis and selection before the base exit animation plays.
		OnClick();
		base.PlayExitAnimation(onEnded);
	}
	
	#endregion

	#region Fast Backup

	/// <summary>
	/// The page can be restored with no saved state and provides no exit delegate.
	/// </summary>
	public override bool CanBeRestored() { return true; }
	public override object GetRestoreState() { return null; }
	public override System.Action<object> GetExitDelegate() { return null; }

	#endregion

	public override string[] GetTutorials() {
		LWApplication app = LWApplication.GetInstance ();

		// A minimum durability step below 2, such as 1 or 0, adds the equipment-damage tutorial
		// after the inventory one.
		if (app.CurrentPlayerState.Equipment.GetMinimumEquipmentDurabilityStep () < 2) {
			return new string[] { "BookInventory", "BookEquipDamage" };
		}

		return new string[] { "BookInventory" };
	}
	
	#region SlotFeedbackCallback
	public override void SlotSelected(InventorySlot slot) {
		selectedSlot = slot;

		// set this before FadeAllSlots so that apropriate slots don't get faded
		if (selectedSlot is ItemContainerSlot) {
			SetCurrentBag(selectedSlot as ItemContainerSlot);
		}

		// Every other non-empty enabled slot is faded. UpdateSideButtonState(false) then enables
		// the info button whenever selectedSlot is non-null.
		FadeAllSlots(selectedSlot);
		UpdateSideButtonState(false);
	}
	
	public override bool IsSelected(InventorySlot slot) {
		// A null slot never counts as selected, even when nothing is selected.
		return slot != null && selectedSlot == slot;
	}
	
	public override bool IsCurrentBag(ItemContainerSlot slot) {
		return slot != null && currentBagSlot == slot;
	}

	public override void SlotDraggedStart(InventorySlot slot) {
		// Dragging a slot other than the selected one drops the current selection, so only the
		// dragged slot stays highlighted.
		if (selectedSlot != null && selectedSlot != slot) {
			selectedSlot.OnEvent(s => s.Deemphasize());
			selectedSlot = null;
		}

		bool draggedIsBelt = slot is BeltContentSlot;
		bool draggedIsBagContent = slot is BagContentSlot;
		bool draggedIsSingleItem = slot is SingleItemSlot;
		bool draggedIsWeaponAmmo = slot is WeaponAmmoSlot;

		// Swaps into bag content, belt or single-item slots are allowed only when the dragged slot
		// is itself one of those kinds. Bag slots and the ammo slot never allow a swap.
		if (!draggedIsWeaponAmmo) {
			foreach (ItemContainerSlot bagSlot in bagSlots) {
				if (IsAllowedDrop(slot, bagSlot, false)) {
					allowedDrops.Add(bagSlot);
				}
			}
			
			foreach (BagContentSlot contentSlot in bagContentSlots) {
				if (IsAllowedDrop(slot, contentSlot, draggedIsBagContent || draggedIsBelt || draggedIsSingleItem)) {
					allowedDrops.Add(contentSlot);
				}
			}
			
			foreach (BeltContentSlot contentSlot in beltContentSlots) {
				if (IsAllowedDrop(slot, contentSlot, draggedIsBagContent || draggedIsBelt || draggedIsSingleItem)) {
					allowedDrops.Add(contentSlot);
				}
			}
			
			foreach (SingleItemSlot itemSlot in singleItemSlots) {
				if (IsAllowedDrop(slot, itemSlot, draggedIsBelt || draggedIsBagContent || draggedIsSingleItem)) {
					allowedDrops.Add(itemSlot);
				}
			}

			if (IsAllowedDrop(slot, rangedWeaponAmmoSlot, false)) {
				allowedDrops.Add(rangedWeaponAmmoSlot);
			}
		} else {
			// When the ammo slot is dragged, only non-empty bag cells whose item it accepts become
			// targets, checked directly with CanAcceptDrop instead of IsAllowedDrop.
			foreach (BagContentSlot contentSlot in bagContentSlots) {
				if (!contentSlot.IsEmpty && slot.CanAcceptDrop (contentSlot.GetContent ())) {
					allowedDrops.Add(contentSlot);
				}
			}
		}
		
		// Marks every other enabled slot as a possible or impossible target, and keeps the info
		// button disabled for the whole drag.
		ShowDropInfo(slot);
		UpdateSideButtonState(true);
	}
	
	public override void SlotDraggedEnd(InventorySlot slot) {
		allowedDrops.Clear();
		HideDropInfo(slot);
		UpdateSideButtonState(false);
	}
	
	public override void PerformDrop(InventorySlot source, GameObject destObj) {
		// destObj may be null or may lack an InventorySlot. Either case, or a slot not in
		// allowedDrops, ends the drag with StopDrag(false).
		InventorySlot dest = destObj != null ? destObj.GetComponent<InventorySlot>() : null;
		bool isValidDrop = dest != null && allowedDrops.Contains(dest);

		if (isValidDrop) {
			PerformDrop(source, dest, true);
		} else {
			source.OnEvent(s => s.StopDrag(false));
		}
	}
	#endregion
	
	#region ItemCallback
	public override ItemInfoPopup.DiscardResult DiscardItemCallback(LWItem item, int count = 1) {
		PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
		LWEquipment equipment = playerState.Equipment;
		
		// Removes the modifier set named after the item when the item is the equipped necklace or
		// one of the equipped rings, and does this before the item is removed from equipment.
		if (equipment.Necklace == item) {
			playerState.ModifierManager.RemoveModifierSet(item.Name);
		} else if (item.HasTag(ItemTag.Ring)) {
			for (int i = 0; i < equipment.RingCount; ++i) {
				if (equipment.GetRing(i) == item) {
					playerState.ModifierManager.RemoveModifierSet(item.Name);
					break;
				}
			}
		}
		
		equipment.RemoveItem(item, count);
		// Discarding arrows while a crossbow is equipped, or knives while a scabbard is equipped,
		// corrects the ammo level again.
		if ((item.HasTag (ItemTag.Arrow) && equipment.RangedWeapon.HasTag (ItemTag.CrossBow)) ||
			(item.HasTag (ItemTag.Knife) && equipment.RangedWeapon.HasTag (ItemTag.Scabbard))
		) {
			equipment.FixRangedWeaponAmmoLevel (false);
		}

		ContentChanged();
		// Always reports Success after the removal.
		return ItemInfoPopup.DiscardResult.Success;
	}

	public override ItemInfoPopup.HandleResult HandleItemCallback(LWItem item, int count = 1) {
		// Potions and food are used through the belt action. If consumables are inhibited, or the
		// action is not useful, the result is ConsumablesInhibited.
		if (item.HasTag(ItemTag.Potion) || item.HasTag(ItemTag.Food)) {
			if (!LWApplication.GetInstance().CurrentSave.ConsumablesInhibited && Book.Instance.IsBeltActionUseful(item)) {
				Book.Instance.ConsumeBeltAction(item);
				return ItemInfoPopup.HandleResult.Success;
			} else {
				return ItemInfoPopup.HandleResult.ConsumablesInhibited;
			}
		}
		
		InventorySlot destSlot = null;
		
		// The first matching tag decides the slot, so an item tagged both MainWeapon and
		// RangedWeapon goes to the main weapon slot.
		if (item.HasTag(ItemTag.MainWeapon)) {
			destSlot = mainWeaponSlot;
		} else if (item.HasTag(ItemTag.SecondaryWeapon)) {
			destSlot = offhandWeaponSlot;
		} else if (item.HasTag(ItemTag.RangedWeapon)) {
			destSlot = rangedWeaponSlot;
		} else if (item.HasTag(ItemTag.Bag)) {
			if (bag1Slot.IsEmpty) {
				destSlot = bag1Slot;
			} else {
				destSlot = bag2Slot;
			}
		} else if (item.HasTag(ItemTag.Necklace)) {
			destSlot = necklaceSlot;
		} else if (item.HasTag(ItemTag.Ring)) {
			// A ring goes to the first empty ring slot. When both are full, it goes to ring1Slot.
			if (ring1Slot.IsEmpty) {
				destSlot = ring1Slot;
			} else if (ring2Slot.IsEmpty) {
				destSlot = ring2Slot;
			} else {
				destSlot = ring1Slot;
			}
		} else if (item.HasTag(ItemTag.Ammo)) {
			destSlot = rangedWeaponAmmoSlot;
		}

		// Non-gesture drop from the selected slot. No StopDrag or SlotDraggedEnd runs, and
		// allowedDrops is not consulted.
		PerformDrop(selectedSlot, destSlot, false);
		destSlot.OnEvent(s => s.OnClick());
		return ItemInfoPopup.HandleResult.Success;
	}

	public override bool CanHandleSlot(InventorySlot slot) {
		// Belt cells can be handled only when they hold a potion.
		BeltContentSlot beltContentSlot = slot as BeltContentSlot;
		if (beltContentSlot != null) {
			LWItem itemInSlot = slot.GetContent();
			if (itemInSlot.HasTag(ItemTag.Potion)) {
				return true;
			} else {
				return false;
			}
		}
		
		BagContentSlot bagContentSlot = slot as BagContentSlot;
		if (bagContentSlot != null) {
			LWItem itemInSlot = slot.GetContent();
			// For bag cells, potions and food can be handled, crafting items cannot, and the
			// checks below decide for everything else.
			if (itemInSlot.HasTag(ItemTag.Potion)) {
				return true;
			}
			if (itemInSlot.HasTag(ItemTag.Food)) {
				return true;
			}
			if (itemInSlot.HasTag(ItemTag.Crafting)) {
				return false;
			}
			// A bag can be handled if any container slot is empty. Ammo can be handled if the ammo
			// slot accepts it. Any other item needs a single-item slot that accepts it, with a
			// swap allowed.
			if (itemInSlot.HasTag(ItemTag.Bag)) {
				foreach (ItemContainerSlot bagSlot in bagSlots) {
					if (bagSlot.IsEmpty) {
						return true;
					}
				}
			} else if (itemInSlot.HasTag(ItemTag.Ammo)) {
				if (IsAllowedDrop(slot, rangedWeaponAmmoSlot, false)) {
					return true;
				}
			} else {
				foreach (SingleItemSlot itemSlot in singleItemSlots) {
					if (IsAllowedDrop(slot, itemSlot, true)) {
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	public override bool CanDiscardSlot(InventorySlot slot) {
		LWItem item = slot.GetContent();
		// A Sommersack item can never be discarded, whatever slot holds it.
		if (item != null && item.HasTag(ItemTag.Sommersack)) {
			return false;
		}
		if (slot as BagContentSlot != null) {
			return true;
		}
		if (slot as BeltContentSlot != null) {
			return true;
		}
		SingleItemSlot singleItemSlot = slot as SingleItemSlot;
		if (singleItemSlot != null && singleItemSlot.CanBeEmpty()) {
			return true;
		}
		ItemContainerSlot itemContainerSlot = slot as ItemContainerSlot;
		// A container other than the backpack can be discarded only when its bag has zero used
		// slots.
		if (itemContainerSlot != null && itemContainerSlot != backpackSlot) {
			LWItemContainer bag = itemContainerSlot.GetContent() as LWItemContainer;
			if (bag != null && bag.UsedSlots == 0) {
				return true;
			}
		}
		return false;
	}
	#endregion
	
	#region ContentChangedCallback
	public void ContentChanged() {
		// Both flags are read before the slots refresh, because the refresh can change what the
		// selected slot reports.
		bool selectedWasBag = selectedSlot is ItemContainerSlot;
		bool selectedWasEmpty = selectedSlot != null && selectedSlot.GetContent() == null;

		if (selectedWasEmpty) {
			selectedSlot = null;
			if (selectedWasBag) {
				currentBagSlot = null;
			}
		}
		
		// Every enabled slot reloads its content from the current equipment.
		foreach (InventorySlot slot in AllEnabledSlots()) {
			slot.OnEvent(ss => ss.ContentChanged());
		}

		if (selectedWasEmpty) {
			if (selectedWasBag) {
				// always keep the backpack active
				backpackSlot.OnEvent(s => s.Select());
				OnClick();
			} else {
				DeemphasizeAllSlots(null);
			}
		}

		UpdateSideButtonState(false);
	}
	#endregion
	
	#region Unity Lifecycle
	
	protected void Awake() {
		if (!awakeExecuted) {
			base.Awake();
			
			// Each slot group is looked up by its path under ContentRoot/InventoryRoot. The order
			// of GetComponentsInChildren sets the array order used by every loop in this page.
			Transform invRoot = transform.FindChild("ContentRoot/InventoryRoot");
			Transform bagRoot = invRoot.FindChild("BagRoot");
			Transform bagContentRoot = invRoot.FindChild("BagContentRoot");
			Transform beltContentRoot = invRoot.FindChild("BeltContentRoot");
			Transform singleItemsRoot = invRoot.FindChild("SingleItemsRoot");
			Transform otherItemsRoot = invRoot.FindChild("OtherItemsRoot");
			
			bagSlots = bagRoot.GetComponentsInChildren<ItemContainerSlot>();
			bagContentSlots = bagContentRoot.GetComponentsInChildren<BagContentSlot>();
			beltContentSlots = beltContentRoot.GetComponentsInChildren<BeltContentSlot>();
			singleItemSlots = singleItemsRoot.GetComponentsInChildren<SingleItemSlot>();
			rangedWeaponAmmoSlot = otherItemsRoot.GetComponentInChildren<WeaponAmmoSlot>();

			allowedDrops = new HashSet<InventorySlot>();

			// The button calls InfoButtonPressed, which clicks selectedSlot. UpdateSideButtonState
			// enables the button only while selectedSlot is non-null.
			infoButton.OnButtonClicked = InfoButtonPressed;

			displayedContent = null;

			awakeExecuted = true;
		}
	}

	protected void Start () {
		base.Start();
		// The item info popup prefab is loaded in Start, after base.Start.
		itemInfoPopupPrefab = BookResourceManager.GetPopupPrefab(PopupType.ItemInfoPopup);
	}
	#endregion

	#region Local Utilities
	void UpdateSideButtonState(bool forceDisableAll = false) {
		// forceDisableAll is true while a drag is running and in OnClick.
		if (selectedSlot == null || forceDisableAll) {
			infoButton.Disable();
		} else {
			infoButton.Enable();
		}
	}

	void OnClick() {
		// DeemphasizeAllSlots(null) also clears selectedSlot, so afterwards the info button stays
		// disabled.
		DeemphasizeAllSlots(null);
		UpdateSideButtonState(true);
	}
	
	void InitializeBagSlot(int index, bool isEnabled, bool isDraggable) {
		// The slot is disabled first and its content refreshed, then it is enabled only when
		// requested. Every slot remains selectable and keeps its collider.
		bagSlots[index].OnEvent(s => s.Disable());
		bagSlots[index].OnEvent(s => s.ContentChanged());
		
		if (isEnabled) {
			bagSlots[index].OnEvent(s => s.Enable());
		}
		
		bagSlots[index].SetDraggable(isDraggable);
		bagSlots[index].SetSelectable(true);
		bagSlots[index].UseCollider(true);
	}
	
	void InitializeBagContent(BagContentSlot bagContentSlot, int slotId, bool isEnabled, bool isDraggable, LWItemContainer bag) {
		bagContentSlot.OnEvent(s => s.Disable());
		// The cell is bound before ContentChanged so the refresh reads the new bag and index.
		// Unused cells are bound to a null bag with id -1.
		bagContentSlot.ConfigSlot(bag, slotId);
		bagContentSlot.OnEvent(s => s.ContentChanged());
		
		if (isEnabled) {
			bagContentSlot.OnEvent(s => s.Enable());
		}
		
		bagContentSlot.SetDraggable(isDraggable);
		bagContentSlot.SetSelectable(true);
		bagContentSlot.UseCollider(true);
	}
	
	void InitializeBeltContent(BeltContentSlot beltContentSlot, int slotId, bool isEnabled, bool isDraggable) {
		beltContentSlot.OnEvent(s => s.Disable());
		beltContentSlot.ConfigSlot(slotId);
		beltContentSlot.OnEvent(s => s.ContentChanged());

		if (isEnabled) {
			beltContentSlot.OnEvent(s => s.Enable());
		}
		
		beltContentSlot.SetDraggable(isDraggable);
		beltContentSlot.SetSelectable(true);
		beltContentSlot.UseCollider(true);
	}
	
	void InitializeSingleItemSlot(int index, bool isEnabled, bool isDraggable) {
		singleItemSlots[index].OnEvent(s => s.Disable());
		singleItemSlots[index].OnEvent(s => s.ContentChanged());
		
		if (isEnabled) {
			singleItemSlots[index].OnEvent(s => s.Enable());
		}
		
		singleItemSlots[index].SetDraggable(isDraggable);
		singleItemSlots[index].SetSelectable(true);
		singleItemSlots[index].UseCollider(true);
	}
	
	void FadeAllSlots(InventorySlot exceptThis) {
		foreach (InventorySlot slot in AllEnabledSlots()) {
			// Empty slots and the excepted slot are left unfaded.
			if (slot != exceptThis && !slot.IsEmpty) {
				slot.OnEvent(ss => ss.Fade());
			}
		}
	}
	
	void DeemphasizeAllSlots(InventorySlot exceptThis) {
		foreach (InventorySlot slot in AllEnabledSlots()) {
			if (slot != exceptThis && slot.IsEmphasized) {
				slot.OnEvent(ss => ss.Deemphasize());
			}
		}
		
		// The selection survives only when it is the excepted slot.
		if (selectedSlot != null && selectedSlot != exceptThis) {
			selectedSlot = null;
		}
	}
	
	/// <summary>
	/// Yields bags, bag cells, belt cells, single items and the ammo slot in that order. IsEnabled
	/// is checked lazily at the moment each slot is reached.
	/// </summary>
	System.Collections.Generic.IEnumerable<InventorySlot> AllEnabledSlots()
	{
		foreach (ItemContainerSlot slot in bagSlots) {
			if (slot.IsEnabled) {
				yield return slot;
			}
		}
		
		foreach (BagContentSlot slot in bagContentSlots) {
			if (slot.IsEnabled) {
				yield return slot;
			}
		}
		
		foreach (BeltContentSlot slot in beltContentSlots) {
			if (slot.IsEnabled) {
				yield return slot;
			}
		}
		
		foreach (SingleItemSlot slot in singleItemSlots) {
			if (slot.IsEnabled) {
				yield return slot;
			}
		}
		
		if (rangedWeaponAmmoSlot.IsEnabled) {
			yield return rangedWeaponAmmoSlot;
		}
	}
	
	void SetCurrentBag(ItemContainerSlot bagSlot, BagContentSlot dontUpdateThis = null) {
		currentBagSlot = bagSlot;
		LWItemContainer itemContainer = currentBagSlot.GetContent() as LWItemContainer;
		
		// For a 6-slot bag cols is 3. The cell at row 1, col 2 gets id 5 and is enabled, the cell
		// at row 2, col 0 gets id 6 and is disabled, and any cell with col 3 or more is disabled.
		int cols = GetMaxCols(itemContainer.Slots);
		
		// list slots in a row, left to right, top to bottom:
		//  1    1 2    1 2    1  2  3   1  2  3   1  2  3  4    1  2  3  4  5
		//     1          1 2  1 2  3   1 2  3  4  1  2  3  4  1  2  3  4  5  6
		//          1  1 2  1 2  3    1 2  3  4   1  2  3  4  1  2  3  4  5  6
		//                                      =           =              =
		foreach (BagContentSlot contentSlot in bagContentSlots) {
			// The drag source cell is skipped here. PerformDrop rebinds it later through
			// FixContentSlot, after the source has refreshed.
			if (contentSlot == dontUpdateThis) {
				continue;
			}
			
			if (contentSlot.col < cols) {
				int id = contentSlot.row * cols + contentSlot.col;
				
				if (id < itemContainer.Slots) {
					InitializeBagContent(contentSlot, id, true, true, itemContainer);
				} else {
					InitializeBagContent(contentSlot, -1, false, true, null);
				}
			} else {
				InitializeBagContent(contentSlot, -1, false, true, null);
			}
		}
	}
	
	void FixContentSlot(ItemContainerSlot bagSlot, BagContentSlot contentSlot) {
		// Uses currentBagSlot's bag to compute the grid, not the bagSlot argument.
		LWItemContainer itemContainer = currentBagSlot.GetContent() as LWItemContainer;
		
		int cols = GetMaxCols(itemContainer.Slots);
		
		// A null or non-grid cell, such as a failed BagContentSlot cast, is ignored.
		if (System.Array.IndexOf(bagContentSlots, contentSlot) >= 0) {
			if (contentSlot.col < cols) {
				int id = contentSlot.row * cols + contentSlot.col;
				
				if (id < itemContainer.Slots) {
					InitializeBagContent(contentSlot, id, true, true, itemContainer);
				} else {
					InitializeBagContent(contentSlot, -1, false, true, null);
				}
			} else {
				InitializeBagContent(contentSlot, -1, false, true, null);
			}
		}
	}

	void ShowDropInfo(InventorySlot exceptThis) {
		foreach (InventorySlot slot in AllEnabledSlots()) {
			if (slot != exceptThis) {
				if (allowedDrops.Contains(slot)) {
					slot.OnEvent(ss => ss.ShowCanDropInfo());
				} else {
					slot.OnEvent(ss => ss.ShowCannotDropInfo());
				}
			}
		}
	}

	void HideDropInfo(InventorySlot exceptThis) {
		foreach (InventorySlot slot in AllEnabledSlots()) {
			if (slot != exceptThis) {
				// While a selection remains, non-empty slots go back to faded. Otherwise they are
				// deemphasized.
				if (selectedSlot != null && !slot.IsEmpty) {
					slot.OnEvent(ss => ss.Fade());
				} else {
					slot.OnEvent(ss => ss.Deemphasize());
				}
			}
		}
	}

	private void InfoButtonPressed(GameObject sender) {
		selectedSlot.OnEvent(s => s.OnClick());
	}

	void PlayDropSound(InventorySlot sourceSlot, LWItem sourceItem, InventorySlot destSlot, LWItem destItem) {
		bool isEquip;
		LWItem droppedItem;
		
		// A drop into an equipping slot plays an equip sound for the dragged item. A drop out of
		// one that returns an item plays an equip sound for the returned item. Any other drop
		// plays a drop sound for the dragged item.
		if (destSlot is SingleItemSlot || destSlot is BeltContentSlot || destSlot is ItemContainerSlot) {
			droppedItem = sourceItem;
			isEquip = true;
		} else if ((sourceSlot is SingleItemSlot || sourceSlot is BeltContentSlot || sourceSlot is ItemContainerSlot) && destItem != null) {
			droppedItem = destItem;
			isEquip = true;
		} else {
			droppedItem = sourceItem;
			isEquip = false;
		}
		
		PlayItemDropSound(droppedItem, isEquip);
	}
	
	/// <summary>
	/// The first matching tag picks the suffix, and isEquip picks "equip" or "drop". For example,
	/// equipping a ring gives "sfx_item_equip_n". A shield that is also a weapon uses "_s", and
	/// untagged items fall back to "_c".
	/// </summary>
	public static void PlayItemDropSound(LWItem droppedItem, bool isEquip = false) {
		string audio = string.Empty;
		
		if (droppedItem.HasTag(ItemTag.Shield)) {
			audio = string.Format("sfx_item_{0}_s", isEquip ? "equip" : "drop");
		} else if (droppedItem.HasTag(ItemTag.Weapon) || droppedItem.HasTag(ItemTag.Ammo)) {
			audio = string.Format("sfx_item_{0}_w", isEquip ? "equip" : "drop");
		} else if (droppedItem.HasTag(ItemTag.Outfit)) {
			audio = string.Format("sfx_item_{0}_a", isEquip ? "equip" : "drop");
		} else if (droppedItem.HasTag(ItemTag.Necklace) || droppedItem.HasTag(ItemTag.Ring)) {
			audio = string.Format("sfx_item_{0}_n", isEquip ? "equip" : "drop");
		} else if (droppedItem.HasTag(ItemTag.Potion) || droppedItem.HasTag(ItemTag.Elixir)) {
			audio = string.Format("sfx_item_{0}_p", isEquip ? "equip" : "drop");
		} else if (droppedItem.HasTag(ItemTag.Crafting) || droppedItem.HasTag(ItemTag.Food) || droppedItem.HasTag(ItemTag.Gadget)) {
			audio = string.Format("sfx_item_{0}_c", isEquip ? "equip" : "drop");
		} else if (droppedItem.HasTag(ItemTag.Bag)) {
			audio = string.Format("sfx_item_{0}_b", isEquip ? "equip" : "drop");
		} else {
			audio = string.Format("sfx_item_{0}_c", isEquip ? "equip" : "drop");
		}
		
		if (!string.IsNullOrEmpty(audio)) {
			AudioManager.instance.PlaySound(audio);
		}
	}
	
	#endregion
	
	#region Drag & Drop Logic

	bool IsAllowedDrop(InventorySlot source, InventorySlot dest, bool swapAllowed) {
		// Both slots must be enabled and distinct, and dest must accept the dragged item.
		if (source.IsEnabled && dest.IsEnabled && source != dest) {
			LWItem item = source.GetContent();
			if (dest.CanAcceptDrop(item)) {
				LWItem remainder = dest.GetDropRemainder(item);
				// A leftover item must be allowed back into the source. If that leftover is dest's
				// current content, the drop is a swap and needs swapAllowed. With no leftover, the
				// source must be allowed to become empty.
				if (remainder != null && source.IsAllowedRemainder(remainder)) {
					if (remainder != dest.GetContent() || swapAllowed) {
						return true;
					}
				} else if (remainder == null && source.CanBeEmpty()) {
					return true;
				}
			}
		}
		
		return false;
	}

	enum DropType {
		Invalid,
		EquipBag,
		SlotStack,
		SlotAdd,
		SlotAddOne,
		SlotSwap,
		BagStack,
		BagAdd
	}

	void PerformDrop(InventorySlot source, InventorySlot dest, bool gestureTriggered) {
		// The ammo branch only sets the ammo slot's content to the other slot's item. Nothing is
		// removed from the other slot.
		if (source is WeaponAmmoSlot || dest is WeaponAmmoSlot) {
			WeaponAmmoSlot realSlot = (source is WeaponAmmoSlot ? source as WeaponAmmoSlot : dest as WeaponAmmoSlot);
			LWItem newContent = (source is WeaponAmmoSlot ? dest.GetContent():  source.GetContent());

			realSlot.SetContent(newContent);
			realSlot.OnEvent(s => s.ContentChanged());
			
			if (gestureTriggered) {
				source.OnEvent(s => s.StopDrag(true));
			}
			
			if (source == selectedSlot) {
				source.OnEvent(s => s.Select());
			}

			if (gestureTriggered) {
				SlotDraggedEnd(source);
			}
		} else {
			PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
			
			// The item is taken out of the source, and whatever dest hands back is put into the
			// source.
			LWItem drag = source.RemoveContent();
			LWItem remainder = dest.Drop(drag);
			
			if (remainder != null) {
				source.SetContent(remainder);
			}
			
			// Health, endurance and Kai power are refreshed after every non-ammo move.
			playerState.Health.Refresh(false);
			playerState.Endurance.Refresh(false);
			playerState.KaiPower.Refresh(false);
			
			if (dest is ItemContainerSlot) {
				// When the current bag itself moved or was replaced, the grid is rebuilt around
				// the bag now in dest. The source cell is skipped and handled by FixContentSlot
				// below.
				if (source == currentBagSlot || dest == currentBagSlot) {
					SetCurrentBag(dest as ItemContainerSlot, source as BagContentSlot);
				}
			}
			
			dest.OnEvent(s => s.ContentChanged());
			
			if (gestureTriggered) {
				source.OnEvent(s => s.StopDrag(true));
			}
			
			source.OnEvent(s => s.ContentChanged());
			// This runs after every non-ammo drop, and the source is rebound only when it is a bag
			// cell.
			FixContentSlot(dest as ItemContainerSlot, source as BagContentSlot);
			
			if (source == selectedSlot) {
				// The selection is kept only when the source still holds its item and nothing came
				// back.
				if (source.IsEmpty || remainder != null) {
					selectedSlot = null;
				} else {
					source.OnEvent(ss => ss.Select());
				}
			}
			
			if (gestureTriggered) {
				SlotDraggedEnd(source);
			}
			
			// The remainder is passed as the destination item, so a swap plays the equip sound for
			// the returned item.
			PlayDropSound(source, drag, dest, remainder);
			
			SingleItemSlot sourceSlot = source as SingleItemSlot;
			SingleItemSlot destSlot = dest as SingleItemSlot;
			// Because && binds tighter than ||, either side being the ranged weapon slot refreshes
			// the ammo slot.
			if (sourceSlot != null && sourceSlot.itemType == SingleItemSlot.ItemType.RangedWeapon || 
				destSlot != null && destSlot.itemType == SingleItemSlot.ItemType.RangedWeapon) {
				rangedWeaponAmmoSlot.OnEvent(s => s.ContentChanged());
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Columns for a bag's slot count. For example, 4 gives 2 (a 2x2 grid), 9 gives 3, 12 gives 4,
	/// and 10, 0 or any other unlisted count gives 5.
	/// </summary>
	int GetMaxCols(int slots) {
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

	System.Collections.IEnumerator SetDisplayedContent(GameObject newContent, System.Action onContentSwitchDelegate, System.Action onEndDelegate) {
		if (newContent != displayedContent) {
			// The instant path does not yield, so it completes inside the StartCoroutine call.
			if (skipContentAnimation) {
				if (displayedContent != null) {
					displayedContent.SetActive(false);
				}
				
				if (onContentSwitchDelegate != null) {
					onContentSwitchDelegate();
				}
				
				displayedContent = newContent;
				displayedContent.SetActive(true);
			} else {
				// While animating, a page click calls OnAnimationSkipped, which sets the skip flag
				// so the loops below fast-forward.
				PageInputBypass.Instance.Enable();
				PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

				if (displayedContent != null) {
					ContentAnimationPlayer animationPlayer = new ContentAnimationPlayer(displayedContent, "Exit");
					// Once skipping, SkipAnimation is called repeatedly without yielding until
					// HasFinished reports true. Otherwise the loop waits one frame per check.
					while (!animationPlayer.HasFinished()) {
						if (skipContentAnimation) {
							animationPlayer.SkipAnimation();
						} else {
							yield return null;
						}
					}

					displayedContent.SetActive(false);
				}
				
				if (onContentSwitchDelegate != null) {
					onContentSwitchDelegate();
				}
				
				displayedContent = newContent;
				displayedContent.SetActive(true);
				
				ContentAnimationPlayer player = new ContentAnimationPlayer(displayedContent, "Intro");
				while (!player.HasFinished()) {
					if (skipContentAnimation) {
						player.SkipAnimation();
					} else {
						yield return null;
					}
				}

				// Input bypass is released only on the animated path, after the intro has
				// finished.
				PageInputBypass.Instance.Disable();
				PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
			}
			
			// Later switches animate unless a click sets the flag again.
			skipContentAnimation = false;
		}
		
		// Runs even when newContent was already displayed, so the caller's end action always
		// happens.
		if (onEndDelegate != null) {
			onEndDelegate();
		}
	}
	
	void OnAnimationSkipped() {
		skipContentAnimation = true;
	}

	/// <summary>
	/// The button is disabled during the switch and re-enabled by the end delegate, and its icon is
	/// toggled at the switch moment. Selection is cleared before the model is shown.
	/// </summary>
	private void OnLoneWolfModelButtonClicked(GameObject sender) {
		BookGuiButton bgb = loneWolfModelButton.GetComponentInChildren<BookGuiButton>();
		bgb.Disable();
		if (displayedContent != inventoryContent) {
			StartCoroutine(SetDisplayedContent(inventoryContent, () => bgb.SwitchForegroundIcon(), () => bgb.Enable()));
		} else {
			OnClick();
			StartCoroutine(SetDisplayedContent(loneWolfModelContent, () => bgb.SwitchForegroundIcon(), () => bgb.Enable()));
		}
	}
}
