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
		slot.highlight = Add<UISprite>(go, "Highlight");
		slot.dropInfo = Add<UISprite>(go, "DropInfo");
		return slot;
	}

	// A slot of a bag's content, with its background, disabler and stack counter.
	public static BagContentSlot BagContent(GameObject parent, string path, BaseInventoryPage page, int row, int col)
	{
		BagContentSlot slot = Slot<BagContentSlot>(parent, path, page);
		slot.row = row;
		slot.col = col;
		slot.highlightBkg = Add<UISprite>(slot.gameObject, "HighlightBkg");
		slot.disabler = Add<UISprite>(slot.gameObject, "Disabler");
		InventoryStackCounter counter = Add<InventoryStackCounter>(slot.gameObject, "StackCounter");
		counter.highlight = Add<UISprite>(counter.gameObject, "Highlight");
		counter.background = Add<UISprite>(counter.gameObject, "Background");
		counter.label = Add<UILabel>(counter.gameObject, "Label");
		slot.stackCounter = counter;
		return slot;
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
