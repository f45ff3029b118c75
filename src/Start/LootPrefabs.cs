using System;
using UnityEngine;
using static Builder;

/*
 * The loot page ("Book/Prefabs/Pages/LootPage"): the gold of the loot, the list its items are laid in, one entry
 * (a LootItem) per item, and the take-all and discard-all buttons.
 */
public static class LootPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/LootPage")]
	static GameObject Loot()
	{
		GameObject page = Inactive(new GameObject("LootPage"));
		GameObject content = Node(page, "ContentRoot");
		BookPagePrefabs.Text(content, "Title", "LOOT_TITLE", "Loot");
		Add<UniTextBox>(content, "GoldRoot/GoldAmount");
		Node(content, "ItemRoot");
		LootPage loot = page.AddComponent<LootPage>();
		loot.itemAreaHeight = 400f;
		loot.takeAllButton = Button(content.transform, "TakeAllButton", GUILocalization.Instance.Localize("LOOT_TAKE_ALL", "Take all"));
		loot.discardAllButton = Button(content.transform, "DiscardAllButton", GUILocalization.Instance.Localize("LOOT_DISCARD_ALL", "Discard all"));
		loot.lootItemPrefab = Item();
		return page;
	}

	// An entry of the list: a button with the item's icon, name, price and stack number, clicked once or twice.
	static GameObject Item()
	{
		GameObject item = Inactive(PopupPrefabs.PageButton(null, "LootItem", null).gameObject);
		foreach (string text in new[] { "Name", "Price", "StackNumber" })
			Add<UniTextBox>(item, text);
		Node(item, "StackBackground");
		LootItem entry = item.AddComponent<LootItem>();
		entry.doubleClickTime = 0.3f;
		entry.speed = 0.3f;
		return item;
	}
}
