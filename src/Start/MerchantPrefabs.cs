/*
 * Each method marked PrefabBuilder assembles one object tree from new GameObjects, wires its parts
 * into the fields of the component that drives it, and returns the root. Merchant builds the page,
 * then hands the buy and deposit tabs to BuyTab and DepositTab. Every tab's list comes from
 * TabList. The trade and upgrade list elements share the parts made by Element. The buy, sell and
 * buy-back popups start from PopupPrefabs.Popup and are completed by ShopPopup, Stack and Owned;
 * Owned only works on popups created with their no button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Builder;
using static BookPagePrefabs;
using static ItemPrefabs;

/*
 * The merchant page ("Book/Prefabs/Pages/MerchantPage"): the merchant's appearance, the fixed content (the in-game
 * shop's tab buttons, or the premium shop's) and the tab contents that MerchantTabContent switches between: buy
 * (with the inn's rest), deposit into the chest, sell and buy back, upgrade and repair. Also the list elements of
 * the tabs ("Book/Prefabs/PageElements/IngameShopListElement...") and the shop popups ("Book/Prefabs/Popups/...").
 */
public static class MerchantPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/MerchantPage")]
	static GameObject Merchant()
	{
		// The page is deactivated before any component is added. Unity therefore defers the
		// components' Awake and OnEnable until the page is activated, after every field below has
		// been filled in.
		GameObject page = new GameObject("MerchantPage");
		page.SetActive(false);
		GameObject content = Node(page, "ContentRoot");
		MerchantPage merchant = page.AddComponent<MerchantPage>();
		merchant.gearIconSprite = Add<UISprite>(content, "GearIcon");
		merchant.illustrationSprite = Add<UISprite>(content, "Illustration");
		// Only the names of the two appearances are set here, the premium shop's first and the
		// in-game shop's second.
		merchant.merchantsAppearanceData = new List<MerchantPage.MerchantAppearanceData>
		{
			new MerchantPage.MerchantAppearanceData { name = "PremiumShop" },
			new MerchantPage.MerchantAppearanceData { name = "DefaultIngameShop" }
		};
		merchant.dragTarget = ItemPrefabs.DragTarget(page, "DragTarget");
		merchant.horizontalDragLimit = Node(page, "HorizontalDragLimit").transform;
		// The horizontal drag limit sits 400 units left of the page's origin.
		merchant.horizontalDragLimit.localPosition = new Vector3(-400f, 0f, 0f);

		MerchantFixedContent fixedContent = Add<MerchantFixedContent>(content, "FixedContent");
		// Both shop roots of the fixed content start inactive, so neither set of tab buttons shows
		// until one of them is switched on.
		GameObject ingameShop = Inactive(Node(fixedContent.gameObject, "IngameShop"));
		MerchantIngameShop shop = ingameShop.AddComponent<MerchantIngameShop>();
		// Each tab button gets a localization key and a fallback label. The fields keep the
		// button's GameObject rather than what GroupButton returns.
		shop.buyButton = GroupButton(ingameShop, "BuyTab", "SHOP_TAB_BUY", "Buy").gameObject;
		shop.depositButton = GroupButton(ingameShop, "DepositTab", "SHOP_TAB_DEPOSIT", "Chest").gameObject;
		shop.sellButton = GroupButton(ingameShop, "SellTab", "SHOP_TAB_SELL", "Sell").gameObject;
		shop.upgradeButton = GroupButton(ingameShop, "UpgradeTab", "SHOP_TAB_UPGRADE", "Forge").gameObject;
		fixedContent.ingameShopRoot = ingameShop;
		fixedContent.premiumShopRoot = Inactive(Node(fixedContent.gameObject, "PremiumShop"));
		Add<UniTextBox>(fixedContent.premiumShopRoot, "Title").text = GUILocalization.Instance.Localize("PREMIUM_SHOP_NAME", "Bookshelf");

		MerchantTabContent tabs = Add<MerchantTabContent>(content, "TabContent");
		// Every tab root is created inactive under TabContent. BuyTab and DepositTab return the
		// root they were given, so the field still holds the tab's GameObject.
		tabs.ingameBuy = BuyTab(Inactive(Node(tabs.gameObject, "IngameBuy")));
		// The deposit tab receives the page itself, which it passes on to its bags and chest slot.
		tabs.ingameDeposit = DepositTab(Inactive(Node(tabs.gameObject, "IngameDeposit")), merchant);
		tabs.ingameSell = Inactive(Node(tabs.gameObject, "IngameSell"));
		// The sell and upgrade tabs need nothing beyond a list, so their components are added
		// inline with only itemsListRoot set.
		tabs.ingameSell.AddComponent<IngameSellTab>().itemsListRoot = TabList(tabs.ingameSell);
		tabs.ingameUpgrade = Inactive(Node(tabs.gameObject, "IngameUpgrade"));
		tabs.ingameUpgrade.AddComponent<IngameUpgradeTab>().itemsListRoot = TabList(tabs.ingameUpgrade);
		tabs.premiumShop = Inactive(StorePrefabs.PremiumShopTab(Node(tabs.gameObject, "PremiumShop")));
		merchant.fixedContentRoot = fixedContent;
		merchant.tabContentRoot = tabs;
		return page;
	}

	// The list of a tab, one element under the other.
	static GameObject TabList(GameObject tab)
	{
		// Every tab's list spaces its elements 100 units apart. The tabs' itemsListRoot fields
		// take the list's GameObject, not the ShopItemList.
		ShopItemList list = ItemList(tab, "Items");
		list.elementSpacing = 100f;
		return list.gameObject;
	}

	// The merchant's goods, and the inn: its rest button and price, and the shade that falls while the player sleeps.
	static GameObject BuyTab(GameObject root)
	{
		IngameBuyTab tab = root.AddComponent<IngameBuyTab>();
		tab.itemsListRoot = TabList(root);
		tab.restButton = Button(root.transform, "RestButton", GUILocalization.Instance.Localize("TEXT_REST", "Rest"));
		// The price label is placed under the rest button rather than beside it on the tab.
		tab.restPriceLabel = Add<UniTextBox>(tab.restButton, "Price");
		// The shade is created without a parent and kept inactive as a prefab reference; it
		// carries a ContentAnimation set up with the FadeIn and FadeOut names.
		GameObject shade = Inactive(new GameObject("RestShade"));
		Animated<ContentAnimation>(shade, 1f, "FadeIn", "FadeOut");
		tab.restShadePrefab = shade;
		return root;
	}

	// The player's bags beside the chest: items are dragged from the bags (on the scroll's layer) to the chest and back.
	static GameObject DepositTab(GameObject root, MerchantPage page)
	{
		IngameDepositTab tab = root.AddComponent<IngameDepositTab>();
		tab.merchantPage = page;
		ItemPrefabs.Bags(root, page, 200f);
		// The chest slot sits at (600, 200) under ChestRoot and is given the page, like the bags.
		Flat(ItemPrefabs.Slot<ShopChestSlot>(root, "ChestRoot/Chest", page).gameObject, new Vector3(600f, 200f, 0f), 180f);
		GameObject list = TabList(root);
		list.transform.localPosition = new Vector3(400f, 0f, 0f);
		// The list's BoxCollider must already exist from ItemList, or area is null here. Recentred
		// at (200, -150) and sized 500 by 400, it spans x from -50 to 450 and y from -350 to 50 in
		// the list's space, which is itself moved 400 units right.
		BoxCollider area = list.GetComponent<BoxCollider>();
		area.center = new Vector3(200f, -150f, 0f);
		area.size = new Vector3(500f, 400f, 0f);
		tab.itemsListRoot = list;
		// The layer is set last so that every child created above, the bags, the chest slot and
		// the list included, ends up on Scroll. Anything added to the tab afterwards keeps its own
		// layer.
		root.SetLayerRecursively(LayerMask.NameToLayer("Scroll"));
		return root;
	}

	// A list element: its action button (the item's icon), name, first-element decoration and durability.
	static T Element<T>(string name) where T : ItemListElement
	{
		// Elements are made inactive and without a parent, then returned as their component, so
		// TradeElement can add its own labels before taking gameObject.
		GameObject go = Inactive(new GameObject(name));
		T element = go.AddComponent<T>();
		element.actionButton = PopupPrefabs.PageButton(go.transform, "ActionButton", null);
		element.nameLabel = Add<UniTextBox>(go, "Name");
		element.firstElementDecoration = Node(go, "FirstElementDecoration");
		element.durabilityRoot = Node(go, "Durability");
		element.durabilitySprite = Add<UISprite>(go, "Durability/Sprite");
		// Only the sprite names for the damaged and broken states are stored; the one durability
		// sprite shows whichever is chosen.
		element.durabilityDamagedSpriteName = "durability_damaged";
		element.durabilityBrokenSpriteName = "durability_broken";
		return element;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/IngameShopListElementTrade")]
	static GameObject TradeElement()
	{
		ShopItemListElement element = Element<ShopItemListElement>("IngameShopListElementTrade");
		// The trade element adds a price and a quantity count, the count's label nested under the
		// quantity root.
		element.priceLabel = Add<UniTextBox>(element.gameObject, "Price");
		element.quantityRoot = Node(element.gameObject, "Quantity");
		element.quantityLabel = Add<UniTextBox>(element.quantityRoot, "Label");
		return element.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/IngameShopListElementUpgrade")]
	static GameObject UpgradeElement()
	{
		// The upgrade element is the bare ItemListElement, with no price or quantity.
		return Element<ItemListElement>("IngameShopListElementUpgrade").gameObject;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/IngameShopListElementSeparator")]
	static GameObject SeparatorElement()
	{
		// The separator is an empty inactive object with no component at all.
		return Inactive(new GameObject("IngameShopListElementSeparator"));
	}

	// A row of five slots of the chest.
	[PrefabBuilder("Book/Prefabs/PageElements/IngameShopListElementChest")]
	static GameObject ChestElement()
	{
		GameObject go = Inactive(new GameObject("IngameShopListElementChest"));
		// Five slots are laid 100 units apart along x, Slot0 at 0 through Slot4 at 400. They get
		// no page, unlike the deposit tab's chest slot.
		ShopChestContentSlot[] slots = new ShopChestContentSlot[5];
		for (int i = 0; i < slots.Length; ++i)
		{
			slots[i] = ItemPrefabs.Slot<ShopChestContentSlot>(go, "Slot" + i, null);
			Flat(slots[i].gameObject, new Vector3(100f * i, 0f, 0f), 90f);
		}
		// The array keeps creation order, so index i is the slot named Slot plus i.
		go.AddComponent<ShopChestContentMultiSlot>().slots = slots;
		return go;
	}

	// The parts of a shop popup: the item's icon and details, its price, the quantity chosen and the action button.
	static GameObject ShopPopup(dynamic popup, string action, string key, string text)
	{
		// popup is dynamic so the same code can fill the like-named fields of the buy, sell and
		// buy-back controllers. A controller lacking one of these fields fails only at run time,
		// with a binder exception, not at compile time.
		GameObject contents = popup.objContentsRoot;
		popup.itemIconSprite = Add<UISprite>(contents, "ItemIcon");
		popup.priceRoot = Node(contents, "PriceRoot");
		popup.itemPriceLabel = Add<UniTextBox>(contents, "PriceRoot/Price");
		// The details root and the bottom bar are created but kept in no field.
		Node(contents, "ItemDetailsRoot");
		Node(contents, "FrameWithLogo/BottomBarFull");
		popup.quantitySelectionRoot = Node(contents, "QuantityRoot");
		popup.quantityLabel = Add<UniTextBox>(contents, "QuantityRoot/Quantity");
		popup.increaseQuantityButton = Button(contents.transform, "QuantityRoot/IncreaseButton", "+");
		popup.decreaseQuantityButton = Button(contents.transform, "QuantityRoot/DecreaseButton", "-");
		// The action button is returned for the caller to assign, since the controllers name that
		// field differently (purchaseButton or sellButton).
		return PopupPrefabs.PageButton(contents.transform, action, GUILocalization.Instance.Localize(key, text)).gameObject;
	}

	// The stack of an item of the player's: its size on the icon and the most that may be chosen.
	static void Stack(dynamic popup)
	{
		// Also dynamic. Called after ShopPopup, it adds the stack under the same ItemIcon path and
		// the max label under the same QuantityRoot.
		GameObject contents = popup.objContentsRoot;
		popup.itemStackRoot = Node(contents, "ItemIcon/Stack");
		popup.itemStackLabel = Add<UniTextBox>(contents, "ItemIcon/Stack/Label");
		popup.maxQuantityLabel = Add<UniTextBox>(contents, "QuantityRoot/Max");
	}

	// The button that opens the inventory, and the count of the item held there.
	static UniTextBox Owned(PopupController popup)
	{
		// objNoButton is assigned by Popup only when its no flag is true. The buy and buy-back
		// popups pass true; the sell popup passes false and never calls this.
		Add<UILabel>(popup.objNoButton, "Label").text = GUILocalization.Instance.Localize("SHOP_INVENTORY", "Inventory");
		return Add<UniTextBox>(popup.objContentsRoot, "Owned");
	}

	[PrefabBuilder("Book/Prefabs/Popups/BuyItemPopup")]
	static GameObject BuyItem()
	{
		// The last argument gives this popup the no button that Owned relabels as Inventory.
		BuyItemPopupController popup = PopupPrefabs.Popup<BuyItemPopupController>("BuyItemPopup", false, true);
		popup.purchaseButton = ShopPopup(popup, "PurchaseButton", "SHOP_BUY", "Buy");
		popup.itemTypeLabel = Add<UniTextBox>(popup.objContentsRoot, "ItemType");
		popup.ownedQuantityLabel = Owned(popup);
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/SellItemPopup")]
	static GameObject SellItem()
	{
		SellItemPopupController popup = PopupPrefabs.Popup<SellItemPopupController>("SellItemPopup", false, false);
		popup.sellButton = ShopPopup(popup, "SellButton", "SHOP_SELL", "Sell");
		Stack(popup);
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/BuyBackItemPopup")]
	static GameObject BuyBackItem()
	{
		// Uses all three helpers: the shop parts, the stack and the inventory button, the last
		// again needing no = true.
		BuyBackItemPopupController popup = PopupPrefabs.Popup<BuyBackItemPopupController>("BuyBackItemPopup", false, true);
		popup.purchaseButton = ShopPopup(popup, "PurchaseButton", "SHOP_BUY_BACK", "Buy back");
		Stack(popup);
		popup.ownedQuantityLabel = Owned(popup);
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/UpgradeRepairItemPopup")]
	static GameObject UpgradeRepairItem()
	{
		UpgradeRepairItemPopupController popup = PopupPrefabs.Popup<UpgradeRepairItemPopupController>("UpgradeRepairItemPopup", false, false);
		popup.itemIconSprite = Add<UISprite>(popup.objContentsRoot, "ItemIcon");
		// One text-less button serves both actions; the two sprite names below go to the
		// controller for the upgrade and the repair case.
		popup.upgradeRepairButton = PopupPrefabs.PageButton(popup.objContentsRoot.transform, "UpgradeRepairButton", null).gameObject;
		popup.upgradeSpriteName = "upgrade_icon";
		popup.repairSpriteName = "repair_icon";
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/RestPopup")]
	static GameObject Rest()
	{
		RestPopupController popup = PopupPrefabs.Popup<RestPopupController>("RestPopup", false, false);
		GUILocalization strings = GUILocalization.Instance;
		popup.objTitleLabel.text = strings.Localize("TEXT_REST", "Rest");
		popup.objMessageLabel.text = strings.Localize("REST_POPUP_MSG", "Do you want to rest at the inn? Your health, Kai and endurance will be restored.");
		// The purchase button reuses TEXT_REST, the title's key, so both show the same word.
		popup.purchaseButton = PopupPrefabs.PageButton(popup.objContentsRoot.transform, "PurchaseButton", strings.Localize("TEXT_REST", "Rest")).gameObject;
		popup.priceRoot = Node(popup.objContentsRoot, "PriceRoot");
		// Unlike the shop popups, this price label is added under priceRoot itself rather than by
		// a path from the contents.
		popup.priceLabel = Add<UniTextBox>(popup.priceRoot, "Price");
		return popup.gameObject;
	}
}
