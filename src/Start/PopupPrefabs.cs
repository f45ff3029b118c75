/*
 * Popup is the base that every popup prefab here, in the merchant builders and in the options
 * builders starts from. It creates the inactive root, adds the controller and fills its shared
 * fields, leaving the yes and no buttons unassigned unless asked for. PopupButton gives those
 * standard buttons a scalable frame, while PageButton and Option build the buttons placed inside a
 * popup's contents. Option ties each button to the node that groups it. The rest are the generic
 * prompts and the popups with parts of their own.
 */
using System;
using UnityEngine;
using static Builder;

/*
 * The book's popup prefabs (Resources "Book/Prefabs/Popups/..."): the parts every PopupController has
 * (background, contents, shade, back, yes and no buttons, title and message) and each popup's own parts.
 */
public static class PopupPrefabs
{
	// A popup of the given controller type with its standard parts; yes and no buttons only where asked.
	public static T Popup<T>(string name, bool yes, bool no) where T : PopupController
	{
		GameObject popup = new GameObject(name);
		// Deactivated before the controller is added, so its Awake waits until every field below
		// is set.
		popup.SetActive(false);
		T controller = popup.AddComponent<T>();
		// The shade is a text-less button on the root itself, not under Contents.
		controller.objShade = Button(popup.transform, "Shade", null);
		controller.objBackground = Node(popup, "Background");
		controller.objContentsRoot = Node(popup, "Contents");
		// Title and message are added by path from the root, landing under the Contents node.
		controller.objTitleLabel = Add<UniTextBox>(popup, "Contents/Title");
		controller.objMessageLabel = Add<UniTextBox>(popup, "Contents/Message");
		controller.objBackButton = PopupButton(popup.transform, "Contents/BackButton", GUILocalization.Instance.Localize("POPUP_BACK", "Back"));
		// With a false flag the matching field stays unassigned. Info passes neither, Confirm only
		// yes, YesNo both, and MerchantPrefabs.Owned relies on no being true.
		if (yes)
			controller.objYesButton = PopupButton(popup.transform, "Contents/YesButton", GUILocalization.Instance.Localize("POPUP_YES", "Yes"));
		if (no)
			controller.objNoButton = PopupButton(popup.transform, "Contents/NoButton", GUILocalization.Instance.Localize("POPUP_NO", "No"));
		return controller;
	}

	// A button of a popup, whose frame grows while it is pressed.
	static GameObject PopupButton(Transform parent, string path, string text)
	{
		GameObject go = Button(parent, path, text);
		BookPopupButton button = go.AddComponent<BookPopupButton>();
		button.frameSprite = Add<UISprite>(go, "Frame");
		// The frame's own transform is the scale root, so scaling acts on the frame sprite alone.
		button.frameScaleRoot = button.frameSprite.transform;
		return go;
	}

	[PrefabBuilder("Book/Prefabs/Popups/InfoPopup")]
	static GameObject Info()
	{
		return Popup<PopupController>("InfoPopup", false, false).gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ConfirmPopup")]
	static GameObject Confirm()
	{
		return Popup<PopupController>("ConfirmPopup", true, false).gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/YesNoPopup")]
	static GameObject YesNo()
	{
		return Popup<PopupController>("YesNoPopup", true, true).gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/SommersackPopup")]
	static GameObject Sommersack()
	{
		PopupController popup = Popup<PopupController>("SommersackPopup", false, false);
		popup.objTitleLabel.text = GUILocalization.Instance.Localize("POPUP_SOMMERSACK_TITLE", "Sommersack");
		popup.objMessageLabel.text = GUILocalization.Instance.Localize("POPUP_SOMMERSACK_MESSAGE", "The Sommersack is in your inventory.");
		return popup.gameObject;
	}

	// A book page button: background and foreground sprites over a collider.
	public static BookPageButton PageButton(Transform parent, string path, string text)
	{
		GameObject go = Button(parent, path, text);
		BookPageButton button = go.AddComponent<BookPageButton>();
		button.backgroundImage = Add<UISprite>(go, "Background");
		button.foregroundImage = Add<UISprite>(go, "Foreground");
		return button;
	}

	// An option button of a group, with the checkmark the popups show on it.
	public static OptionButton Option(GameObject group, string name, string text)
	{
		GameObject go = Button(group.transform, name, text);
		// The checkmark starts inactive. group is both the new button's parent and its
		// groupParent, so buttons built with the same group belong together.
		Inactive(Node(go, "Checkmark"));
		OptionButton option = go.AddComponent<OptionButton>();
		option.groupParent = group;
		return option;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ChangeDifficultyPopup")]
	static GameObject ChangeDifficulty()
	{
		ChangeDifficultyPopupController popup = Popup<ChangeDifficultyPopupController>("ChangeDifficultyPopup", false, false);
		GUILocalization strings = GUILocalization.Instance;
		popup.objTitleLabel.text = strings.Localize("POPUP_DIFFICULTY_TITLE", "Difficulty");
		GameObject buttons = Node(popup.objContentsRoot, "Buttons");
		popup.buttonsRoot = buttons.AddComponent<BlotAnimationContent>();
		popup.easyButton = Option(buttons, "EasyButton", strings.Localize("POPUP_DIFFICULTY_EASY", "Easy"));
		popup.normalButton = Option(buttons, "NormalButton", strings.Localize("POPUP_DIFFICULTY_NORMAL", "Normal"));
		popup.hardButton = Option(buttons, "HardButton", strings.Localize("POPUP_DIFFICULTY_HARD", "Hard"));
		// Each difficulty description is created inactive, its text already set.
		popup.easyDescription = Description(popup.objContentsRoot, "EasyDescription", strings.Localize("POPUP_DIFFICULTY_EASY_DESC", "Easier combats."));
		popup.normalDescription = Description(popup.objContentsRoot, "NormalDescription", strings.Localize("POPUP_DIFFICULTY_NORMAL_DESC", "Combats as the Kai know them."));
		popup.hardDescription = Description(popup.objContentsRoot, "HardDescription", strings.Localize("POPUP_DIFFICULTY_HARD_DESC", "Harder combats."));
		popup.saveButton = PageButton(popup.objContentsRoot.transform, "SaveButton", strings.Localize("POPUP_DIFFICULTY_SAVE", "Save"));
		return popup.gameObject;
	}

	static GameObject Description(GameObject parent, string name, string text)
	{
		UniTextBox box = Add<UniTextBox>(parent, name);
		box.text = text;
		// The text is set before the box is deactivated, and the GameObject is returned rather
		// than the UniTextBox.
		return Inactive(box.gameObject);
	}

	[PrefabBuilder("Book/Prefabs/Popups/DebugSavegamesPopup")]
	static GameObject DebugSavegames()
	{
		DebugSavegamesPopupController popup = Popup<DebugSavegamesPopupController>("DebugSavegamesPopup", false, false);
		popup.slotButtonsRoot = Node(popup.objContentsRoot, "SlotButtons");
		// Ten hidden slot buttons with empty text, named Button00 to Button09 because {0:D2} pads
		// the index to two digits.
		for (int i = 0; i < 10; ++i)
			Inactive(Button(popup.slotButtonsRoot.transform, string.Format("Button{0:D2}", i), string.Empty));
		return popup.gameObject;
	}
}
