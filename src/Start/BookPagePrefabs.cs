/*
 * Builds the book's page prefabs with the Builder helpers; each method is marked with the
 * Resources path it stands for. The main menu, data selection and cheats pages are made inactive
 * before their page scripts are added, so those scripts do not wake while the prefab is being put
 * together. Menu buttons are option buttons that share a group parent, either ContentRoot or a
 * sub-group, and carry a localized UniTextBox for their text. SlotButton, GroupButton, Text and
 * ItemList are public so the other page builders can reuse them.
 */
using System;
using UnityEngine;
using static Builder;

/*
 * The book's page prefabs (Resources "Book/Prefabs/Pages/..."): the menu pages and the scroll pages.
 */
public static class BookPagePrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/EmptyLeftPage")]
	static GameObject EmptyLeft()
	{
		GameObject page = new GameObject("EmptyLeftPage");
		Render(Node(page, "PageMesh"));
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/EmptyScrollPage")]
	static GameObject EmptyScroll()
	{
		GameObject page = new GameObject("EmptyScrollPage");
		page.AddComponent<EmptyScrollPage>();
		return page;
	}

	// A text box showing a string of the GUI strings.
	public static UniTextBox Text(GameObject parent, string path, string key, string defaultText)
	{
		UniTextBox box = Add<UniTextBox>(parent, path);
		// The key is looked up with defaultText passed along, for example MAIN_MENU_TITLE with
		// "Lone Wolf".
		box.text = GUILocalization.Instance.Localize(key, defaultText);
		return box;
	}

	static OptionButton MenuButton(GameObject page, string name, string key, string defaultText)
	{
		// Every main menu button gets ContentRoot as its group parent, so all five share one
		// group.
		return GroupButton(Node(page, "ContentRoot"), name, key, defaultText);
	}

	// An option button of the group, with its text.
	public static OptionButton GroupButton(GameObject group, string name, string key, string defaultText)
	{
		// Button is called with null text, so no UILabel is made; the text comes from the
		// UniTextBox under Text instead.
		GameObject button = Button(group.transform, name, null);
		Text(button, "Text", key, defaultText);
		OptionButton option = button.AddComponent<OptionButton>();
		option.groupParent = group;
		return option;
	}

	[PrefabBuilder("Book/Prefabs/Pages/MainMenuPage")]
	static GameObject MainMenu()
	{
		GameObject page = new GameObject("MainMenuPage");
		page.SetActive(false);
		Render(Node(page, "PageMesh"));
		Text(page, "ContentRoot/Title", "MAIN_MENU_TITLE", "Lone Wolf");
		MainMenuPage menu = page.AddComponent<MainMenuPage>();
		menu.writeYourStoryButton = MenuButton(page, "WriteYourStoryButton", "MAIN_MENU_WRITE_YOUR_STORY", "Write your story");
		menu.extrasButton = MenuButton(page, "ExtrasButton", "MAIN_MENU_EXTRAS", "Extras");
		menu.optionsButton = MenuButton(page, "OptionsButton", "MAIN_MENU_OPTIONS", "Options");
		menu.shopButton = MenuButton(page, "ShopButton", "MAIN_MENU_SHOP", "Bookshelf");
		menu.exitButton = MenuButton(page, "ExitButton", "MAIN_MENU_EXIT", "Exit");

		GameObject bar = Node(page, "ContentRoot/SocialBarRoot");
		SocialBar social = bar.AddComponent<SocialBar>();
		social.movingRoot = Node(bar, "SocialBar").transform;
		// The bar button and the social buttons live under the moving root, while the input bypass
		// button is a direct child of the bar, outside it.
		social.barButton = Button(social.movingRoot, "BarButton", null);
		Node(social.barButton, "IconRoot");
		social.inputBypass = Button(bar.transform, "InputBypass", null);
		social.buttonBlinker = Add<Blinker>(social.movingRoot, "BarButton/Blinker");
		menu.socialBar = social;
		Transform buttons = Node(social.movingRoot, "SocialButtonsRoot").transform;
		menu.achievementsButton = Button(buttons, "AchievementsButton", null);
		// The achievements button's sprite is also handed to the social bar.
		social.achievementButtonSprite = menu.achievementsButton.AddComponent<UISprite>();
		menu.twitterButton = Button(buttons, "TwitterButton", null);
		menu.facebookButton = Button(buttons, "FacebookButton", null);
		menu.moreGamesButton = Button(buttons, "MoreGamesButton", null);
		menu.websiteButton = Button(buttons, "WebsiteButton", null);
		// The cheats and reset-achievements buttons start inactive.
		menu.cheatsButton = Inactive(Button(page.transform, "ContentRoot/CheatsButton", null));
		menu.resetAchievementsButton = Inactive(Button(page.transform, "ContentRoot/ResetAchievementsButton", null));
		StorePrefabs.Crystals(page);
		CloudPrefabs.Buttons(page);
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/DataSelectionPage")]
	static GameObject DataSelection()
	{
		GameObject page = new GameObject("DataSelectionPage");
		page.SetActive(false);
		GameObject content = Node(page, "ContentRoot");
		// The slot count is read from the application when the prefab is built. For example, 3
		// slots make Slot1 to Slot3 with slotIndex 0 to 2. A count of zero leaves the slots array
		// empty.
		int count = LWApplication.GetInstance().GetMaxSlots();
		GameObject[] slots = new GameObject[count];
		for (int i = 0; i < count; ++i)
		{
			GameObject slot = Button(content.transform, string.Format("Slot{0}", i + 1), null);
			// All slots are option buttons of one group, ContentRoot.
			slot.AddComponent<OptionButton>().groupParent = content;
			DataSelectionSlot data = slot.AddComponent<DataSelectionSlot>();
			data.slotIndex = i;
			data.emptyLabel = Add<UniTextBox>(slot, "EmptyLabel");
			data.nameLabel = Add<UniTextBox>(slot, "NameLabel");
			data.playtimeLabel = Add<UniTextBox>(slot, "PlaytimeLabel");
			data.goldLabel = Add<UniTextBox>(slot, "GoldLabel");
			data.horizontalSeparator = Add<UISprite>(slot, "HorizontalSeparator");
			data.verticalSeparator = Add<UISprite>(slot, "VerticalSeparator");
			data.playtimeSprite = Add<UISprite>(slot, "PlaytimeIcon");
			data.goldSprite = Add<UISprite>(slot, "GoldIcon");
			data.continueButton = SlotButton(slot, "ContinueButton");
			data.deleteButtonPatch = Node(slot, "DeletePatch");
			data.deleteButton = SlotButton(data.deleteButtonPatch, "DeleteButton");
			slots[i] = slot;
		}
		page.AddComponent<DataSelectionPage>().slots = slots;
		return page;
	}

	public static BookGuiButton SlotButton(GameObject parent, string name)
	{
		GameObject go = Button(parent.transform, name, null);
		BookGuiButton button = go.AddComponent<BookGuiButton>();
		button.foregroundImage = Add<UISprite>(go, "Foreground");
		// The foreground's TweenAlpha starts disabled, so it does not run until something enables
		// it.
		button.foregroundImage.gameObject.AddComponent<TweenAlpha>().enabled = false;
		return button;
	}

	// A vertical list that scrolls, its elements under ItemsRoot.
	public static ShopItemList ItemList(GameObject parent, string path)
	{
		// This is the non-generic form, for a plain ShopItemList.
		return ItemList<ShopItemList>(parent, path);
	}

	public static T ItemList<T>(GameObject parent, string path) where T : ShopItemList
	{
		// Add reuses a T already on the node; the list then gets a collider and an ItemsRoot node
		// for its elements.
		T list = Add<T>(parent, path);
		list.gameObject.AddComponent<BoxCollider>();
		list.itemsRoot = Node(list.gameObject, "ItemsRoot").transform;
		return list;
	}

	[PrefabBuilder("Book/Prefabs/Pages/CheatsPage")]
	static GameObject Cheats()
	{
		GameObject page = new GameObject("CheatsPage");
		page.SetActive(false);
		GameObject content = Node(page, "ContentRoot");
		CheatsPage cheats = page.AddComponent<CheatsPage>();
		GameObject qualityDebugger = Node(content, "QualityDebugger");
		// Both quality debugger buttons are grouped under QualityDebugger and labelled through the
		// UILabel that Button creates for non-null text.
		cheats.enableQD = Button(qualityDebugger.transform, "EnableButton", "Quality debugger on").AddComponent<OptionButton>();
		cheats.enableQD.groupParent = qualityDebugger;
		cheats.disableQD = Button(qualityDebugger.transform, "DisableButton", "Quality debugger off").AddComponent<OptionButton>();
		cheats.disableQD.groupParent = qualityDebugger;
		cheats.itemListRoot = ItemList(content, "List");
		// The launch button is an inactive template of its own, not parented under the page. It
		// holds a collider, an option button and a text box.
		GameObject launch = new GameObject("LaunchButton");
		launch.SetActive(false);
		launch.AddComponent<BoxCollider>();
		launch.AddComponent<OptionButton>();
		Add<UniTextBox>(launch, "Text");
		cheats.launchCombatButtonPrefab = launch;
		cheats.elementSeparatorPrefab = Inactive(new GameObject("Separator"));
		// The first word of each entry is a session name; Rockstarn_Giaks_A1 and Kinds_Enemies_K1
		// are also the sessions the arena's banner and storm decorations follow.
		cheats.sessions = new[] { "Rockstarn_Giaks_A1 LW_Rockstarn_Arena", "Temple_Giaks_T1 LW_Rockstarn_Arena", "Kinds_Enemies_K1 LW_Rockstarn_Arena" };
		cheats.lockpickingSessions = new[] { "Lockpicking_A1 LockpickingInterior" };
		cheats.shantiCubeSessions = new[] { "ShantiCube_A1 ShantiCubeTemple" };
		return page;
	}
}
