using System;
using UnityEngine;
using static Builder;
using static BookPagePrefabs;
using static LockpickingScene;

/*
 * The item info popup ("Book/Prefabs/Popups/ItemInfoPopup") with the parts its states show and hide: the item's
 * frame, title and details, the use, discard, confirm and back buttons, the count selector, the sell value and
 * the warnings (the item details come from "Book/Prefabs/Popups/ItemDetailsPrefab").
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
		Message(root, "BackButton", popup, "BackButton_Clicked", strings.Localize("POPUP_BACK", "Back"));
		Message(root, "UseButton", popup, "UseButton_Clicked", strings.Localize("POPUP_ITEM_TAKE", "Take"));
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
		Node(root, "BarsRoot");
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
}
