using UnityEngine;
using System;
using System.Collections.Generic;

//---------------------------------------------------------------------------

///
/// Item holding other items in slots: backpack, bag, belt, merchant chest
///
[System.Serializable]
[DoNotSerializePublic]
public class LWItemContainer : LWItem {

	///
	/// Attributes persisted
	///
	[SerializeThis]
	protected List<LWItem> contents; // one entry per slot, null when empty

	// 	Attributes not persisted
	//
	protected LWItemContainerPrototype containerPrototype;

	//
	// Constructor for deserialization, and for containers made at runtime (no prototype, no slot until SetMinSize)
	//
	public LWItemContainer() {
		Init_();
		contents = new List<LWItem>();
	}

	//
	// Constructor
	//
	public LWItemContainer(LWItemContainerPrototype proto) : base(proto) {
		Init_();
		containerPrototype = proto;
		contents = new List<LWItem>();
		// One null entry per slot, so Slots equals proto.slots before anything is added.
		for (int i = 0; i < proto.slots; ++i) {
			contents.Add(null);
		}
	}

	//
	// Deserialization
	//
	public override void OnDeserialization(System.Object sender) {
		base.OnDeserialization(sender);
		// Stays null when the prototype is not a container prototype. Level, IsUpgradable and the
		// upgrade getters then cannot be used.
		containerPrototype = itemPrototype as LWItemContainerPrototype;
		DeserializationQueue.Append(sender, contents);
	}

	public LWItemContainerPrototype ContainerPrototype { get { return containerPrototype; } }

	public override int Level {
		get { return containerPrototype.level; }
	}

	public override bool IsUpgradable {
		get { return !String.IsNullOrEmpty(containerPrototype.nextContainer); }
	}

	public LWItemContainerPrototype NextContainerPrototype {
		get { return Resources.Load(containerPrototype.nextContainer, typeof(LWItemContainerPrototype)) as LWItemContainerPrototype; }
	}

	public override LWItemUpgrade GetNextItemUpgrade() {
		if (IsUpgradable) {
			return NextContainerPrototype.upgrade;
		}
		return null;
	}

	public override LWItemUpgrade GetCurrentItemUpgrade() {
		return containerPrototype.upgrade;
	}

	// Number of slots
	public int Slots { get { return contents.Count; } }

	// Number of non empty slots
	public int UsedSlots {
		get {
			int used = 0;
			foreach (LWItem item in contents) {
				if (item != null) {
					++used;
				}
			}
			return used;
		}
	}

	// Items held (empty slots skipped)
	public IEnumerable<LWItem> Contents {
		get {
			foreach (LWItem item in contents) {
				if (item != null) {
					yield return item;
				}
			}
		}
	}

	public LWItem GetSlotContent(int slot) {
		return contents[slot];
	}

	// Slot of given item, -1 when not held
	public int GetSlotOf(LWItem item) {
		return contents.IndexOf(item);
	}

	///
	/// Can the item be put in this container
	///
	public bool IsAllowedContent(LWItem item) {
		if (item == this) {
			return false;
		}
		// A null prototype or an empty tag list accepts any item except the container itself. One
		// matching tag is enough.
		if (containerPrototype == null || containerPrototype.allowedTags == null || containerPrototype.allowedTags.Count == 0) {
			return true;
		}
		foreach (ItemTag tag in item.ItemTags()) {
			if (containerPrototype.allowedTags.Contains(tag)) {
				return true;
			}
		}
		return false;
	}

	///
	/// Puts the item in the first empty slot; returns false when the container is full
	///
	public bool AddItem(LWItem item) {
		// Fills the lowest free slot; items already held never move.
		int slot = contents.IndexOf(null);
		if (slot < 0) {
			return false;
		}
		contents[slot] = item;
		return true;
	}

	public void AddItemAt(LWItem item, int slot) {
		contents[slot] = item;
	}

	public LWItem RemoveItemAt(int slot) {
		LWItem item = contents[slot];
		contents[slot] = null;
		return item;
	}

	public bool RemoveItem(LWItem item) {
		int slot = contents.IndexOf(item);
		if (slot < 0) {
			return false;
		}
		contents[slot] = null;
		return true;
	}

	///
	/// Grows the container to at least size slots
	///
	public void SetMinSize(int size) {
		while (contents.Count < size) {
			contents.Add(null);
		}
	}

	///
	/// Removes the count last slots
	///
	public void ShrinkBy(int count) {
		// With 5 slots, ShrinkBy(2) removes slots 3 and 4. ShrinkBy(8) empties the list rather
		// than going below zero. Items in removed slots go with them.
		contents.RemoveRange(Mathf.Max(0, contents.Count - count), Mathf.Min(count, contents.Count));
	}

	///
	/// Moves the content of the other container into this one (upgrade of a backpack or a belt)
	///
	public void TakeContentsOf(LWItemContainer other) {
		for (int i = 0; i < other.Slots; ++i) {
			LWItem item = other.GetSlotContent(i);
			if (item == null) {
				continue;
			}
			// An item keeps its slot index when that slot exists here and is free. Otherwise it
			// goes to the first empty slot. The other container is left unchanged.
			if (i < Slots && contents[i] == null) {
				contents[i] = item;
			} else {
				AddItem(item);
			}
		}
	}

	private void Init_() {
		base.Init_();
	}
}
