/*
 * Builds the combat HUD prefabs in code, each method marked with PrefabBuilder returning the root
 * GameObject for the resource path it names. The private helpers build one part of the tree each
 * and return the component or node that the caller stores in a field, so most wiring is a chain of
 * calls from CombatGui down to small helpers such as Bar, Counter or Digits. CombatGui fills two
 * hubs: LWGuiManager keeps the QTE root, the faders, the powers wheel and the pause button, and
 * LWPlayerGui keeps everything else. Templates, the generic selector and the enemy damage counter,
 * are built with no parent and passed through Inactive before being stored. Texts come from
 * GUILocalization.Instance at build time, each key given with its English text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Builder;
using BuffId = Player.BuffId;

/*
 * The combat HUD prefabs (Resources "Combat/Prefabs/Gui/..." and "Combat/Prefabs/EnemyGUI"): the player's bars, the
 * weapon and Kai selectors, the powers wheel with its technique buttons, the belt, the enemy bars, the damage
 * counters, the pause and game-over menus, and the selector shown over each enemy.
 */
public static class CombatGuiPrefabs
{
	/// <summary>
	/// Builds the whole HUD under one root: a UI camera, the atlas used by the enemy head icon, the
	/// manager with its faders and powers wheel, then the player GUI with its bars, buttons,
	/// selectors, belt, enemy bars, buff bars, counters, achievement sign and game-over menu.
	/// </summary>
	[PrefabBuilder("Combat/Prefabs/Gui/CombatGui")]
	static GameObject CombatGui()
	{
		GameObject root = new GameObject("CombatGui");
		// Deactivated before any component is added, so the Awake and OnEnable of those components
		// wait until the prefab is activated, by which time every field set below is in place.
		root.SetActive(false);
		root.AddComponent<UIPanel>();
		// The camera looks at the GUI from the front; the QTEs are nearest to it, so that the touches that play them reach them.
		Camera camera = UiCamera(root.transform, "Camera");
		// A depth of 1 draws this camera after any camera of lower depth, so the HUD lies over it.
		camera.depth = 1f;
		camera.transform.localPosition = new Vector3(0f, 0f, -10f);
		UIAtlas atlas = Add<UIAtlas>(root, "Atlas");
		LWGuiManager manager = root.AddComponent<LWGuiManager>();
		manager.QTERoot = Node(root, "QTERoot");
		// With the camera at z -10, a root at z -1 lies 9 units from it, nearer than anything left
		// at z 0.
		manager.QTERoot.transform.localPosition = new Vector3(0f, 0f, -1f);
		manager.slowMotionSprite = Fader(root, "SlowMotionSprite");
		manager.flashSprite = Fader(root, "FlashSprite");
		manager.seamSprite = Add<SeamSpriteFx>(root, "SeamSprite");
		manager.powersWheel = PowersWheel(root);

		GameObject guiObject = Node(root, "PlayerGui");
		LWPlayerGui gui = guiObject.AddComponent<LWPlayerGui>();
		manager.playerGui = gui;
		gui.barsGui = Node(guiObject, "Bars");
		gui.healthBar = Bar(gui.barsGui, "HealthBar");
		gui.enduranceBar = Bar(gui.barsGui, "EnduranceBar");
		gui.kaiBar = Bar(gui.barsGui, "KaiBar");
		gui.shadowBar = Bar(gui.barsGui, "ShadowBar");
		// An empty array rather than null: this prefab has no shadow step objects.
		gui.shadowSteps = new GameObject[0];
		gui.tacticalProgressBar = TacticalTime(gui.barsGui);
		gui.armorDamageIcon = Add<UISprite>(gui.barsGui, "ArmorDamage/Icon");
		// Disabled so the tween does not play when the prefab is created; it waits for something
		// to enable it.
		Add<TweenScale>(gui.barsGui, "ArmorDamage").enabled = false;

		// The pause button carries two components, LWGameButton and LWPlayerGuiButton, and both
		// point at the same icon sprite.
		GameObject pause = Button(guiObject.transform, "PauseButton", null);
		manager.pauseButton = pause.AddComponent<LWGameButton>();
		manager.pauseButton.buttonIcon = Add<UISprite>(pause, "Icon");
		LWPlayerGuiButton pauseElement = pause.AddComponent<LWPlayerGuiButton>();
		pauseElement.startOpaque = true;
		pauseElement.buttonSprite = manager.pauseButton.buttonIcon;
		pauseElement.glowSprite = Add<UISprite>(pause, "Glow");
		gui.pauseButton = pauseElement;
		gui.pauseMask = Node(guiObject, "PauseMask");
		gui.pauseMenuRoot = Node(guiObject, "PauseMenuRoot").transform;

		// The same GameObject fills both kaiActionSelector and kaiButton, so the two fields refer
		// to one button.
		gui.kaiActionSelector = KaiButton(guiObject);
		gui.kaiButton = gui.kaiActionSelector;
		gui.weaponsActionSelector = Selector(guiObject, "WeaponsSelector");
		gui.rangedActionSelector = Selector(guiObject, "RangedSelector");
		gui.sosActionSelector = Selector(guiObject, "SwordOfTheSunSelector");
		// Built with no parent, so it stays out of the HUD tree and is stored inactive as a
		// template for further selectors.
		gui.genericSelectorPrefab = Inactive(Selector(null, "GenericSelector").gameObject);
		gui.beltGui = Belt(guiObject);
		gui.rangedWeaponGui = RangedWeapon(guiObject);

		gui.enemyBarsGui = Node(guiObject, "EnemyBars");
		gui.enemyHealthBar = Bar(gui.enemyBarsGui, "HealthBar");
		gui.darkLonewolfHealthBar = Bar(gui.enemyBarsGui, "DarkLoneWolfHealthBar");
		gui.enemyKaiBar = Bar(gui.enemyBarsGui, "KaiBar");
		gui.enemyManaBar = Bar(gui.enemyBarsGui, "ManaBar");
		gui.enemyEnduranceBar = Bar(gui.enemyBarsGui, "EnduranceBar");
		gui.enemyHeadIcon = Add<UISprite>(gui.enemyBarsGui, "HeadIcon");
		// The only use of the atlas made at the top of this method.
		gui.enemyHeadIcon.atlas = atlas;
		gui.gunzarAmuletIcon = Add<UISprite>(gui.enemyBarsGui, "GunzarAmuletIcon");
		gui.darkLonewolfHeadIcon = Node(gui.enemyBarsGui, "DarkLoneWolfHeadIcon");
		// The enemy buffs bar is made once, and the three position nodes are stored beside it.
		gui.enemyBuffsBar = BuffsBar(gui.enemyBarsGui, "BuffsBar");
		gui.enemyBuffsBar1 = Node(gui.enemyBarsGui, "BuffsBarPosition1").transform;
		gui.enemyBuffsBar2 = Node(gui.enemyBarsGui, "BuffsBarPosition2").transform;
		gui.enemyBuffsBar3 = Node(gui.enemyBarsGui, "BuffsBarPosition3").transform;
		gui.playerBuffsBar = BuffsBar(guiObject, "PlayerBuffsBar");

		gui.damageCounterManager = Add<DamageCounterManager>(guiObject, "DamageCounters");
		// Like the generic selector, this counter has no parent and is kept inactive as a template
		// in the damage counter manager, while the three player counters below sit in the HUD
		// tree.
		gui.damageCounterManager.enemyCounterPrefab = Inactive(Counter(null, "EnemyCounter").gameObject);
		gui.playerDamageCounter = Counter(guiObject, "PlayerDamageCounter");
		gui.playerCureCounter = Counter(guiObject, "PlayerCureCounter");
		gui.playerDebuffCounter = Counter(guiObject, "PlayerDebuffCounter");
		gui.achievementNotifier = AchievementNotifier(guiObject);
		gui.gameOverMenu = GameOverMenu(guiObject);
		return root;
	}

	// A full screen sprite that fades to a colour.
	static LWSpriteFader Fader(GameObject parent, string path)
	{
		// Both calls pass the same path: one adds the sprite, the other the fader that works on
		// it.
		Add<UISprite>(parent, path);
		return Add<LWSpriteFader>(parent, path);
	}

	// A power bar: its fill, its value as text ("value/max") and the thumb that warns of a cost.
	public static LWConsumablePowerGui Bar(GameObject parent, string path)
	{
		GameObject go = Node(parent, path);
		LWConsumablePowerGui bar = go.AddComponent<LWConsumablePowerGui>();
		// The fill and the glow sit under ScaleRoot, and the value text under ValueRoot, whose
		// transform is stored apart as the counter root.
		bar.bar = Add<UIFilledSprite>(go, "ScaleRoot/Foreground");
		bar.glowSprite = Add<UISprite>(go, "ScaleRoot/Glow");
		bar.valueLabel = Add<UniTextBox>(go, "ValueRoot/Value");
		bar.valueCounterRoot = Node(go, "ValueRoot").transform;
		// The thumb is added but not stored in the bar; only its sprite is set here.
		LWLinearThumb thumb = Add<LWLinearThumb>(go, "Thumb");
		thumb.thumb = Add<UISprite>(go, "Thumb/Sprite");
		return bar;
	}

	static LWTacticalTimeGUI TacticalTime(GameObject parent)
	{
		GameObject go = Node(parent, "TacticalTime");
		// The foreground and cooldown fills are added but not stored in the component; only the
		// two glows are.
		Add<UIFilledSprite>(go, "Foreground");
		Add<UIFilledSprite>(go, "Cooldown");
		LWTacticalTimeGUI tactical = go.AddComponent<LWTacticalTimeGUI>();
		tactical.barGlow = Add<UISprite>(go, "Glow");
		tactical.wolfEyeGlow = Add<UISprite>(go, "WolfEyeGlow");
		return tactical;
	}

	// The Kai button, which opens the wheel of the Kai techniques.
	static GameObject KaiButton(GameObject parent)
	{
		GameObject go = Button(parent.transform, "KaiButton", null);
		LWKaiButton button = go.AddComponent<LWKaiButton>();
		button.buttonIcon = Add<UISprite>(go, "OffsetRoot/Root/Icon");
		Clips(Node(go, "OffsetRoot/Root"), 1f, "KaiButtonIdle");
		// The cooldown ring's render node gets a RingFilled component; nothing keeps a reference
		// to it here.
		Render(Node(go, "CooldownRoot/Ring")).gameObject.AddComponent<RingFilled>();
		return go;
	}

	// A selector that follows a weapon on screen; clicking it opens the wheel of that weapon's techniques.
	static CombatGuiActionSelector Selector(GameObject parent, string name)
	{
		// The test keeps a null parent from being dereferenced; the generic selector template
		// reaches this with null and is built as a root.
		GameObject go = parent != null ? Button(parent.transform, name, null) : Button(null, name, null);
		Add<UISprite>(go, "Root/Sprite");
		Animation idle = Clips(Node(go, "Root"), 1f, "ActionSelectorIdle");
		// The clip is fetched by the name given to Clips, and its loop mode makes the idle
		// animation repeat instead of stopping after one play.
		idle.GetClip("ActionSelectorIdle").wrapMode = WrapMode.Loop;
		return go.AddComponent<CombatGuiActionSelector>();
	}

	static LWPowersWheel PowersWheel(GameObject parent)
	{
		GameObject go = Node(parent, "PowersWheel");
		LWPowersWheel wheel = go.AddComponent<LWPowersWheel>();
		wheel.wheelRoot = Node(go, "WheelRoot");
		// The wheel root carries both a fade component and a sprite.
		wheel.wheelRoot.AddComponent<GUIAnimationSpriteFade>();
		wheel.wheelRoot.AddComponent<UISprite>();
		wheel.skillRoot = Node(go, "SkillRoot");
		wheel.skillPointsFill = Add<UIFilledSprite>(go, "SkillRoot/Fill");
		wheel.weaponUpgradeIcon = Node(go, "SkillRoot/UpgradeIcon");
		List<LWTechniqueButton> buttons = new List<LWTechniqueButton>();
		// Six buttons named TechniqueButton1 to TechniqueButton6; the array keeps that order, so
		// buttons[0] is TechniqueButton1.
		for (int i = 1; i <= 6; i++)
			buttons.Add(TechniqueButton(go, "TechniqueButton" + i));
		wheel.buttons = buttons.ToArray();
		return wheel;
	}

	static LWTechniqueButton TechniqueButton(GameObject wheel, string name)
	{
		GameObject go = Button(wheel.transform, name, null);
		LWTechniqueButton button = go.AddComponent<LWTechniqueButton>();
		button.buttonIcon = Add<UISprite>(go, "Icon");
		button.backgroundTransform = Node(go, "Background").transform;
		button.skillBackground = Node(go, "Skill");
		button.skillUpgradeIcon = Node(go, "Skill/UpgradeIcon");
		button.skillRingFill = Add<UIFilledSprite>(go, "Skill/Ring");
		// Each technique button has two sliders, one for its slot and one for its icon, both built
		// by Slider.
		button.slotSlider = Slider(go, "SlotSlider");
		button.iconSlider = Slider(go, "IconSlider");
		Add<UISprite>(go, "Glow");
		return button;
	}

	static UISlider Slider(GameObject parent, string path)
	{
		UISlider slider = Add<UISlider>(parent, path);
		// The slider keeps only the transform of its fill, which sits in a child named Foreground
		// under the slider's path.
		slider.foreground = Add<UIFilledSprite>(parent, path + "/Foreground").transform;
		return slider;
	}

	// The belt: a button a slot, placed at the locators for the belt's number of slots.
	static GameObject Belt(GameObject parent)
	{
		GameObject go = Node(parent, "Belt");
		LWBeltGui belt = go.AddComponent<LWBeltGui>();
		belt.beltButtons = new List<LWBeltActionButton>();
		// Three belt buttons, BeltButton1 to BeltButton3, added to beltButtons in that order.
		for (int i = 1; i <= 3; i++)
		{
			GameObject button = Button(go.transform, "BeltButton" + i, null);
			LWBeltActionButton action = button.AddComponent<LWBeltActionButton>();
			action.buttonIcon = Add<UISprite>(button, "IconRoot/Icon");
			Add<UISprite>(button, "IconRoot/IconBackground");
			// The clickable image is the button's background sprite, set as the target of
			// CombatImageButton.
			button.AddComponent<CombatImageButton>().target = Add<UISprite>(button, "Background");
			Add<UISprite>(button, "Glow");
			action.stackCounterRoot = Node(button, "StackCounter");
			Add<UISprite>(button, "StackCounter/Background");
			action.counter = Digits(button, "StackCounter/Counter");
			belt.beltButtons.Add(action);
		}
		// One locator set for each slot count: LocatorsRoot1 gets Locator1, LocatorsRoot2 gets
		// Locator1 and Locator2, LocatorsRoot3 gets Locator1 to Locator3, six locators in all.
		for (int slots = 1; slots <= 3; slots++)
			for (int i = 1; i <= slots; i++)
				Node(go, string.Format("LocatorsRoot{0}/Locator{1}", slots, i));
		// Added after the buttons and locators, with startOpaque set like the pause button's
		// element.
		LWPlayerGuiBelt element = go.AddComponent<LWPlayerGuiBelt>();
		element.startOpaque = true;
		element.backgroundSprite = Add<UISprite>(go, "Background");
		return go;
	}

	static DigitalCounter Digits(GameObject parent, string path)
	{
		DigitalCounter counter = Add<DigitalCounter>(parent, path);
		counter.digits = 2;
		return counter;
	}

	static RangedWeaponGui RangedWeapon(GameObject parent)
	{
		GameObject go = Node(parent, "RangedWeapon");
		// Each of the four paths gets its own counter and background: three for the crossbow and
		// one for the scabbard.
		foreach (string path in new[] { "Crossbow/Normal", "Crossbow/Fire", "Crossbow/Poison", "Scabbard/Normal" })
		{
			Digits(go, path + "/Counter");
			Add<UISprite>(go, path + "/Background");
		}
		// The component is added last, and none of its fields is set here.
		return go.AddComponent<RangedWeaponGui>();
	}

	// A bar of the icons of the buffs and debuffs of a fighter: an icon a buff ("bufficon_<id>").
	static LWBuffsBar BuffsBar(GameObject parent, string path)
	{
		GameObject go = Node(parent, path);
		UIAtlas atlas = Add<UIAtlas>(go, "Atlas");
		// One atlas entry for each value of BuffId, named by GetBuffIconName; the entries carry
		// only a name.
		foreach (BuffId id in Enum.GetValues(typeof(BuffId)))
			atlas.spriteList.Add(new UIAtlas.Sprite { name = LWBuffsBar.BuffLocator.GetBuffIconName(id) });
		LWBuffsBar bar = go.AddComponent<LWBuffsBar>();
		bar.buffIconAtlas = atlas;
		bar.iconScale = 1f;
		// Icons on the bar are spaced 40 units apart along x and not at all along y or z.
		bar.positionStep = new Vector3(40f, 0f, 0f);
		return bar;
	}

	// A counter of damage, cure or debuff points that pops over a fighter.
	static DigitalCounterScreen Counter(GameObject parent, string path)
	{
		// A null parent makes the counter a root object, as the enemy counter template needs.
		GameObject go = parent != null ? Node(parent, path) : new GameObject(path);
		DigitalCounterScreen counter = go.AddComponent<DigitalCounterScreen>();
		counter.digits = 4;
		// Clips returns an animation whose object also gets an UnscaledAnimationPlayer.
		Clips(go, 0.5f, "CounterAnimation").gameObject.AddComponent<UnscaledAnimationPlayer>();
		// a counter left shown goes after a while
		go.AddComponent<LWDigitalCounterDissolver>().seconds = 2f;
		return counter;
	}

	// The icons of the techniques, each with its pressed look.
	[PrefabBuilder("Combat/GUI/TechniqueIconsAtlas")]
	static GameObject TechniqueIcons()
	{
		GameObject go = new GameObject("TechniqueIconsAtlas");
		UIAtlas atlas = go.AddComponent<UIAtlas>();
		// Twenty-one icon names; each gets a plain entry and a "_pressed" entry, forty-two in all,
		// so "knife" goes with "knife_pressed".
		foreach (string icon in new[] { "quick_attack", "heavy_attack", "combo_attack", "sword_of_the_sun_01", "sword_of_the_sun_02", "sword_of_the_sun_03",
			"defense", "kai_healing", "kai_weaponskill", "kai_camouflage", "kai_sixthsense", "kai_mindblast", "kai_survival", "kai_animalkinship",
			"kai_mindovermatter", "knife", "knives_area", "knives_multiple", "crossbow", "crossbow_fire", "crossbow_poison" })
		{
			atlas.spriteList.Add(new UIAtlas.Sprite { name = icon });
			atlas.spriteList.Add(new UIAtlas.Sprite { name = icon + "_pressed" });
		}
		return go;
	}

	[PrefabBuilder("Combat/Prefabs/Gui/BuffBarGlow")]
	static GameObject BuffBarGlow()
	{
		GameObject go = new GameObject("BuffBarGlow");
		go.AddComponent<UISprite>();
		// The glow is a single sprite with a short appear animation on the same object.
		Clips(go, 0.5f, "BuffBarIconAppear").gameObject.AddComponent<UnscaledAnimationPlayer>();
		return go;
	}

	// The sign that shows a mastered technique or weapon for a while: its icon and its message.
	static LWCombatAchievementNotifier AchievementNotifier(GameObject parent)
	{
		LWCombatAchievementNotifier notifier = Add<LWCombatAchievementNotifier>(parent, "AchievementNotifier");
		notifier.notifierRoot = Node(notifier.gameObject, "Root");
		Add<UISprite>(notifier.notifierRoot, "Icon");
		notifier.sign = Node(notifier.notifierRoot, "Sign");
		// The animation is on the sign, not on the root, so the icon is not driven by it.
		Clips(notifier.sign, 3f, "AchievementNotifier");
		notifier.label = Add<UniTextBox>(notifier.sign, "Text");
		return notifier;
	}

	// The death message, then the choice: restart the combat, reload the checkpoint or leave, each confirmed.
	static CombatGameOverMenu GameOverMenu(GameObject parent)
	{
		GameObject go = Node(parent, "GameOverMenu");
		CombatGameOverMenu menu = go.AddComponent<CombatGameOverMenu>();
		menu.deathMessage = Node(go, "DeathMessage");
		Add<UniTextBox>(go, "DeathMessage/Text").text = GUILocalization.Instance.Localize("COMBAT_GAME_OVER_DEATH", "You are dead");
		menu.optionsRoot = Node(go, "Options");
		// Four options; restart, checkpoint and exit each have a confirm button below, while the
		// Kai help option has none.
		menu.restart = GameOverOption(menu, "RestartButton", "COMBAT_GAME_OVER_RESTART", "Restart the combat");
		menu.checkpoint = GameOverOption(menu, "CheckpointButton", "COMBAT_GAME_OVER_CHECKPOINT", "Reload the last checkpoint");
		menu.exit = GameOverOption(menu, "ExitButton", "COMBAT_GAME_OVER_EXIT", "Exit to the main menu");
		menu.kaiHelp = GameOverOption(menu, "KaiHelpMeButton", "COMBAT_GAME_OVER_KAI_HELP", "Kai, help me!");
		menu.kaiHelpRoot = Node(go, "KaiHelp");
		// The two Kai help messages sit side by side under KaiHelp, one for each difficulty the
		// next try can use.
		menu.kaiHelpMsgNormal = Add<UniTextBox>(go, "KaiHelp/Normal");
		menu.kaiHelpMsgNormal.text = GUILocalization.Instance.Localize("COMBAT_GAME_OVER_KAI_HELP_NORMAL", "The next try will be in Normal difficulty.");
		menu.kaiHelpMsgEasy = Add<UniTextBox>(go, "KaiHelp/Easy");
		menu.kaiHelpMsgEasy.text = GUILocalization.Instance.Localize("COMBAT_GAME_OVER_KAI_HELP_EASY", "The next try will be in Easy difficulty.");
		menu.confirmRoot = Node(go, "Confirm");
		menu.confirmRestart = Confirm(menu, "ConfirmRestartButton");
		menu.confirmCheckpoint = Confirm(menu, "ConfirmCheckpointButton");
		menu.confirmExit = Confirm(menu, "ConfirmExitButton");
		menu.highlightRoot = Node(go, "Highlight");
		Add<UniTextBox>(menu.highlightRoot, "Text");
		Clips(menu.highlightRoot, 1f, "ShopPulse");
		// A button with no label, stored as the input mask of the menu.
		menu.inputMask = Button(go.transform, "InputMask", null);
		return menu;
	}

	// An option of the game-over menu; its click reaches the menu as "<name>_Clicked". The menu enables it once shown.
	static OptionButton GameOverOption(CombatGameOverMenu menu, string name, string key, string text)
	{
		OptionButton option = BookPagePrefabs.GroupButton(menu.optionsRoot, name, key, text);
		// Built with the collider off; per the note above, the menu turns it on once it is shown.
		option.GetComponent<Collider>().enabled = false;
		option.gameObject.AddComponent<MenuButton>().inputHandler = menu.gameObject;
		return option;
	}

	static MenuButton Confirm(CombatGameOverMenu menu, string name)
	{
		GameObject go = Button(menu.confirmRoot.transform, name, null);
		// Confirm buttons also start with their collider off, like the options.
		go.GetComponent<Collider>().enabled = false;
		go.AddComponent<UniTextBox>().text = GUILocalization.Instance.Localize("COMBAT_GAME_OVER_CONFIRM", "Confirm");
		MenuButton button = go.AddComponent<MenuButton>();
		button.inputHandler = menu.gameObject;
		// GetComponent returns the text box added three lines above, so the label and the shown
		// text are one component.
		button.label = go.GetComponent<UniTextBox>();
		return button;
	}

	// The tutorial popup of the combat: the hints on its actions.
	[PrefabBuilder("Combat/Prefabs/Gui/CombatTutorialPopup")]
	static GameObject CombatTutorialPopup()
	{
		// The popup shows four hints, in the order given.
		return OptionsPrefabs.HintsPopup("CombatTutorialPopup", new[] { "CombatActionButtons 1", "CombatEnemies 1", "CombatBelt 1", "CombatDebuff 1" });
	}

	// The pause menu with the combat options: the music and effects volumes and the display of the damage.
	[PrefabBuilder("Combat/Prefabs/Gui/PauseMenuPrefab")]
	static GameObject PauseMenu()
	{
		// The pause popup is built by the lockpicking scene's builder, and the combat options are
		// added to it as a child named Options.
		PausePopup pause = LockpickingScene.PausePopup("PauseMenu");
		GameObject go = Node(pause.gameObject, "Options");
		CombatOptionsMenu options = go.AddComponent<CombatOptionsMenu>();
		pause.optionsMenu = options;
		options.musicSlider = OptionsPrefabs.Slider(go, "MusicVolume", GUILocalization.Instance.Localize("OPTIONS_MUSIC_VOLUME", "Music"));
		options.sfxSlider = OptionsPrefabs.Slider(go, "SfxVolume", GUILocalization.Instance.Localize("OPTIONS_SFX_VOLUME", "Effects"));
		options.damageCheckbox = Node(go, "Damage");
		Add<UILabel>(options.damageCheckbox, "Label").text = GUILocalization.Instance.Localize("OPTIONS_SHOW_DAMAGE", "Show damage");
		// Yes and No share damageCheckbox as their radioButtonRoot, so NGUI treats them as one
		// radio group where checking one unchecks the other.
		foreach (string answer in new[] { "Yes", "No" })
		{
			// The label key is POPUP_YES or POPUP_NO, made from the answer in capitals, with the
			// answer itself as the English text.
			UICheckbox box = Button(options.damageCheckbox.transform, answer, GUILocalization.Instance.Localize("POPUP_" + answer.ToUpper(), answer)).AddComponent<UICheckbox>();
			box.radioButtonRoot = options.damageCheckbox.transform;
			box.eventReceiver = go;
			// Only Yes sends OnDamageActivated to the options object; No has no function name.
			box.functionName = answer == "Yes" ? "OnDamageActivated" : null;
		}
		return pause.gameObject;
	}

	// The selector over an enemy: selected or not, with the cooldown and warning animations of its turn.
	[PrefabBuilder("Combat/Prefabs/EnemyGUI")]
	static GameObject EnemyGui()
	{
		GameObject go = new GameObject("EnemyGUI");
		LWEnemyGui gui = go.AddComponent<LWEnemyGui>();
		// Selected and unselected looks each get a background sprite and a fill.
		gui.selectedBackground = Add<UISprite>(go, "SelectorRoot/SelectedBackground");
		gui.selectedFill = Add<UIFilledSprite>(go, "SelectorRoot/SelectedFill");
		gui.unselectedBackground = Add<UISprite>(go, "SelectorRoot/UnselectedBackground");
		gui.unselectedFill = Add<UIFilledSprite>(go, "SelectorRoot/UnselectedFill");
		// Two animated roots, CooldownRoot playing EnemyCooldown and WarningRoot playing
		// EnemyWarning.
		foreach (string name in new[] { "Cooldown", "Warning" })
			Clips(Node(go, "SelectorRoot/" + name + "Root"), 1f, "Enemy" + name).gameObject.AddComponent<UnscaledAnimationPlayer>();
		return go;
	}
}
