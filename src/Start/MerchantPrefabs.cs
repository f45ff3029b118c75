using System;
using System.Collections.Generic;
using UnityEngine;
using static Builder;

/*
 * The merchant page ("Book/Prefabs/Pages/MerchantPage"): the merchant's appearance, the fixed content (the in-game
 * shop's tab buttons, or the premium shop's) and the tab contents that MerchantTabContent switches between.
 */
public static class MerchantPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/MerchantPage")]
	static GameObject Merchant()
	{
		GameObject page = new GameObject("MerchantPage");
		page.SetActive(false);
		GameObject content = Node(page, "ContentRoot");
		MerchantPage merchant = page.AddComponent<MerchantPage>();
		merchant.gearIconSprite = Add<UISprite>(content, "GearIcon");
		merchant.illustrationSprite = Add<UISprite>(content, "Illustration");
		merchant.merchantsAppearanceData = new List<MerchantPage.MerchantAppearanceData>
		{
			new MerchantPage.MerchantAppearanceData { name = "PremiumShop" }
		};

		MerchantFixedContent fixedContent = Add<MerchantFixedContent>(content, "FixedContent");
		GameObject ingameShop = Inactive(Node(fixedContent.gameObject, "IngameShop"));
		MerchantIngameShop shop = ingameShop.AddComponent<MerchantIngameShop>();
		shop.buyButton = TabButton(ingameShop, "BuyButton");
		shop.depositButton = TabButton(ingameShop, "DepositButton");
		shop.sellButton = TabButton(ingameShop, "SellButton");
		shop.upgradeButton = TabButton(ingameShop, "UpgradeButton");
		fixedContent.ingameShopRoot = ingameShop;
		fixedContent.premiumShopRoot = Inactive(Node(fixedContent.gameObject, "PremiumShop"));
		Add<UniTextBox>(fixedContent.premiumShopRoot, "Title").text = GUILocalization.Instance.Localize("PREMIUM_SHOP_NAME", "Bookshelf");

		MerchantTabContent tabs = Add<MerchantTabContent>(content, "TabContent");
		tabs.ingameBuy = Inactive(Node(tabs.gameObject, "IngameBuy"));
		tabs.ingameDeposit = Inactive(Node(tabs.gameObject, "IngameDeposit"));
		tabs.ingameSell = Inactive(Node(tabs.gameObject, "IngameSell"));
		tabs.ingameUpgrade = Inactive(Node(tabs.gameObject, "IngameUpgrade"));
		tabs.premiumShop = Inactive(StorePrefabs.PremiumShopTab(Node(tabs.gameObject, "PremiumShop")));
		merchant.fixedContentRoot = fixedContent;
		merchant.tabContentRoot = tabs;
		return page;
	}

	// A button of the in-game shop that shows one tab.
	static GameObject TabButton(GameObject shop, string name)
	{
		GameObject button = Button(shop.transform, name, null);
		button.AddComponent<OptionButton>().groupParent = shop;
		return button;
	}
}
