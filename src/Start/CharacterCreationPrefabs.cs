/*
 * Builds the pages of a new game as prefabs; each page is made inactive before its page script is
 * added. MenuPage gives the menu pages a page-sized collider, a page mesh and a ContentRoot.
 * ChoicePage and CircularMenu give the character selection page its two animated text boxes and a
 * separate, inactive radial menu template. The confirmation page opens through an Open animation
 * whose events, spaced 0.2 seconds apart, enable its six choices, the five connections between
 * them and finally its confirm button.
 */
using System;
using UnityEngine;
using static Builder;

/*
 * The pages of a new game (Resources "Book/Prefabs/Pages/..."): the character creation menu page with its step
 * button, the character selection scroll page with its circular menu, the confirmation scroll page, and the
 * loading and empty menu pages that lead to the story.
 */
public static class CharacterCreationPrefabs
{
	// A menu page: its page mesh, its content root, and a collider that takes the taps on the page.
	public static GameObject MenuPage<T>(string name) where T : MenuPage
	{
		GameObject page = new GameObject(name);
		page.SetActive(false);
		// The collider matches the page, 600 by 800 from BookFlips and one unit deep, so a tap
		// anywhere on the page reaches it.
		page.AddComponent<BoxCollider>().size = new Vector3(BookFlips.PageWidth, BookFlips.PageHeight, 1f);
		Render(Node(page, "PageMesh"));
		Node(page, "ContentRoot");
		// T is added last, after the page is already inactive, so its Awake waits until the page
		// is activated.
		page.AddComponent<T>();
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/CharacterCreationPage")]
	static GameObject CharacterCreation()
	{
		GameObject page = MenuPage<CharacterCreationPage>("CharacterCreationPage");
		GameObject content = Node(page, "ContentRoot");
		CharacterCreationPage creation = page.GetComponent<CharacterCreationPage>();
		// The margins sit 50 units inside each page edge: the page spans ±300 by ±400, and the
		// margins ±250 by ±350.
		creation.bottomLeftMargin = Point(content, "BottomLeftMargin", -250f, -350f);
		creation.topRightMargin = Point(content, "TopRightMargin", 250f, 350f);
		creation.textBoxes = new UniTextBox[2];
		for (int i = 0; i < creation.textBoxes.Length; ++i)
		{
			// Two text boxes, Text1 and Text2, each get half-second Intro and Exit clips with
			// AppearingTextContent, and start inactive.
			creation.textBoxes[i] = Add<UniTextBox>(content, string.Format("Text{0}", i + 1));
			Animated<AppearingTextContent>(creation.textBoxes[i].gameObject, 0.5f, "Intro", "Exit");
			Inactive(creation.textBoxes[i].gameObject);
		}
		GameObject step = Button(content.transform, "StepButton", null);
		// The button's foreground is the icon under Active, while the Done node starts inactive.
		step.AddComponent<BookGuiButton>().foregroundImage = Add<UISprite>(step, "Active/Icon");
		step.AddComponent<CharacterCreationStepButtonController>();
		Inactive(Node(step, "Done"));
		// ContentStartGrayscale marks a point 40 units above the step button's centre.
		Point(step, "ContentStartGrayscale", 0f, 40f);
		creation.stepButton = step;
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/LoadingMenuPage")]
	static GameObject LoadingMenu()
	{
		GameObject page = MenuPage<LoadingMenuPage>("LoadingMenuPage");
		LoadingMenuPage loading = page.GetComponent<LoadingMenuPage>();
		Add<UniTextBox>(page, "ContentRoot/TempLabel");
		loading.ringBig = Node(page, "ContentRoot/RingBig").transform;
		loading.ringSmall = Node(page, "ContentRoot/RingSmall").transform;
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/EmptyMenuPage")]
	static GameObject EmptyMenu()
	{
		return MenuPage<MenuPage>("EmptyMenuPage");
	}

	// The radial menu of the choice pages, with its option and confirm button templates.
	public static GameObject CircularMenu()
	{
		// The menu template starts inactive, with its QTE root also inactive beneath it.
		GameObject menu = Inactive(new GameObject("CircularMenu"));
		foreach (string part in new[] { "ButtonsRoot", "ConfirmBackgroundRoot", "ConfirmInnerRing", "ConfirmOuterRing", "SmallBurnRoot", "LargeBurnRoot" })
			Node(menu, part);
		Add<UIFreeSprite>(Inactive(Node(menu, "QteRoot")), "QteIcon");
		CircularMenuRoot root = menu.AddComponent<CircularMenuRoot>();
		// The configuration is an in-memory instance, created with its default values.
		root.configuration = ScriptableObject.CreateInstance<CircularMenuConfiguration>();

		GameObject option = Inactive(new GameObject("CircularOption"));
		Node(option, "Parent").AddComponent<ContentAnimationDelay>();
		Node(option, "Parent/BarRoot");
		// Each option is a checkbox that starts unchecked, with its icon under Parent/IconRoot.
		GameObject optionButton = Button(option.transform, "Parent/CircularOptionButton", null);
		UICheckbox checkbox = optionButton.AddComponent<UICheckbox>();
		checkbox.startsChecked = false;
		checkbox.checkSprite = Add<UISprite>(optionButton, "Checkmark");
		optionButton.AddComponent<CircularMenuOption>().icon = Add<UISprite>(option, "Parent/IconRoot/Icon");
		root.optionPrefab = option;

		GameObject confirm = Inactive(new GameObject("CircularConfirm"));
		// The confirm template's button has an icon, a fading background and a selection sprite
		// that starts inactive.
		GameObject confirmButton = Button(confirm.transform, "CircularConfirmButton", null);
		confirmButton.AddComponent<UIImageButton>().target = Add<UISprite>(confirmButton, "Icon");
		Add<UISprite>(confirmButton, "Background").gameObject.AddComponent<TweenAlpha>();
		CircularMenuConfirm confirmation = confirmButton.AddComponent<CircularMenuConfirm>();
		confirmation.selection = Inactive(Add<UISprite>(confirmButton, "Selection").gameObject);
		root.confirmPrefab = confirm;
		return menu;
	}

	// The parts of a page of choices: the text of the selected choice and its continuation, the circular menu and its place.
	// The page's content fades in and out, so that the page is left after its exit delegate has run.
	public static GameObject ChoicePage(string name, out UniTextBox text, out UniTextBox segue, out GameObject menu, out Transform position)
	{
		// The page starts inactive; its ContentRoot gets 0.3-second Intro and Exit clips.
		GameObject page = Inactive(new GameObject(name));
		Animated<ContentAnimation>(Node(page, "ContentRoot"), 0.3f, "Intro", "Exit");
		text = Add<UniTextBox>(page, "ContentRoot/ChoiceText");
		segue = Add<UniTextBox>(page, "ContentRoot/ChoiceTextSegue");
		Animated<BlotEffectTextContent>(text.gameObject, 0.3f, "Intro", "Exit");
		Animated<BlotEffectTextContent>(segue.gameObject, 0.3f, "Intro", "Exit");
		// The menu is a root object of its own, not a child of the page; the caller receives it as
		// a template, together with the MenuPosition node.
		menu = CircularMenu();
		position = Node(page, "ContentRoot/MenuPosition").transform;
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/CharacterSelectionPage")]
	static GameObject CharacterSelection()
	{
		UniTextBox text, segue;
		GameObject menu;
		Transform position;
		GameObject page = ChoicePage("CharacterSelectionPage", out text, out segue, out menu, out position);
		CharacterSelectionPage selection = page.AddComponent<CharacterSelectionPage>();
		selection.currentChoiceText = text;
		selection.currentChoiceTextSegue = segue;
		selection.menuPrefab = menu;
		selection.menuPosition = position;
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/CharacterCreationConfirmPage")]
	static GameObject CharacterCreationConfirm()
	{
		GameObject page = Inactive(new GameObject("CharacterCreationConfirmPage"));
		CharacterCreationConfirmPage confirm = page.AddComponent<CharacterCreationConfirmPage>();
		confirm.circularMenuConfiguration = ScriptableObject.CreateInstance<CircularMenuConfiguration>();
		// the tree opens by the events of its "Open" animation: each choice, the connection to it, then the confirm button
		AnimationClip open = Clip("Open", 1.4f);
		// Six choices and five connections: one connection between each pair of neighbouring
		// choices.
		confirm.choiceButtons = new CharacterCreationConfirmChoiceButton[6];
		confirm.connections = new GameObject[5];
		for (int i = 0; i < confirm.choiceButtons.Length; ++i)
		{
			GameObject go = Inactive(Button(page.transform, string.Format("ContentRoot/Choice{0}", i + 1), null));
			CharacterCreationConfirmChoiceButton choice = go.AddComponent<CharacterCreationConfirmChoiceButton>();
			choice.choiceIndex = i;
			choice.filler = Add<UISprite>(go, "Filler");
			choice.highlight = Add<UISprite>(go, "Highlight");
			choice.icon = Add<UISprite>(go, "Icon");
			confirm.choiceButtons[i] = choice;
			// Choice i is enabled at 0.2 × (i + 1) seconds: the first choice at 0.2, the sixth at
			// 1.2.
			open.AddEvent(new AnimationEvent { time = 0.2f * (i + 1), functionName = "EnableChoice", intParameter = i });
			if (i > 0)
			{
				// Connection i, between Choice i and Choice i + 1, is enabled at 0.2 × i + 0.1,
				// halfway between them. For example, Connection1 comes at 0.3, between 0.2 and
				// 0.4, and Connection5 at 1.1.
				confirm.connections[i - 1] = Inactive(Node(page, string.Format("ContentRoot/Connection{0}", i)));
				open.AddEvent(new AnimationEvent { time = 0.2f * i + 0.1f, functionName = "EnableConnection", intParameter = i - 1 });
			}
		}
		// The confirm button's event falls at 1.4, the clip's full length, 0.2 seconds after the
		// last choice.
		open.AddEvent(new AnimationEvent { time = 1.4f, functionName = "EnableConfirm" });
		Animation animation = page.AddComponent<Animation>();
		// Open does not play automatically, so the tree stays closed until the clip is started.
		animation.playAutomatically = false;
		animation.AddClip(open, "Open");
		page.AddComponent<ContentAnimation>();
		// The confirm button is built like a slot button, with a foreground whose tween starts
		// disabled, and it starts inactive.
		confirm.confirmButton = BookPagePrefabs.SlotButton(page, "ContentRoot/ConfirmButton");
		Inactive(confirm.confirmButton.gameObject);
		return page;
	}
}
