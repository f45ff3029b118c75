/*
 * Builds the objects the story pages are made of, one prefab per PrefabBuilder method, most of
 * them under a new root passed through Inactive. Shared helpers hold the common parts. StoryPage
 * gives a page mesh, content and shadow roots, two format roots and a DynamicPage. Outcome and
 * State give each outcome button a tagged root and one child per state, with a background, a blot
 * intro animation and, when named, a book button. Value, Crystals and Slider build the stat
 * widgets of the end-of-chapter page. Each controller component is added and then given references
 * to the children built just before it, and every state after a button's first is passed through
 * Inactive.
 */
using System;
using UnityEngine;
using static Builder;

/*
 * The prefabs of the story pages (Resources "Book/Prefabs/..."): the dynamic right page and the game-over page,
 * the text boxes, filler and outcome buttons laid on them, and the scroll pages the story opens (the choice page,
 * the end of a chapter, the game-over options). Page coordinates: the right page spans x 0..600, y -400..400.
 */
public static class StoryPrefabs
{
	// The area a page lays its content in, and the area of its full page images.
	static void Format(GameObject page, string name)
	{
		GameObject root = Inactive(Node(page, name));
		// Both rectangles sit inside the page's 0..600 by -400..400 span: the margins are 50 in
		// from each side (x 50..550, y -350..350), the image area 20 in (x 20..580, y -380..380).
		Point(root, "TopRightMargin", 550f, 350f);
		Point(root, "BottomLeftMargin", 50f, -350f);
		Point(root, "TopRightImage", 580f, 380f);
		Point(root, "BottomLeftImage", 20f, -380f);
	}

	static GameObject StoryPage(string name)
	{
		GameObject page = Inactive(new GameObject(name));
		Render(Node(page, "PageMesh"));
		Node(page, "ContentRoot");
		Node(page, "ShadowRoot");
		// The text and title format roots get identical margins and image areas, since both come
		// from Format.
		Format(page, "TextFormatRoot");
		Format(page, "TitleFormatRoot");
		page.AddComponent<DynamicPage>();
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/DynamicRightPage")]
	static GameObject DynamicRight()
	{
		GameObject page = StoryPage("DynamicRightPage");
		// the taps on the page, which give the focus back to the book
		BoxCollider taps = page.AddComponent<BoxCollider>();
		// With the page's origin at its left edge, centring at half the width makes the collider
		// span x 0 to PageWidth; a width of 600 gives a centre of 300 and an extent of 0..600.
		taps.center = new Vector3(BookFlips.PageWidth / 2f, 0f, 0f);
		taps.size = new Vector3(BookFlips.PageWidth, BookFlips.PageHeight, 1f);
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Pages/GameOverLeftPage")]
	static GameObject GameOverLeft()
	{
		GameObject page = StoryPage("GameOverLeftPage");
		// Unity throws when an object is given a tag not defined in the project, so this tag, and
		// those given by Outcome and FillerImage, must exist in the tag list.
		page.tag = "BookGameOverPage";
		GameObject controller = Node(page, "ContentRoot/GameOver");
		PageButton(controller, "GameOverButton");
		controller.AddComponent<BookGameOverButtonController>();
		return page;
	}

	// A text box that appears with the page.
	static GameObject TextBox(string name)
	{
		// TitleText, ParagraphText and FillerParagraphText all come from here, so those three
		// prefabs differ only in the name of their root.
		GameObject box = Inactive(new GameObject(name));
		box.AddComponent<UniTextBox>();
		Animated<AppearingTextContent>(box, 0.5f, "Intro", "Exit");
		return box;
	}

	[PrefabBuilder("Book/Prefabs/Pages/ScrollBranchPage")]
	static GameObject ScrollBranch()
	{
		UniTextBox text, segue;
		GameObject menu;
		Transform position;
		// ChoicePage hands back the text box, its segue, the menu prefab and the menu position
		// through out parameters; they are copied unchanged onto the ScrollChoicePage added to the
		// page it returns.
		GameObject page = CharacterCreationPrefabs.ChoicePage("ScrollBranchPage", out text, out segue, out menu, out position);
		ScrollChoicePage choice = page.AddComponent<ScrollChoicePage>();
		choice.currentChoiceText = text;
		choice.currentChoiceTextSegue = segue;
		choice.menuPrefab = menu;
		choice.menuPosition = position;
		return page;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/TitleTextBox")]
	static GameObject TitleText()
	{
		return TextBox("TitleTextBox");
	}

	[PrefabBuilder("Book/Prefabs/PageElements/ParagraphTextBox")]
	static GameObject ParagraphText()
	{
		return TextBox("ParagraphTextBox");
	}

	[PrefabBuilder("Book/Prefabs/PageElements/FillerParagraphTextBox")]
	static GameObject FillerParagraphText()
	{
		return TextBox("FillerParagraphTextBox");
	}

	[PrefabBuilder("Book/Prefabs/PageElements/FillerImage")]
	static GameObject FillerImage()
	{
		GameObject filler = Inactive(new GameObject("FillerImage"));
		filler.tag = "FillerImage";
		filler.AddComponent<UIFreeSprite>();
		Render(filler);
		// The filler gets only an "Intro" clip, unlike the text boxes, which get "Intro" and
		// "Exit".
		Animated<BlotEffectFillerContent>(filler, 0.5f, "Intro");
		return filler;
	}

	[PrefabBuilder("Book/Prefabs/FullPageImages/Act1Monastery")]
	static GameObject Monastery()
	{
		GameObject image = Inactive(new GameObject("Act1Monastery"));
		Render(image);
		Animated<FullPageImageContent>(image, 1f, "Intro", "FullPage", "Exit");
		return image;
	}

	// A book page button, pressed to go on with the story.
	static GameObject PageButton(GameObject parent, string name)
	{
		GameObject go = Button(parent.transform, name, null);
		go.AddComponent<BookGuiButton>().foregroundImage = Add<UISprite>(go, "Icon");
		return go;
	}

	// An outcome button laid on a page, tagged with its kind.
	static GameObject Outcome(string name, string tag)
	{
		GameObject root = Inactive(new GameObject(name));
		// The tag is the only thing that tells the outcome kinds apart at the root; each minigame
		// button shares the "MinigameButton" tag and differs through its controller's
		// minigameType.
		root.tag = tag;
		return root;
	}

	// A state of an outcome button: its background, the content that appears with the page and, if it has one, the button.
	static GameObject State(GameObject parent, string name, string button)
	{
		GameObject state = Node(parent, name);
		UIFreeSprite background = Add<UIFreeSprite>(state, "ButtonBackground");
		// The background is sized by scaling: 400 by 80 page units, two thirds of the 600-wide
		// page.
		background.transform.localScale = new Vector3(400f, 80f, 1f);
		Render(background.gameObject);
		Animated<BlotEffectFrameContent>(state, 0.3f, "Intro");
		// A null name builds no button, so the decided, done, claimed and played states have no
		// book button of their own.
		if (button != null)
			PageButton(state, button);
		return state;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/BranchButton")]
	static GameObject Branch()
	{
		GameObject root = Outcome("BranchButton", "BranchButton");
		GameObject animated = Node(root, "Animated");
		// Unlike the other outcome buttons, the controller sits on the "Animated" child, not the
		// root.
		BranchButtonController branch = animated.AddComponent<BranchButtonController>();
		branch.pressableObject = State(animated, "Undecided", "Choose");
		branch.unpressableObject = Inactive(State(animated, "Decided", null));
		// The three icons are children of the Decided state, so they sit under the object passed
		// through Inactive.
		branch.actionIcon = Add<UISprite>(branch.unpressableObject, "Action");
		branch.successIcon = Add<UISprite>(branch.unpressableObject, "Success");
		branch.failureIcon = Add<UISprite>(branch.unpressableObject, "Failure");
		return root;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/CombatButton")]
	static GameObject Combat()
	{
		GameObject root = Outcome("CombatButton", "CombatButton");
		CombatButtonController combat = root.AddComponent<CombatButtonController>();
		combat.pressableObject = State(root, "Active", "Fight");
		combat.lootObject = Inactive(State(root, "Loot", "CombatButtonNGUI"));
		combat.unpressableObject = Inactive(State(root, "Done", null));
		return root;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/LootButton")]
	static GameObject Loot()
	{
		GameObject root = Outcome("LootButton", "LootButton");
		LootButtonController loot = root.AddComponent<LootButtonController>();
		loot.pressableObject = State(root, "Unclaimed", "TakeLoot");
		loot.unpressableObject = Inactive(State(root, "Claimed", null));
		return root;
	}

	static GameObject Minigame(string name, StorySchema.MinigameType type, string button)
	{
		GameObject root = Outcome(name, "MinigameButton");
		root.AddComponent<UIPanel>();
		MinigameButtonController minigame = root.AddComponent<MinigameButtonController>();
		minigame.minigameType = type;
		minigame.pressableObject = State(root, "Unplayed", button);
		minigame.playedWonObject = Inactive(State(root, "PlayedWon", null));
		minigame.playedFailedObject = Inactive(State(root, "PlayedFailed", null));
		// The unpressable field and the won field hold the same object, so whatever the controller
		// does to its unpressable state acts on the won state; the failed state is reached only
		// through playedFailedObject.
		minigame.unpressableObject = minigame.playedWonObject;
		return root;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/LockpickingButton")]
	static GameObject Lockpicking()
	{
		return Minigame("LockpickingButton", StorySchema.MinigameType.Lockpicking, "PickLock");
	}

	[PrefabBuilder("Book/Prefabs/PageElements/ShantiCubeButton")]
	static GameObject ShantiCube()
	{
		return Minigame("ShantiCubeButton", StorySchema.MinigameType.ShiantiCube, "SolveCube");
	}

	[PrefabBuilder("Book/Prefabs/PageElements/StoryEndButton")]
	static GameObject StoryEnd()
	{
		GameObject root = Outcome("StoryEndButton", "StoryEndButton");
		StoryEndButtonController end = root.AddComponent<StoryEndButtonController>();
		// Both fields hold the one "Content" state, so this prefab has a single state, and it
		// keeps its "EndStory" button in both roles.
		end.pressableObject = end.unpressableObject = State(root, "Content", "EndStory");
		return root;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/MapButton")]
	static GameObject Map()
	{
		GameObject root = Outcome("MapButton", "MapButton");
		MapButtonController map = root.AddComponent<MapButtonController>();
		map.pressableObject = State(root, "Undecided", "OpenMap");
		map.lootObject = Inactive(State(root, "Loot", "MapLoot"));
		map.unpressableObject = Inactive(State(root, "Decided", null));
		return root;
	}

	// A text box that flashes when its value grows.
	static UniTextBox Value(GameObject parent, string path)
	{
		UniTextBox box = Add<UniTextBox>(parent, path);
		// Crystals and Slider both build their value box here, so every end-of-chapter stat value
		// gets the "Enhance" clip.
		Animated<EnhanceEffectTextContent>(box.gameObject, 0.5f, "Enhance");
		return box;
	}

	static EndChapterCrystalStat Crystals(GameObject parent, string name, EndChapterCrystalStat.StatType type)
	{
		EndChapterCrystalStat stat = Add<EndChapterCrystalStat>(parent, name);
		stat.statType = type;
		stat.valueTextBox = Value(stat.gameObject, "Value");
		stat.slots = new GameObject[3];
		// The slot names count from 1 while the array counts from 0: slots[0] is "Crystal1",
		// slots[2] is "Crystal3"; each slot gets a "Gem" child with an "AddCrystal" clip.
		for (int i = 0; i < stat.slots.Length; ++i)
		{
			stat.slots[i] = Inactive(Node(stat.gameObject, string.Format("Crystal{0}", i + 1)));
			Animated<ContentAnimation>(Node(stat.slots[i], "Gem"), 0.5f, "AddCrystal");
		}
		return stat;
	}

	static EndChapterSliderStat Slider(GameObject parent, string name, EndChapterSliderStat.StatType type)
	{
		EndChapterSliderStat stat = Add<EndChapterSliderStat>(parent, name);
		stat.statType = type;
		stat.barTrack = Node(stat.gameObject, "Track").transform;
		// The track is scaled to 300 by 20, the same size as the sword's fill below.
		stat.barTrack.localScale = new Vector3(300f, 20f, 1f);
		stat.frameSprite = Add<UISprite>(stat.gameObject, "Frame");
		stat.filledSprite = Add<UISprite>(stat.gameObject, "Fill");
		stat.glow = Add<UISprite>(stat.gameObject, "Glow");
		stat.valueTextBox = Value(stat.gameObject, "Value");
		stat.minFrameWidth = 20f;
		stat.saturationScale = 1f;
		return stat;
	}

	[PrefabBuilder("Book/Prefabs/Pages/EndChapterPage")]
	static GameObject EndChapter()
	{
		GameObject page = Inactive(new GameObject("EndChapterPage"));
		GameObject content = Node(page, "ContentRoot");
		EndChapterPage end = page.AddComponent<EndChapterPage>();
		end.confirmButton = BookPagePrefabs.SlotButton(content, "ContinueButton");
		end.choiceButton = Add<EndChapterChoiceButton>(content, "Choice");
		end.choiceButton.choiceIconSprite = Add<UISprite>(content, "Choice/Icon");
		end.choiceButton.glowSprite = Add<UISprite>(content, "Choice/Glow");
		end.choiceButton.endSprite = Add<UISprite>(content, "Choice/End");
		// The choice configuration is created here with CreateInstance rather than loaded from
		// Resources.
		end.choiceButton.choiceConfiguration = ScriptableObject.CreateInstance<CircularMenuConfiguration>();
		// Each stat's StatType matches its object name: three crystal stats for strength,
		// dexterity and intelligence, then three slider stats for vitality, endurance and
		// KaiPower.
		end.strengthStat = Crystals(content, "Strength", EndChapterCrystalStat.StatType.Strength);
		end.dexterityStat = Crystals(content, "Dexterity", EndChapterCrystalStat.StatType.Dexterity);
		end.intelligenceStat = Crystals(content, "Intelligence", EndChapterCrystalStat.StatType.Intelligence);
		end.vitalityStat = Slider(content, "Vitality", EndChapterSliderStat.StatType.Vitality);
		end.enduranceStat = Slider(content, "Endurance", EndChapterSliderStat.StatType.Endurance);
		end.kaiPowerStat = Slider(content, "KaiPower", EndChapterSliderStat.StatType.KaiPower);
		end.swordStat = Add<EndChapterSwordStat>(content, "SwordOfTheSun");
		end.swordStat.filledSprite = Add<UISprite>(content, "SwordOfTheSun/Fill");
		end.swordStat.filledSprite.transform.localScale = new Vector3(300f, 20f, 1f);
		end.swordStat.glow = Add<UISprite>(content, "SwordOfTheSun/Glow");
		end.swordStat.techniqueNotches = new EndChapterSwordTechniqueStat[3];
		for (int i = 0; i < end.swordStat.techniqueNotches.Length; ++i)
		{
			EndChapterSwordTechniqueStat notch = Add<EndChapterSwordTechniqueStat>(content, string.Format("SwordOfTheSun/Technique{0}", i + 1));
			// The notches lie 100 apart along the sword: x 0, 100 and 200 for i 0, 1 and 2.
			notch.transform.localPosition = new Vector3(100f * i, 0f, 0f);
			// techniqueId is the 0-based index while the object name is 1-based, so "Technique1"
			// has id 0.
			notch.techniqueId = i;
			notch.background = Add<UISprite>(notch.gameObject, "Background");
			notch.icon = Add<UISprite>(notch.gameObject, "IconRoot/Icon");
			// Start and End lie 20 either side of each notch's centre, 40 apart.
			notch.start = Point(notch.gameObject, "Start", -20f, 0f);
			notch.end = Point(notch.gameObject, "End", 20f, 0f);
			notch.unlockedIconScaleFactor = 1f;
			end.swordStat.techniqueNotches[i] = notch;
		}
		return page;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/EndChapterDecorations")]
	static GameObject EndChapterDecorations()
	{
		return Inactive(new GameObject("EndChapterDecorations"));
	}

	[PrefabBuilder("Book/Prefabs/Pages/GameOverRightPage")]
	static GameObject GameOverRight()
	{
		GameObject page = Inactive(new GameObject("GameOverRightPage"));
		GameObject content = Node(page, "ContentRoot");
		BookGameOverPage gameOver = page.AddComponent<BookGameOverPage>();
		GUILocalization strings = GUILocalization.Instance;
		// Each of the three options has its own confirm button, and all three confirm buttons
		// share the GAMEOVER_CONFIRM key and its "Confirm" text.
		gameOver.buttonRestart = PopupPrefabs.Option(content, "RestartButton", strings.Localize("GAMEOVER_RESTART_CHAPTER", "Restart chapter"));
		gameOver.buttonCheckpoint = PopupPrefabs.Option(content, "CheckpointButton", strings.Localize("GAMEOVER_LAST_CHECKPOINT", "Last checkpoint"));
		gameOver.buttonExit = PopupPrefabs.Option(content, "ExitButton", strings.Localize("GAMEOVER_EXIT", "Exit"));
		gameOver.confirmRestart = PopupPrefabs.Option(content, "ConfirmRestart", strings.Localize("GAMEOVER_CONFIRM", "Confirm"));
		gameOver.confirmCheckpoint = PopupPrefabs.Option(content, "ConfirmCheckpoint", strings.Localize("GAMEOVER_CONFIRM", "Confirm"));
		gameOver.confirmExit = PopupPrefabs.Option(content, "ConfirmExit", strings.Localize("GAMEOVER_CONFIRM", "Confirm"));
		return page;
	}
}
