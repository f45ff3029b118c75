using System;
using UnityEngine;
using static Builder;
using static BookPagePrefabs;
using static LockpickingScene;

/*
 * The item info popup ("Book/Prefabs/Popups/ItemInfoPopup") with the parts its states show and hide: the item's
 * frame, title and details, the use, discard, confirm and back buttons, the count selector, the sell value, the
 * warnings and the bars of the stats that an item used changes.
 */
public static class ItemInfoPrefabs
{
	[PrefabBuilder("Book/Prefabs/Popups/ItemInfoPopup")]
	static GameObject ItemInfo()
	{
		GameObject popup = Inactive(new GameObject("ItemInfoPopup"));
		GameObject root = Node(popup, "Root");
		GUILocalization strings = GUILocalization.Instance;
		Node(root, "PopupBackground");
		Message(root, "Shade", popup, "Shade_Clicked", null);
		Message(root, "BackButton", popup, "BackButton_Clicked", strings.Localize("POPUP_BACK", "Back"));
		Message(root, "UseButton", popup, "UseButton_Clicked", strings.Localize("POPUP_ITEM_USE", "Use"));
		Message(root, "DiscardButton", popup, "DiscardButton_Clicked", strings.Localize("POPUP_ITEM_DISCARD", "Discard"));
		Message(root, "ConfirmButton", popup, "ConfirmButton_Clicked", strings.Localize("POPUP_ITEM_CONFIRM", "Confirm"));
		Button(root.transform, "InventoryButtonRoot", strings.Localize("POPUP_ITEM_INVENTORY", "Inventory"));
		GameObject selector = Node(root, "MultipleSelector");
		Button(selector.transform, "LeftArrowButton", "<");
		Button(selector.transform, "RightArrowButton", ">");
		Add<UniTextBox>(selector, "StackNumberText");
		Add<UniTextBox>(root, "SellValueRoot/Value");
		Inactive(Node(root, "SellValueRoot/GoldSymbol"));
		Text(root, "ContentText/CantSellRoot", "POPUP_ITEM_CANT_SELL", "Cannot be sold");
		string[] bars = { "VitalityRoot", "EnduranceRoot", "KaiPowerRoot" };
		for (int i = 0; i < bars.Length; ++i)
			Bar(Node(root, "BarsRoot/" + bars[i]), (PopupSliderStat.StatType)i);
		Add<UniTextBox>(root, "Title/ItemName");
		Text(root, "Title/WarningTitle", "POPUP_ITEM_WARNING", "Warning");
		Text(root, "ContentText/ConfirmDiscardSingleText", "POPUP_ITEM_DISCARD_SINGLE", "Discard this item?");
		Text(root, "ContentText/ConfirmDiscardMultiText", "POPUP_ITEM_DISCARD_MULTI", "How many do you discard?");
		Text(root, "ContentText/ConfirmDiscardAllText", "POPUP_ITEM_DISCARD_ALL", "Discard all the items left?");
		Text(root, "ContentText/FullInventoryText", "POPUP_ITEM_INVENTORY_FULL", "Your inventory is full.");
		Add<UniTextBox>(root, "ContentText/CannotUseBeltActionText");
		Add<UISprite>(root, "ItemInfoFrame/IconRoot/Icon");
		Node(root, "ItemInfoFrameBottomBar");
		Node(root, "WarningFrame");
		Node(root, "WarningFrameNoButton");
		Button(root.transform, "3DModelButton", null);
		Node(root, "3DModelRoot");
		popup.AddComponent<ItemInfoPopup>();
		return popup;
	}

	// A bar of a stat: its track, frame, filling, glow and value.
	static void Bar(GameObject root, PopupSliderStat.StatType type)
	{
		PopupSliderStat bar = root.AddComponent<PopupSliderStat>();
		bar.statType = type;
		bar.saturationScale = 1f;
		bar.barTrack = Node(root, "Track").transform;
		bar.barTrack.localScale = new Vector3(300f, 20f, 1f);
		bar.frameSprite = Add<UISprite>(root, "Frame");
		bar.filledSprite = Add<UISprite>(root, "Filled");
		bar.glow = Add<UISprite>(root, "Glow");
		bar.valueTextBox = Add<UniTextBox>(root, "Value");
	}
}
