using System;
using UnityEngine;
using static Builder;

/*
 * The store: the main menu's act crystals, the product button of the bookshelf lists, the purchase popup
 * ("Book/Prefabs/Popups/MiniBookshelfPopup") and the contents of the merchant page's premium tab.
 */
public static class StorePrefabs
{
	// A content that shows and hides itself with the given content animations.
	public static GameObject Animated(GameObject go, params string[] names)
	{
		return Animated<ContentAnimation>(go, 0.25f, names).gameObject;
	}

	// The act crystals of the main menu page, each showing its act as unavailable, purchasable or playable.
	public static void Crystals(GameObject page)
	{
		for (int act = 1; act <= 4; ++act)
		{
			GameObject crystal = Node(page, string.Format("ContentRoot/Crystals/Act{0}Crystal", act));
			string text = GUILocalization.Instance.Localize(string.Format("BOOKSHELF_ACT{0}_TITLE", act), string.Format("Act {0}", act));
			foreach (string state in new[] { "Unavailable", "Playable" })
				Add<UILabel>(Inactive(Node(crystal, state)), "Label").text = text;
			Inactive(Button(crystal.transform, "Purchasable", text));
			Clips(Node(crystal, "Animation"), 0.5f, "CrystalNewAppear", "CrystalNewDisappear");
			crystal.AddComponent<MainMenuCrystalButton>().actSku = (BookshelfProduct.SKU)act;
		}
	}

	// A product of the bookshelf lists: its title, price, vignette and buy button.
	[PrefabBuilder("Book/Prefabs/PageElements/PremiumShopListElement")]
	static GameObject ProductButton()
	{
		GameObject go = Inactive(new GameObject("PremiumShopListElement"));
		go.AddComponent<UIPanel>();
		BookshelfButton button = go.AddComponent<BookshelfButton>();
		button.title = Add<UniTextBox>(go, "Title");
		button.price = Add<UniTextBox>(go, "Price");
		button.vignette = Add<UISprite>(go, "Vignette");
		GameObject buy = Button(go.transform, "BuyButton", null);
		button.button = buy.AddComponent<BookGuiButton>();
		button.button.foregroundImage = Add<UISprite>(buy, "Foreground");
		return go;
	}

	[PrefabBuilder("Book/Prefabs/Popups/MiniBookshelfPopup")]
	static GameObject MiniBookshelf()
	{
		MiniBookshelfPopupController popup = PopupPrefabs.Popup<MiniBookshelfPopupController>("MiniBookshelfPopup", false, true);
		Animated(popup.objBackground, "Intro", "Exit");
		GameObject contents = Animated(popup.objContentsRoot, "Intro", "Exit");
		popup.objNoButton.AddComponent<OptionButton>().groupParent = contents;
		popup.buttonPrefab = Resources.Load<GameObject>("Book/Prefabs/PageElements/PremiumShopListElement");
		popup.decorationsRoot = Inactive(Animated(Node(contents, "Decorations"), "Intro", "Exit"));
		popup.loadingRoot = Inactive(Loading(contents));
		popup.buttonsRoot = Inactive(Animated(Node(contents, "Buttons"), "Intro", "Exit"));
		popup.errorRoot = Inactive(Animated(Node(contents, "Error"), "Intro", "Exit"));
		popup.errorLabel = Add<UniTextBox>(popup.errorRoot, "Label");
		popup.alternateButtonObj = PopupPrefabs.Option(contents, "AlternateButton", null).gameObject;
		Add<UniTextBox>(popup.alternateButtonObj, "Text");
		return popup.gameObject;
	}

	// The turning wheel shown while the store answers: it rotates, and its icon comes and goes.
	static GameObject Loading(GameObject parent)
	{
		GameObject loading = Animated(Node(parent, "Loading"), "Rotate");
		Add<UISprite>(loading, "Icon");
		Animated<SpriteFadeContent>(Node(loading, "Icon"), 0.25f, "Intro", "Exit");
		return loading;
	}

	// The premium tab of the merchant page: the products of the store, a message while it answers, its errors.
	public static GameObject PremiumShopTab(GameObject root)
	{
		PremiumShopTab tab = root.AddComponent<PremiumShopTab>();
		tab.messageRoot = Inactive(Animated(Node(root, "Message"), "Intro", "Exit"));
		tab.loadingRoot = Loading(tab.messageRoot);
		tab.itemsList = Inactive(Animated(BookPagePrefabs.ItemList(root, "Products").gameObject, "Intro", "Exit"));
		tab.errorRoot = Inactive(Animated(Node(root, "Error"), "Intro", "Exit"));
		tab.errorLabel = Add<UniTextBox>(tab.errorRoot, "Label");
		tab.buttonPrefab = Resources.Load<GameObject>("Book/Prefabs/PageElements/PremiumShopListElement");
		tab.restorePurchasesRoot = Node(root, "RestorePurchases");
		GameObject restore = Button(tab.restorePurchasesRoot.transform, "RestoreButton", null);
		restore.AddComponent<BookGuiButton>().foregroundImage = Add<UISprite>(restore, "Foreground");
		return root;
	}
}
