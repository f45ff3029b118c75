using UnityEngine;
using System.Collections.Generic;

public class LWItemContainerPrototype : LWItemPrototype {

	// Number of slots of the container
	public int slots;

	// Tags of the items that can be put in (any item when empty)
	public List<ItemTag> allowedTags;

	// Upgrade level of the container
	public int level;

	// Resource path of the container of next level (empty when not upgradable)
	public string nextContainer;

	// Crafting needed to reach this container from the previous level
	public LWItemUpgrade upgrade;

	/// <summary>
	/// Every instance starts with slots empty slots. The infinite subclass inherits this and grows
	/// later through SetMinSize.
	/// </summary>
	public override LWItem Instantiate() {
		return new LWItemContainer(this);
	}
}
