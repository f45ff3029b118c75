using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// What the player carries: equipped outfit, weapons and jewels, backpack, bags and belt, gold,
/// and the merchant's chest where items are deposited.
/// </summary>
[Serializable]
[DoNotSerializePublic]
public class LWEquipment : IDeserializationCallback
{
	/// <summary>
	/// The setter keeps the progression within 0..3.
	/// </summary>
	public const int SwordOfTheSunProgressionStepPoints = 3;

	[SerializeThis] private LWOutfit outfit;
	[SerializeThis] private LWWeapon mainWeapon;
	[SerializeThis] private LWWeapon secondaryWeapon;
	[SerializeThis] private LWWeapon rangedWeapon;
	[SerializeThis] private LWWeapon swordOfTheSun;
	[SerializeThis] private LWJewel necklace;
	[SerializeThis] private LWJewel[] rings;
	[SerializeThis] private LWItemContainer backpack;
	[SerializeThis] private LWItemContainer[] bags;
	[SerializeThis] private LWItemContainer belt;
	[SerializeThis] private LWItemContainer merchantInfiniteChest;
	[SerializeThis] private int gold;
	[SerializeThis] private int swordOfTheSunProgression;
	[SerializeThis] private Dictionary<string, int> projectileLevels; // weapon class id -> level of the ammo in use

	private LWItemContainer storyItemBag;

	/// <summary>
	/// Use this for deserialization.
	/// </summary>
	public LWEquipment()
	{
	}

	public LWEquipment(LWEquipmentDesc desc, LWWeaponPrototype mainWeaponPrototype)
	{
		// The outfit and backpack prototypes are instantiated without a null check, so the desc
		// must provide them. The other items may be null.
		outfit = desc.outfit.Instantiate() as LWOutfit;
		mainWeapon = mainWeaponPrototype.Instantiate() as LWWeapon;
		secondaryWeapon = InstantiateItem(desc.secondaryWeapon) as LWWeapon;
		rangedWeapon = InstantiateItem(desc.rangedWeapon) as LWWeapon;
		swordOfTheSun = InstantiateItem(desc.swordOfTheSun) as LWWeapon;
		necklace = InstantiateItem(desc.necklace) as LWJewel;
		// There are always two ring slots and two bag slots; extra entries in the desc are
		// ignored.
		rings = new LWJewel[2];
		if (desc.rings != null)
		{
			for (int i = 0; i < desc.rings.Length && i < rings.Length; ++i)
				rings[i] = InstantiateItem(desc.rings[i]) as LWJewel;
		}
		backpack = desc.backpack.Instantiate() as LWItemContainer;
		bags = new LWItemContainer[2];
		if (desc.bags != null)
		{
			for (int i = 0; i < desc.bags.Length && i < bags.Length; ++i)
				bags[i] = InstantiateItem(desc.bags[i]) as LWItemContainer;
		}
		// The belt comes from the outfit's belt prototype, so the outfit must be set first.
		belt = outfit.BeltPrototype.Instantiate() as LWItemContainer;
		merchantInfiniteChest = InstantiateItem(desc.merchantInfiniteChest) as LWItemContainer;
		gold = desc.gold;
		swordOfTheSunProgression = 0;
		projectileLevels = new Dictionary<string, int>();
	}

	public void OnDeserialization(object sender)
	{
		// A save without these fields leaves them null; they are rebuilt empty.
		if (projectileLevels == null)
			projectileLevels = new Dictionary<string, int>();
		if (rings == null)
			rings = new LWJewel[2];
		if (bags == null)
			bags = new LWItemContainer[2];

		DeserializationQueue.Append(sender, outfit);
		DeserializationQueue.Append(sender, mainWeapon);
		DeserializationQueue.Append(sender, secondaryWeapon);
		DeserializationQueue.Append(sender, rangedWeapon);
		DeserializationQueue.Append(sender, swordOfTheSun);
		DeserializationQueue.Append(sender, necklace);
		DeserializationQueue.Append(sender, rings);
		DeserializationQueue.Append(sender, backpack);
		DeserializationQueue.Append(sender, bags);
		DeserializationQueue.Append(sender, belt);
		DeserializationQueue.Append(sender, merchantInfiniteChest);
	}

	#region Equipped items

	/// <summary>
	/// The outfit; the belt follows the outfit worn (keeping its content).
	/// </summary>
	public LWOutfit Outfit
	{
		get { return outfit; }
		set
		{
			outfit = value;
			// A new belt is made only when the belt prototype differs, and it takes the old belt's
			// contents. Setting a null outfit keeps the current belt.
			if (outfit != null && outfit.BeltPrototype != belt.ContainerPrototype)
			{
				LWItemContainer newBelt = outfit.BeltPrototype.Instantiate() as LWItemContainer;
				newBelt.TakeContentsOf(belt);
				belt = newBelt;
			}
		}
	}

	public LWWeapon MainWeapon
	{
		get { return mainWeapon; }
		set { mainWeapon = value; }
	}

	public LWWeapon SecondaryWeapon
	{
		get { return secondaryWeapon; }
		set { secondaryWeapon = value; }
	}

	public LWWeapon RangedWeapon
	{
		get { return rangedWeapon; }
		set { rangedWeapon = value; }
	}
	public LWWeapon SwordOfTheSun { get { return swordOfTheSun; } }
	public LWItemContainer Backpack { get { return backpack; } }
	public LWItemContainer Belt { get { return belt; } }
	public LWItemContainer MerchantInfiniteChest { get { return merchantInfiniteChest; } }

	/// <summary>
	/// The necklace; its modifiers go to the player while it is worn.
	/// </summary>
	public LWJewel Necklace
	{
		get { return necklace; }
		set
		{
			// Wear runs before the assignment so the old necklace's modifier set is removed by its
			// name.
			Wear(necklace, value);
			necklace = value;
		}
	}

	public int RingCount { get { return rings.Length; } }

	public LWJewel GetRing(int index)
	{
		return rings[index];
	}

	public void SetRing(int index, LWJewel ring)
	{
		Wear(rings[index], ring);
		rings[index] = ring;
	}

	private static void Wear(LWJewel removed, LWJewel worn)
	{
		LWModifierManager modifiers = LWApplication.GetInstance().CurrentPlayerState.ModifierManager;
		if (removed != null)
			modifiers.RemoveModifierSet(removed.Name);
		if (worn != null)
			modifiers.AddModifierSet(worn.Name, worn.ModifierSet);
	}

	public LWItemContainer GetBag(int index)
	{
		return bags[index];
	}

	public void SetBag(int index, LWItemContainer bag)
	{
		bags[index] = bag;
	}

	public int Gold
	{
		get { return gold; }
		set { gold = value; }
	}

	public int SwordOfTheSunProgression
	{
		get { return swordOfTheSunProgression; }
		set { swordOfTheSunProgression = Mathf.Clamp(value, 0, SwordOfTheSunProgressionStepPoints); }
	}

	public bool IsEquipped(LWItem item)
	{
		if (item == null)
			return false;
		if (item == outfit || item == mainWeapon || item == secondaryWeapon || item == rangedWeapon
			|| item == swordOfTheSun || item == necklace || item == backpack || item == belt)
			return true;
		return Array.IndexOf(rings, item) >= 0 || Array.IndexOf(bags, item) >= 0;
	}

	/// <summary>
	/// Equips a jewel in its free slot; its modifiers go to the player.
	/// </summary>
	/// <returns><c>true</c> if equipped, <c>false</c> if its slot is taken.</returns>
	public bool TryEquipJewel(LWJewel jewel)
	{
		if (jewel.HasTag(ItemTag.Necklace))
		{
			if (necklace != null)
				return false;
			necklace = jewel;
		}
		else
		{
			// The jewel takes the first empty ring slot.
			int index = Array.IndexOf(rings, null);
			if (index < 0)
				return false;
			rings[index] = jewel;
		}
		// The slot was empty, so there is nothing to remove; only the new jewel's modifiers are
		// added.
		Wear(null, jewel);
		return true;
	}

	/// <summary>
	/// Equips a bag in a free bag slot.
	/// </summary>
	public bool TryEquipBag(LWItemContainer bag)
	{
		int index = Array.IndexOf(bags, null);
		if (index < 0)
			return false;
		bags[index] = bag;
		return true;
	}

	/// <summary>
	/// Replaces the outfit with the one of given level (and its belt, keeping the belt content).
	/// </summary>
	public void UpgradeOutfit(int level)
	{
		LWOutfitPrototype proto = outfit.Prototype as LWOutfitPrototype;
		// This walks the nextOutfit chain until the level is reached or the chain ends. If the
		// chain ends below the level, the last outfit found is used.
		while (proto.level < level && !string.IsNullOrEmpty(proto.nextOutfit))
			proto = Resources.Load(proto.nextOutfit, typeof(LWOutfitPrototype)) as LWOutfitPrototype;
		// No step was taken, so the current outfit is kept.
		if (proto == outfit.Prototype)
			return;

		// This goes through the Outfit setter so the belt follows the new outfit's belt prototype.
		Outfit = proto.Instantiate() as LWOutfit;
	}

	/// <summary>
	/// Replaces the backpack with the one of given level, keeping its content.
	/// </summary>
	public void UpgradeBackpack(int level)
	{
		LWItemContainerPrototype proto = backpack.ContainerPrototype;
		while (proto.level < level && !string.IsNullOrEmpty(proto.nextContainer))
			proto = Resources.Load(proto.nextContainer, typeof(LWItemContainerPrototype)) as LWItemContainerPrototype;
		if (proto == backpack.ContainerPrototype)
			return;

		LWItemContainer newBackpack = proto.Instantiate() as LWItemContainer;
		newBackpack.TakeContentsOf(backpack);
		backpack = newBackpack;
	}

	#endregion

	#region Durability

	private IEnumerable<LWItem> DamageableItems()
	{
		LWItem[] equipped = { outfit, mainWeapon, secondaryWeapon, rangedWeapon };
		foreach (LWItem item in equipped)
		{
			if (item != null && item.CanBeDamaged)
				yield return item;
		}
	}

	/// <summary>
	/// Lowest durability step of the equipped items: 0 broken, 1 damaged, 2 fine.
	/// </summary>
	public int GetMinimumEquipmentDurabilityStep()
	{
		// The step starts at 2, so having no damageable item reads as fine.
		int step = 2;
		foreach (LWItem item in DamageableItems())
			step = Mathf.Min(step, item.GetDurabilityStep());
		return step;
	}

	/// <summary>
	/// Shows the damaged or broken equipment warning of the book GUI.
	/// </summary>
	public void CheckEquipmentDurabilityStep()
	{
		int step = GetMinimumEquipmentDurabilityStep();
		BookGuiManager gui = BookGuiManager.Instance;
		// The broken and damaged warnings are exclusive; at most one is set.
		if (step == 0)
		{
			gui.UnsetActiveWarning(BookGuiManager.BookGuiWarning.EquipmentDamaged);
			gui.SetActiveWarning(BookGuiManager.BookGuiWarning.EquipmentBroken);
		}
		else if (step == 1)
		{
			gui.UnsetActiveWarning(BookGuiManager.BookGuiWarning.EquipmentBroken);
			gui.SetActiveWarning(BookGuiManager.BookGuiWarning.EquipmentDamaged);
		}
		else
		{
			gui.UnsetActiveWarning(BookGuiManager.BookGuiWarning.EquipmentBroken);
			gui.UnsetActiveWarning(BookGuiManager.BookGuiWarning.EquipmentDamaged);
		}
	}

	#endregion

	#region Inventory content

	/// <summary>
	/// Containers carried, in filling order: backpack then bags.
	/// </summary>
	private IEnumerable<LWItemContainer> InventoryContainers()
	{
		// Empty bag slots are skipped. The belt and the merchant chest are not included here.
		yield return backpack;
		foreach (LWItemContainer bag in bags)
		{
			if (bag != null)
				yield return bag;
		}
	}

	private IEnumerable<LWItemContainer> Containers(bool includeBelt, bool includeInfiniteChest)
	{
		foreach (LWItemContainer container in InventoryContainers())
			yield return container;
		if (includeBelt)
			yield return belt;
		if (includeInfiniteChest && merchantInfiniteChest != null)
			yield return merchantInfiniteChest;
	}

	/// <summary>
	/// Items held in the backpack and bags (and the belt and merchant chest if asked).
	/// </summary>
	public IEnumerable<LWItem> BrowseInventoryItems(bool includeBelt, bool includeInfiniteChest)
	{
		foreach (LWItemContainer container in Containers(includeBelt, includeInfiniteChest))
		{
			foreach (LWItem item in container.Contents)
				yield return item;
		}
	}

	private IEnumerable<LWItem> EquippedItems()
	{
		LWItem[] equipped = { outfit, mainWeapon, secondaryWeapon, rangedWeapon, swordOfTheSun, necklace };
		foreach (LWItem item in equipped)
		{
			if (item != null)
				yield return item;
		}
		foreach (LWJewel ring in rings)
		{
			if (ring != null)
				yield return ring;
		}
		foreach (LWItemContainer bag in bags)
		{
			if (bag != null)
				yield return bag;
		}
	}

	public int GetItemCount(ItemTag tag)
	{
		int count = 0;
		foreach (LWItem item in BrowseInventoryItems(true, false))
		{
			if (item.HasTag(tag))
				count += item.StackCounter;
		}
		return count;
	}

	public int GetItemCount(ItemTag tag, int level, bool includeBelt)
	{
		int count = 0;
		foreach (LWItem item in BrowseInventoryItems(includeBelt, false))
		{
			if (item.HasTag(tag) && item.Level == level)
				count += item.StackCounter;
		}
		return count;
	}

	public int GetItemCount(LWItemPrototype proto, bool includeBelt = true, bool includeEquipped = false, bool includeInfiniteChest = false)
	{
		int count = 0;
		foreach (LWItem item in BrowseInventoryItems(includeBelt, includeInfiniteChest))
		{
			if (item.Prototype == proto)
				count += item.StackCounter;
		}
		if (includeEquipped)
		{
			foreach (LWItem item in EquippedItems())
			{
				if (item.Prototype == proto)
					count += item.StackCounter;
			}
		}
		return count;
	}

	public T GetItem<T>(ItemTag tag, int level, bool includeBelt) where T : LWItem
	{
		foreach (LWItem item in BrowseInventoryItems(includeBelt, false))
		{
			T typed = item as T;
			if (typed != null && typed.HasTag(tag) && typed.Level == level)
				return typed;
		}
		return null;
	}

	/// <summary>
	/// Uses one item with given tag (from the belt first).
	/// </summary>
	public void ConsumeItem<T>(ItemTag tag) where T : LWItem
	{
		// The belt is searched first, then the backpack, then the bags. Only one unit of one stack
		// is used.
		foreach (LWItemContainer container in new LWItemContainer[] { belt }.Concat(InventoryContainers()))
		{
			for (int i = 0; i < container.Slots; ++i)
			{
				T item = container.GetSlotContent(i) as T;
				if (item != null && item.HasTag(tag))
				{
					item.StackCounter--;
					if (item.StackCounter <= 0)
						container.RemoveItemAt(i);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Lowers the number of items with given tag and level to count (items used in combat).
	/// </summary>
	public void UpdateItemCount<T>(ItemTag tag, int level, int count, bool includeBelt) where T : LWItem
	{
		// The amount removed is the current count minus the target. For example, holding 5 with
		// count 3 removes 2. When the target is at or above the count held, the difference is zero
		// or less and nothing is removed.
		RemoveFromStacks(Containers(includeBelt, false), item => item is T && item.HasTag(tag) && item.Level == level,
			GetItemCount(tag, level, includeBelt) - count);
	}

	/// <summary>
	/// Takes count items off the matching stacks, in the containers' order; a stack used up leaves its slot.
	/// </summary>
	private static void RemoveFromStacks(IEnumerable<LWItemContainer> containers, Predicate<LWItem> matches, int count)
	{
		foreach (LWItemContainer container in containers)
		{
			for (int i = 0; i < container.Slots && count > 0; ++i)
			{
				LWItem item = container.GetSlotContent(i);
				if (item == null || !matches(item))
					continue;
				// For example, count 7 over stacks of 5 and 4 takes all 5, which empties that
				// slot, then takes 2, leaving 2.
				int removed = Mathf.Min(count, item.StackCounter);
				item.StackCounter -= removed;
				count -= removed;
				if (item.StackCounter <= 0)
					container.RemoveItemAt(i);
			}
		}
	}

	#endregion

	#region Projectiles

	private ItemTag RangedWeaponAmmoTag
	{
		// A crossbow takes arrows, and any other ranged weapon takes knives. A ranged weapon must
		// be equipped.
		get { return rangedWeapon.HasTag(ItemTag.CrossBow) ? ItemTag.Arrow : ItemTag.Knife; }
	}

	public int GetProjectileLevel(string weaponClassId)
	{
		int level;
		if (projectileLevels.TryGetValue(weaponClassId, out level))
			return level;
		// A weapon class with no level set reads as level 0.
		return 0;
	}

	public void SetProjectileLevel(string weaponClassId, int level)
	{
		projectileLevels[weaponClassId] = level;
	}

	/// <summary>
	/// Switches the ranged weapon to the best ammo level the player has when the current one is missing
	/// (or, in combat, used up).
	/// </summary>
	/// <returns>The number of projectiles of the new level, 0 when the level did not change.</returns>
	public int FixRangedWeaponAmmoLevel(bool currentLevelUsedUp)
	{
		string classId = rangedWeapon.WeaponClassId;
		ItemTag tag = RangedWeaponAmmoTag;
		int current = GetProjectileLevel(classId);
		// The current level is kept while any of it is left outside the belt, unless it is
		// reported used up.
		if (!currentLevelUsedUp && GetItemCount(tag, current, false) > 0)
			return 0;

		int bestLevel = -1;
		foreach (LWItem item in BrowseInventoryItems(false, false))
		{
			// The current level is excluded so a used-up level is not picked again; otherwise the
			// highest level carried wins.
			if (item.HasTag(tag) && item.Level != current && item.Level > bestLevel)
				bestLevel = item.Level;
		}
		if (bestLevel < 0)
			return 0;

		SetProjectileLevel(classId, bestLevel);
		return GetItemCount(tag, bestLevel, false);
	}

	#endregion

	#region Adding and removing items

	/// <summary>
	/// How many of count items like given one fit in the inventory.
	/// </summary>
	public int GetMaxAddableStack(LWItem item, int count, bool includeInfiniteChest = false)
	{
		// With the chest included, everything counts as fitting.
		if (includeInfiniteChest && merchantInfiniteChest != null)
			return count;

		int room = 0;
		foreach (LWItemContainer container in InventoryContainers())
		{
			if (!container.IsAllowedContent(item))
				continue;
			// Each empty slot adds a full MaxStack and each matching stack adds its free room.
			// Counting stops once count is reached. For example, count 10 and MaxStack 5, with a
			// stack of 3 and one empty slot, give 2 + 5 = 7.
			for (int i = 0; i < container.Slots && room < count; ++i)
			{
				LWItem content = container.GetSlotContent(i);
				if (content == null)
					room += item.MaxStack;
				else if (content.Prototype == item.Prototype)
					room += Mathf.Max(0, content.MaxStack - content.StackCounter);
			}
		}
		return Mathf.Min(room, count);
	}

	public bool CanAddItem(LWItem item, bool stack = false)
	{
		return CanAddItems(new List<LWItem> { item }, stack);
	}

	/// <summary>
	/// Do all the items fit in the inventory (stacked on items alike if asked).
	/// </summary>
	public bool CanAddItems(List<LWItem> items, bool stack = false)
	{
		// stacked records the room already planned on each existing stack, and taken records the
		// empty slots already planned. This stops several items from claiming the same space.
		Dictionary<LWItem, int> stacked = new Dictionary<LWItem, int>();
		HashSet<KeyValuePair<LWItemContainer, int>> taken = new HashSet<KeyValuePair<LWItemContainer, int>>();
		foreach (LWItem item in items)
		{
			int remaining = item.StackCounter;
			if (stack)
			{
				foreach (LWItem content in BrowseInventoryItems(false, false))
				{
					if (remaining <= 0)
						break;
					if (content.Prototype != item.Prototype)
						continue;
					int already;
					stacked.TryGetValue(content, out already);
					// For example, MaxStack 10, StackCounter 7 and 2 already planned leave room
					// for 1.
					int fit = Mathf.Min(remaining, content.MaxStack - content.StackCounter - already);
					if (fit > 0)
					{
						stacked[content] = already + fit;
						remaining -= fit;
					}
				}
			}
			if (remaining <= 0)
				continue;
			// Whatever is left of an item is planned into one empty slot.
			if (!FindEmptySlot(item, taken))
				return false;
		}
		return true;
	}

	private bool FindEmptySlot(LWItem item, HashSet<KeyValuePair<LWItemContainer, int>> taken)
	{
		foreach (LWItemContainer container in InventoryContainers())
		{
			if (!container.IsAllowedContent(item))
				continue;
			for (int i = 0; i < container.Slots; ++i)
			{
				KeyValuePair<LWItemContainer, int> slot = new KeyValuePair<LWItemContainer, int>(container, i);
				if (container.GetSlotContent(i) == null && !taken.Contains(slot))
				{
					taken.Add(slot);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Stacks the item on the items alike in the inventory.
	/// </summary>
	/// <returns><c>true</c> if the whole stack went in.</returns>
	public bool TryStackItem(LWItem item)
	{
		foreach (LWItem content in BrowseInventoryItems(false, false))
		{
			// The item itself is skipped in case it is already in the inventory.
			if (content == item || content.Prototype != item.Prototype)
				continue;
			int fit = Mathf.Min(item.StackCounter, content.MaxStack - content.StackCounter);
			if (fit > 0)
			{
				content.StackCounter += fit;
				item.StackCounter -= fit;
			}
			if (item.StackCounter <= 0)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Puts the item in the inventory, on the stacks of items alike first unless asked not to.
	/// </summary>
	/// <returns><c>false</c> if it did not fit (the part stacked stays stacked).</returns>
	public bool AddItem(LWItem item, bool stack = true)
	{
		// If stacking leaves a remainder, the remainder goes into a slot as its own item.
		if (stack && TryStackItem(item))
			return true;
		foreach (LWItemContainer container in InventoryContainers())
		{
			if (container.IsAllowedContent(item) && container.AddItem(item))
				return true;
		}
		return false;
	}

	public bool AddItems(List<LWItem> items, bool stack = true)
	{
		bool ret = true;
		foreach (LWItem item in items)
			ret &= AddItem(item, stack);
		return ret;
	}

	/// <summary>
	/// Puts the item in the inventory or, when full, in the merchant's chest.
	/// </summary>
	public void AddItemIncludingInfiniteChest(LWItem item)
	{
		if (AddItem(item, true))
			return;
		if (!merchantInfiniteChest.AddItem(item))
		{
			// The chest grows by one slot whenever it is full.
			merchantInfiniteChest.SetMinSize(merchantInfiniteChest.Slots + 1);
			merchantInfiniteChest.AddItem(item);
		}
	}

	public void AddItemsIncludingInfiniteChest(List<LWItem> items)
	{
		foreach (LWItem item in items)
			AddItemIncludingInfiniteChest(item);
	}

	/// <summary>
	/// Removes count items of the given stack (the whole stack when count is negative).
	/// </summary>
	/// <returns><c>true</c> if the item was found.</returns>
	public bool RemoveItem(LWItem item, int count = -1, bool includeBelt = true, bool includeEquipped = true)
	{
		// A count below the stack size only lowers the counter, without searching; a count of 0
		// changes nothing and still returns true. A negative count, or one at or above the stack
		// size, removes the whole item.
		if (count >= 0 && count < item.StackCounter)
		{
			item.StackCounter -= count;
			return true;
		}

		// The merchant chest is always searched here.
		foreach (LWItemContainer container in Containers(includeBelt, true))
		{
			if (container.RemoveItem(item))
				return true;
		}

		if (includeEquipped)
		{
			if (item == outfit) { outfit = null; return true; }
			if (item == mainWeapon) { mainWeapon = null; return true; }
			if (item == secondaryWeapon) { secondaryWeapon = null; return true; }
			if (item == rangedWeapon) { rangedWeapon = null; return true; }
			// The necklace and rings go through Necklace and SetRing so their modifier sets are
			// removed. The sword of the sun, backpack and belt are not cleared here.
			if (item == necklace) { Necklace = null; return true; }
			int index = Array.IndexOf(rings, item);
			if (index >= 0) { SetRing(index, null); return true; }
			index = Array.IndexOf(bags, item);
			if (index >= 0) { bags[index] = null; return true; }
		}
		return false;
	}

	/// <summary>
	/// Removes count items made from given prototype (crafting material), from the inventory and the belt.
	/// </summary>
	public void RemoveItemsOfType(LWItemPrototype proto, int count)
	{
		// The belt is included here, but the merchant chest is not.
		RemoveFromStacks(Containers(true, false), item => item.Prototype == proto, count);
	}

	#endregion

	#region Story items and premium items

	/// <summary>
	/// Bag showing the story items of the player in the journal.
	/// </summary>
	public LWItemContainer StoryItemBag { get { return storyItemBag; } }

	/// <summary>
	/// Rebuilds the story item bag from the story items of the player (name -> count) that are items,
	/// "Items/StoryItems/<name>"; the others are marks the story keeps.
	/// </summary>
	public void UpdateStoryItemBag()
	{
		Dictionary<string, int> storyItems = LWApplication.GetInstance().CurrentPlayerState.StoryItems;
		List<LWItem> items = new List<LWItem>();
		foreach (KeyValuePair<string, int> pair in storyItems)
		{
			LWItemPrototype proto = Resources.Load(StoryItemsPath + pair.Key, typeof(LWItemPrototype)) as LWItemPrototype;
			// Entries with a count of zero or less, or with no item prototype at that path, are
			// left out of the bag.
			if (pair.Value <= 0 || proto == null)
				continue;
			LWItem item = proto.Instantiate();
			item.StackCounter = pair.Value;
			items.Add(item);
		}

		// A new bag is built on every call, sized to the number of items.
		storyItemBag = new LWItemContainer();
		storyItemBag.SetMinSize(items.Count);
		foreach (LWItem item in items)
			storyItemBag.AddItem(item);
	}

	/// <summary>
	/// Gives the premium bag (Sommersack) to the owner of the book pass.
	/// </summary>
	public void CheckPremiumItems()
	{
		BookshelfProduct pass = BookshelfManager.Instance.GetProduct(BookshelfProduct.SKU.Pass234);
		if (!pass.skuPurchased)
			return;
		// Nothing is given if a Sommersack is already equipped or carried anywhere, including the
		// belt and the chest.
		foreach (LWItemContainer bag in bags)
		{
			if (bag != null && bag.HasTag(ItemTag.Sommersack))
				return;
		}
		foreach (LWItem item in BrowseInventoryItems(true, true))
		{
			if (item.HasTag(ItemTag.Sommersack))
				return;
		}
		LWItemContainerPrototype proto = Resources.Load(SommersackPath, typeof(LWItemContainerPrototype)) as LWItemContainerPrototype;
		LWItemContainer sommersack = proto.Instantiate() as LWItemContainer;
		// The bag goes into a free bag slot; otherwise it goes into the inventory or, when full,
		// the chest.
		if (!TryEquipBag(sommersack))
			AddItemIncludingInfiniteChest(sommersack);
	}

	private const string SommersackPath = "Items/Bags/Sommersack";
	private const string StoryItemsPath = "Items/StoryItems/";

	#endregion

	private static LWItem InstantiateItem(LWItemPrototype proto)
	{
		// A null prototype leaves the slot empty.
		return proto != null ? proto.Instantiate() : null;
	}
}
