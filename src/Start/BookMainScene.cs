/*
 * Builds the BookMain scene in code, creating its objects by path through the Builder helpers and
 * filling the inspector fields their scripts read. Build sets up the managers and the loading
 * screen first, then the Book object: its state machine targets, three NGUI cameras under
 * CamerasRoot and the empty page roots under PagesRoot. Only then does it call BookFlips and
 * BookEffects, because they look those nodes up by path. The scroll, the bookmark, the book GUI
 * and the fullscreen map follow as separate root objects. The GUI root stays inactive while it is
 * filled.
 */
using System;
using UnityEngine;
using static Builder;

/*
 * The book scene ("BookMain"): the bookstand with its cameras and pages, the scroll, the book GUI,
 * the bookmark, the loading screen and the application-wide managers.
 */
public static class BookMainScene
{
	[SceneBuilder("BookMain")]
	static void Build()
	{
		Managers();
		LoadingScreenRoot();

		GameObject book = new GameObject("Book");
		BookstandFsm fsm = book.AddComponent<BookstandFsm>();
		// The three targets are empty nodes under Targets; the state machine reads their
		// transforms.
		fsm.bookPageTarget = Node(book, "Targets/BookPage").transform;
		fsm.scrollPageTarget = Node(book, "Targets/ScrollPage").transform;
		fsm.bothPagesTarget = Node(book, "Targets/BothPages").transform;
		// These cameras must exist before BookFlips.Build. It finds Page1Camera and GuiCamera by
		// path and calls GetComponent on the result, so a missing node would end the build with a
		// null reference.
		UiCamera(book.transform, "CamerasRoot/GuiCamera");
		UiCamera(book.transform, "CamerasRoot/Page1Camera");
		UiCamera(book.transform, "CamerasRoot/Page2Camera");
		// BookFlips.Build adds a renderer to the Gradient node, and BookEffects reads
		// Page1FrontRoot and Page1BackRoot for its bar masks, so these nodes must already be in
		// place.
		Node(book, "PagesRoot/Page1MaskRoot/PageMask/Pivot");
		Node(book, "PagesRoot/Page1MaskRoot/PageMask/Gradient");
		Node(book, "PagesRoot/Page1FrontRoot");
		Node(book, "PagesRoot/Page1BackRoot");
		Node(book, "PagesRoot/Page2FrontRoot");
		Node(book, "PagesRoot/BarsRoot");
		Book bookComponent = book.AddComponent<Book>();
		// The flips array is indexed by each flip type's integer value.
		bookComponent.flips = BookFlips.Build(book);
		BookEffects.Build(book);
		book.AddComponent<BookCameraController>();

		new GameObject("EmptyLeftPageRoot");
		new GameObject("EmptyLeftPageFillerRoot");

		ScrollRoot();
		Bookmark();
		GuiRoot();
		MapPrefabs.FullscreenMap();
	}

	static void Managers()
	{
		GameObject managers = new GameObject("Managers");
		DeviceOrientationManager orientation = managers.AddComponent<DeviceOrientationManager>();
		// On large and on small screens, only the two landscape orientations are allowed.
		orientation.allowAutoRotation = true;
		orientation.supportedOrientationsLargeScreen = new DeviceOrientationManager.OrientationMask { landscapeLeft = true, landscapeRight = true };
		orientation.supportedOrientationsSmallScreen = orientation.supportedOrientationsLargeScreen;
		// The scene's sounds, and the Google Play manager that keeps itself: apart from the managers kept once.
		new GameObject("AudioManager").AddComponent<AudioManager>().soundBankDesc = new[] { Resources.Load<SoundBankDesc>("Sound/BookSounds") };
		new GameObject("AndroidPlayServicesManager").AddComponent<AndroidPlayServicesManager>();
		// The object the system's memory warnings are sent to.
		new GameObject("LWMemoryManager").AddComponent<LWMemoryManager>();
	}

	static void LoadingScreenRoot()
	{
		GameObject root = new GameObject("LoadingScreen");
		// The loading screen's panel has top and bottom halves, soft and quick loading roots, an
		// input mask collider, a logo and a hint.
		LoadingScreen loading = root.AddComponent<LoadingScreen>();
		loading.panel = Node(root, "Panel").transform;
		loading.topPanel = Node(root, "Panel/Top").transform;
		loading.bottomPanel = Node(root, "Panel/Bottom").transform;
		loading.SoftLoadingRoot = Node(root, "Panel/SoftLoading");
		loading.quickLoadingRoot = Node(root, "Panel/QuickLoading");
		// The gear gets a single one-second Rotate clip that does not play on its own.
		loading.InnerGearAnimation = Clips(Node(root, "Panel/Gear"), 1f, "Rotate");
		loading.inputMask = Add<BoxCollider>(root, "Panel/InputMask");
		LoadingLogo logo = Add<LoadingLogo>(root, "Panel/Logo");
		logo.arrowAnimation = LoadingArrow(root, "Panel/Logo/Arrow1");
		logo.arrowAnimation2 = LoadingArrow(root, "Panel/Logo/Arrow2");
		logo.buttonBackground = Add<UISprite>(root, "Panel/Logo/ButtonBackground");
		// The tween and the sprite share the Button node, because Add reuses the node and any
		// component already on it.
		logo.buttonTween = Add<TweenAlpha>(root, "Panel/Logo/Button");
		Add<UISprite>(root, "Panel/Logo/Button");
		logo.hintRoot = Add<LoadingHint>(root, "Panel/Hint");
		Add<UISprite>(root, "Panel/Hint/Sprite");
		// The ring gets a renderer with its own blank material before RingFilled is added.
		Render(Node(root, "Panel/Logo/Ring")).gameObject.AddComponent<RingFilled>();
	}

	// An arrow of the loading logo: a panel with the arrow's animations.
	static Animation LoadingArrow(GameObject root, string path)
	{
		// The panel and the Animation sit on the same node, because Add and Clips both reuse what
		// Node finds. The three half-second clips join the panel's object, and none of them plays
		// automatically.
		Add<UIPanel>(root, path);
		return Clips(Node(root, path), 0.5f, "loading_arrow_reset", "loading_arrow_down", "loading_arrow_up");
	}

	static void ScrollRoot()
	{
		GameObject root = new GameObject("Scroll");
		Node(root, "Pages");
		root.AddComponent<Scroll>();
		Add<ScrollBookmarkController>(root, "Bookmark");
		ScrollBackButton back = Add<ScrollBackButton>(root, "ScrollBack");
		// Button adds a collider under BackButtonRotation, and BookGuiButton is added beside it.
		back.scrollBackButton = Button(back.transform, "BackButtonRotation/ButtonRoot", null).AddComponent<BookGuiButton>();
		Add<PageInputBypass>(root, "InputBypass");
		// the collider over the pages that takes a tap while the bypass is enabled
		Button(root.transform, "InputBypass/PagesCollider", null).AddComponent<PageInputBypassButton>().collider.enabled = false;
	}

	static void Bookmark()
	{
		GameObject root = new GameObject("BookmarkRoot");
		WarningButton(root.transform, "BookmarkRotation/ButtonRoot");
		BookmarkController bookmark = root.AddComponent<BookmarkController>();
		// The Facebook button carries FacebookEnter and FacebookExit clips, half a second each,
		// and a warning button of its own at the child named Button.
		bookmark.facebookButton = Clips(Node(root, "FacebookButton"), 0.5f, "FacebookEnter", "FacebookExit").gameObject.AddComponent<FacebookButton>();
		WarningButton(bookmark.facebookButton.transform, "Button");
	}

	// A book GUI button with its icon and the warning image it may show.
	static void WarningButton(Transform parent, string path)
	{
		// Button is called with null text, so no label is made; the icon sprite shows instead, and
		// the warning image starts inactive.
		GameObject go = Button(parent, path, null);
		BookGuiButtonWarning button = go.AddComponent<BookGuiButtonWarning>();
		button.foregroundImage = Add<UISprite>(go, "Icon");
		button.warningImage = Inactive(Node(go, "Warning"));
	}

	static void GuiRoot()
	{
		GameObject root = new GameObject("BookGui");
		// Unity delays Awake for components on an inactive object until it is activated. Here that
		// happens at the end of the method, when every field below has been set.
		root.SetActive(false);
		BookGuiManager gui = root.AddComponent<BookGuiManager>();
		gui.guiCamera = UiCamera(root.transform, "Camera").gameObject;
		// Four half-second clips: an intro and an exit for each of the top and bottom panels.
		gui.panelsRoot = Clips(Node(root, "Panels"), 0.5f, "BookGuiTop_Intro", "BookGuiBottom_Intro", "BookGuiTop_Exit", "BookGuiBottom_Exit").transform;
		Node(root, "Panels/TopVisibleLocator");
		Node(root, "Panels/BottomVisibleLocator");
		gui.topPanel = Node(root, "Panels/Top").transform;
		gui.bottomPanel = Node(root, "Panels/Bottom").transform;
		// The screen mask node gets a collider from Button and a sprite from Add on the same node.
		gui.screenMask = Button(root.transform, "ScreenMask", null).transform;
		Add<UISprite>(root, "ScreenMask");
		gui.shade = Node(root, "Shade");
		gui.shade.AddComponent<UISprite>();
		gui.shade.AddComponent<GUIAnimationSpriteFade>();
		// Four warning buttons go into the top panel and two into the bottom panel, each by its
		// path relative to its panel.
		foreach (string button in new[] { "CharacterRoot/Rotation/Button", "MapRoot/Rotation/Button", "JournalRoot/Rotation/Button", "OptionsRoot/Rotation/Button" })
			WarningButton(gui.topPanel, button);
		foreach (string button in new[] { "InventoryRoot/Rotation/Button", "EquipmentRoot/Button" })
			WarningButton(gui.bottomPanel, button);
		foreach (string bar in new[] { "BarsRoot/EnduranceBar", "BarsRoot/HealthBar", "BarsRoot/KaiBar" })
			CombatGuiPrefabs.Bar(gui.topPanel.gameObject, bar);
		Add<UISprite>(root, "BusyIconRoot/Icon");
		LWCombatAchievementNotifier notifier = Add<LWCombatAchievementNotifier>(root, "AchievementNotifier");
		notifier.notifierRoot = Node(notifier.gameObject, "Root");
		Add<UISprite>(notifier.notifierRoot, "Icon");
		// The sign holds a two-second AchievementNotifier clip, and the notifier's label sits
		// under it.
		notifier.sign = Clips(Node(notifier.notifierRoot, "Sign"), 2f, "AchievementNotifier").gameObject;
		notifier.label = Add<UniTextBox>(notifier.sign, "Label");
		root.SetActive(true);
	}
}
