/*
 * Assembles the character sheet page and four info popups as GameObject trees, each root returned
 * by a method tagged PrefabBuilder with its resource path. CharacterSheet creates nodes with the
 * statically imported Builder helpers and stores them in the fields of CharacterSheetPage.
 * Technique and Weapon both start from SheetButton, so each technique and weapon button gets the
 * same filler, highlight and icon children. The popups start from PopupPrefabs.Popup and then fill
 * their controller's fields with nodes under its contents root, and sprites are given only by name
 * strings.
 */
using System;
using UnityEngine;
using static Builder;
using static BookPagePrefabs;

/*
 * The character sheet ("Book/Prefabs/Pages/CharacterSheetPage"): the stats, the tabs of the Kai, melee and
 * Sword-of-the-Sun techniques with their buttons, the weapons and the mastery of the main weapon; and the info
 * popups its buttons open ("Book/Prefabs/Popups/..."): stats, technique, Kai technique and weapon buff.
 */
public static class CharacterSheetPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/CharacterSheetPage")]
	static GameObject CharacterSheet()
	{
		// The root goes through Inactive before any component is added; every later node hangs
		// under ContentRoot.
		GameObject page = Inactive(new GameObject("CharacterSheetPage"));
		GameObject content = Node(page, "ContentRoot");
		CharacterSheetPage sheet = page.AddComponent<CharacterSheetPage>();
		sheet.pageFrameRoot = Inactive(Node(content, "PageFrame"));
		GameObject tabs = Node(content, "TabsRoot");
		sheet.kaiButton = GroupButton(tabs, "KaiButton", "CHARACTER_SHEET_KAI", "Kai");
		sheet.meleeButton = GroupButton(tabs, "MeleeButton", "CHARACTER_SHEET_MELEE", "Weapons");
		sheet.swordButton = GroupButton(tabs, "SwordButton", "CHARACTER_SHEET_SWORD", "Sommerswerd");
		// The field keeps the root node, and SlotButton builds the clickable child inside it. The
		// model button below follows the same pattern.
		sheet.statsInfoButton = Inactive(Node(content, "StatsInfoButtonRoot"));
		SlotButton(sheet.statsInfoButton, "StatsInfoButton");
		sheet.loneWolfModelButton = Node(content, "LoneWolfModelButtonRoot");
		SlotButton(sheet.loneWolfModelButton, "LoneWolfModelButton");
		sheet.loneWolfModelContent = Inactive(Node(content, "LoneWolfModelRoot"));

		GameObject stats = Node(content, "StatsRoot");
		// The index doubles as the StatType value, so this array must follow the enum's order.
		// Entry 0 labels StatType 0, entry 9 labels StatType 9.
		string[] names = { "Strength", "Dexterity", "Intelligence", "Health", "Endurance", "Kai", "Damage", "Critical hit", "Armor", "Dodge" };
		for (int i = 0; i < names.Length; ++i)
		{
			// A cast past the enum's last member still compiles; ToString then gives the number,
			// for example "STAT_10".
			CharacterSheetStatMonitor.StatType stat = (CharacterSheetStatMonitor.StatType)i;
			// The localization key is built from the enum member's name in upper case, while the
			// English fallback comes from names[i].
			Text(stats, stat + "/Name", "STAT_" + stat.ToString().ToUpper(), names[i]);
			Add<UniTextBox>(stats, stat + "/Value");
			// The text box and the monitor are both given the same "Value" path, and the monitor
			// is told which stat it follows.
			Add<CharacterSheetStatMonitor>(stats, stat + "/Value").statType = stat;
		}

		sheet.kaiContent = Inactive(Node(content, "KaiContent"));
		// Enum arithmetic: Kai1 + i assumes the four Kai members are consecutive in TechniqueType.
		// The Main1 and SwordOfTheSun1 loops below rely on the same assumption for their three
		// members.
		for (int i = 0; i < 4; ++i)
			Technique<CharacterSheetTechniqueButton>(sheet.kaiContent, CharacterSheetTechniqueButton.TechniqueType.Kai1 + i);
		sheet.meleeContent = Inactive(Node(content, "MeleeContent"));
		// Enum.GetValues yields each WeaponType member, so a new member gets its own button with
		// no change here.
		foreach (CharacterSheetWeaponButton.WeaponType type in Enum.GetValues(typeof(CharacterSheetWeaponButton.WeaponType)))
			Weapon(sheet.meleeContent, type);
		for (int i = 0; i < 3; ++i)
			Technique<CharacterSheetSkilledTechniqueButton>(sheet.meleeContent, CharacterSheetTechniqueButton.TechniqueType.Main1 + i);
		GameObject buffButton = Button(sheet.meleeContent.transform, "MainWeaponBuff", null);
		CharacterSheetMainWeaponBuff buff = buffButton.AddComponent<CharacterSheetMainWeaponBuff>();
		buff.background = Add<UISprite>(buffButton, "Background");
		buff.icon = Add<UISprite>(buffButton, "Icon");
		// These sprite names are the buff's two background states, unpressed and pressed.
		buff.unpressedBkgSprite = "buff_background";
		buff.pressedBkgSprite = "buff_background_pressed";
		sheet.swordContent = Inactive(Node(content, "SwordContent"));
		for (int i = 0; i < 3; ++i)
			Technique<CharacterSheetSkilledTechniqueButton>(sheet.swordContent, CharacterSheetTechniqueButton.TechniqueType.SwordOfTheSun1 + i);
		return page;
	}

	// The parts of a button of the sheet: its filler, highlight and icon.
	static GameObject SheetButton(GameObject parent, string name, out UISprite filler, out UISprite highlight, out UISprite icon)
	{
		GameObject go = Button(parent.transform, name, null);
		filler = Add<UISprite>(go, "Filler");
		highlight = Add<UISprite>(go, "Highlight");
		icon = Add<UISprite>(go, "Icon");
		return go;
	}

	/// <summary>
	/// T decides which component goes on the button. For the Kai tab T is the base class, so the
	/// cast at the end gives null and the skilled parts are skipped. For Main and SwordOfTheSun it
	/// is the skilled subclass, which also gets a background, a buff icon passed through Inactive,
	/// and a SkillProgression sprite.
	/// </summary>
	static void Technique<T>(GameObject parent, CharacterSheetTechniqueButton.TechniqueType type) where T : CharacterSheetTechniqueButton
	{
		// The node takes the enum member's name, so each technique button's name matches its type.
		GameObject go = SheetButton(parent, type.ToString(), out UISprite filler, out UISprite highlight, out UISprite icon);
		T button = go.AddComponent<T>();
		button.techniqueType = type;
		button.filler = filler;
		button.highlight = highlight;
		button.icon = icon;
		button.normalFillerSprite = "technique_filler";
		button.pressedFillerSprite = "technique_filler_pressed";
		button.lockedIconSprite = "technique_locked";
		CharacterSheetSkilledTechniqueButton skilled = button as CharacterSheetSkilledTechniqueButton;
		if (skilled != null)
		{
			skilled.background = Add<UISprite>(go, "Background");
			skilled.unprogrBkgSprite = "technique_background";
			skilled.progrBkgSprite = "technique_background_progress";
			skilled.buffIcon = Inactive(Node(go, "BuffIcon"));
			skilled.skillProgression = Add<UISprite>(go, "SkillProgression");
		}
	}

	static void Weapon(GameObject parent, CharacterSheetWeaponButton.WeaponType type)
	{
		// The shared parts are assigned field by field because CharacterSheetWeaponButton is not
		// built through Technique's generic path.
		GameObject go = SheetButton(parent, type.ToString(), out UISprite filler, out UISprite highlight, out UISprite icon);
		CharacterSheetWeaponButton button = go.AddComponent<CharacterSheetWeaponButton>();
		button.weaponType = type;
		button.filler = filler;
		button.highlight = highlight;
		button.icon = icon;
		button.normalFillerSprite = "weapon_filler";
		button.pressedFillerSprite = "weapon_filler_pressed";
	}

	[PrefabBuilder("Book/Prefabs/Popups/StatsInfoPopup")]
	static GameObject StatsInfo()
	{
		StatsInfoPopupController popup = PopupPrefabs.Popup<StatsInfoPopupController>("StatsInfoPopup", false, false);
		// The title is localized once while the prefab is built, not when the popup opens.
		popup.objTitleLabel.text = GUILocalization.Instance.Localize("POPUP_STATS_TITLE", "Stats");
		GameObject sections = Node(popup.objContentsRoot, "SectionsRoot");
		Text(sections, "Section1", "POPUP_STATS_MAIN", "Strength raises your health, damage and armour. Dexterity raises your endurance and your critical hits. Intelligence raises your Kai power.");
		Text(sections, "Section2", "POPUP_STATS_COMBAT", "Damage, armour, critical hit and dodge come from your stats, your weapon and your outfit.");
		// Section paging: the previous and next buttons and the label sit under "Sections", apart
		// from SectionsRoot, which holds the two texts.
		popup.objPrevButton = Button(popup.objContentsRoot.transform, "Sections/PrevButton", "<");
		popup.objNextButton = Button(popup.objContentsRoot.transform, "Sections/NextButton", ">");
		popup.objSectionsCtrlsLabel = Add<UniTextBox>(popup.objContentsRoot, "Sections/Label");
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ItemTechniqueInfoPopup")]
	static GameObject ItemTechniqueInfo()
	{
		ItemTechniqueInfoPopupController popup = PopupPrefabs.Popup<ItemTechniqueInfoPopupController>("ItemTechniqueInfoPopup", false, false);
		// The buff node is passed through Inactive, and its label is created under it.
		popup.buff = Inactive(Node(popup.objContentsRoot, "Buff"));
		popup.buffLabel = Add<UniTextBox>(popup.buff, "Label");
		popup.costLabel = Add<UniTextBox>(popup.objContentsRoot, "Cost");
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/KaiTechniqueInfoPopup")]
	static GameObject KaiTechniqueInfo()
	{
		KaiTechniqueInfoPopupController popup = PopupPrefabs.Popup<KaiTechniqueInfoPopupController>("KaiTechniqueInfoPopup", false, false);
		popup.costLabel = Add<UniTextBox>(popup.objContentsRoot, "Cost");
		popup.previousButton = Button(popup.objContentsRoot.transform, "PreviousButton", "<");
		popup.nextButton = Button(popup.objContentsRoot.transform, "NextButton", ">");
		popup.selectionLabel = Add<UniTextBox>(popup.objContentsRoot, "Selection");
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/WeaponBuffInfoPopup")]
	static GameObject WeaponBuffInfo()
	{
		WeaponBuffInfoPopupController popup = PopupPrefabs.Popup<WeaponBuffInfoPopupController>("WeaponBuffInfoPopup", false, false);
		// The heading and the locked and unlocked icon roots are each passed through Inactive. The
		// icon sprite lives only under the unlocked root.
		popup.heading = Inactive(Node(popup.objContentsRoot, "Heading"));
		popup.headingLabel = Add<UniTextBox>(popup.heading, "Label");
		popup.lockedIconRoot = Inactive(Node(popup.objContentsRoot, "LockedIcon"));
		popup.unlockedIconRoot = Inactive(Node(popup.objContentsRoot, "UnlockedIcon"));
		popup.unlockedIconSprite = Add<UISprite>(popup.unlockedIconRoot, "Icon");
		return popup.gameObject;
	}
}
