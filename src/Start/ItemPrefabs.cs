using System;
using UnityEngine;
using static Builder;

/*
 * What shows items: the atlas of the item icons ("Items/Atlases/IconsAtlas", which the items' atlas pointer
 * names), the item details that the item popups hold ("Book/Prefabs/Popups/ItemDetailsPrefab") and the parts
 * of an inventory slot.
 */
public static class ItemPrefabs
{
	[PrefabBuilder("Items/Atlases/IconsAtlas")]
	static GameObject IconsAtlas()
	{
		GameObject atlas = Inactive(new GameObject("IconsAtlas"));
		atlas.AddComponent<UIAtlas>();
		return atlas;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ItemDetailsPrefab")]
	static GameObject ItemDetails()
	{
		GameObject details = Inactive(new GameObject("ItemDetails"));
		foreach (string text in new[] { "Type", "Description", "DescriptionLower", "DescriptionQuestItem", "MainStat", "Stat0", "Stat1", "Stat2", "Durability" })
			Add<UniTextBox>(details, text);
		details.transform.Find("MainStat").GetComponent<UniTextBox>().style = Resources.Load<UniTextStyle>("Common/Fonts/ItemStat");
		for (int i = 0; i < 3; ++i)
			Node(details, string.Format("UpgradeRoot/u{0}/diamond", i));
		return details;
	}

	// An inventory slot of the given kind: a collider, its icon, filler, highlight and drop sprites.
	public static T Slot<T>(GameObject parent, string path, BaseInventoryPage page) where T : InventorySlot
	{
		GameObject go = Button(parent.transform, path, null);
		T slot = go.AddComponent<T>();
		slot.parent = page;
		slot.icon = Add<UISprite>(go, "Icon");
		slot.filler = Add<UISprite>(go, "Filler");
		slot.filler.spriteName = "slot_filler";
		slot.highlight = Add<UISprite>(go, "Highlight");
		slot.dropInfo = Add<UISprite>(go, "DropInfo");
		return slot;
	}

	// Places the object and makes its collider a flat square of that side, as NGUI's are.
	public static void Flat(GameObject go, Vector3 position, float side)
	{
		go.transform.localPosition = position;
		go.GetComponent<BoxCollider>().size = new Vector3(side, side, 0f);
	}

	// The stack size shown on a slot.
	public static InventoryStackCounter StackCounter(GameObject slot)
	{
		InventoryStackCounter counter = Add<InventoryStackCounter>(slot, "StackCounter");
		counter.highlight = Add<UISprite>(counter.gameObject, "Highlight");
		counter.background = Add<UISprite>(counter.gameObject, "Background");
		counter.label = Add<UILabel>(counter.gameObject, "Label");
		return counter;
	}

	// A slot of a bag's content, with its background, disabler, stack counter and durability warning.
	public static BagContentSlot BagContent(GameObject parent, string path, BaseInventoryPage page, int row, int col)
	{
		BagContentSlot slot = Slot<BagContentSlot>(parent, path, page);
		slot.row = row;
		slot.col = col;
		slot.highlightBkg = Add<UISprite>(slot.gameObject, "HighlightBkg");
		slot.disabler = Add<UISprite>(slot.gameObject, "Disabler");
		slot.stackCounter = StackCounter(slot.gameObject);
		InventoryDurabilityRoot durability = Add<InventoryDurabilityRoot>(slot.gameObject, "Durability");
		durability.highlight = Add<UISprite>(durability.gameObject, "Highlight");
		durability.background = Add<UISprite>(durability.gameObject, "Background");
		durability.icon = Add<UISprite>(durability.gameObject, "Icon");
		durability.damagedSpriteName = "durability_damaged";
		durability.brokenSpriteName = "durability_broken";
		slot.durabilityRoot = durability;
		return slot;
	}

	// The player's backpack and two bags, over the five columns of the content of the bag shown.
	public static void Bags(GameObject root, BaseInventoryPage page, float top)
	{
		string[] bags = { "Backpack", "Bag1", "Bag2" };
		for (int i = 0; i < bags.Length; ++i)
		{
			ItemContainerSlot bag = Slot<ItemContainerSlot>(root, "InventoryRoot/BagRoot/" + bags[i], page);
			bag.containerType = (ItemContainerSlot.ContainerType)i;
			Flat(bag.gameObject, new Vector3(100f * i - 200f, top, 0f), 90f);
		}
		for (int row = 0; row < 4; ++row)
			for (int col = 0; col < 5; ++col)
				Flat(BagContent(root, string.Format("InventoryRoot/BagContentRoot/Slot{0}{1}", row, col), page, row, col).gameObject, new Vector3(100f * col - 200f, top - 200f - 100f * row, 0f), 90f);
	}

	// The icon that follows a dragged item.
	public static InventoryDragTarget DragTarget(GameObject parent, string path)
	{
		InventoryDragTarget target = Add<InventoryDragTarget>(parent, path);
		target.icon = Add<UISprite>(target.gameObject, "Icon");
		target.filler = Add<UISprite>(target.gameObject, "Filler");
		target.highlight = Add<UISprite>(target.gameObject, "Highlight");
		Inactive(target.gameObject);
		return target;
	}
}
