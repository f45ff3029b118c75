/*
 * Builds the options page, the options popups and the scene that reloads the book. Each popup here
 * starts from PopupPrefabs.Popup through Titled, with only the back button and a localized title.
 * Choice buttons come from PopupPrefabs.Option, which makes the node they are created under their
 * groupParent. So the buttons under Damage, Common, CurrentStoryOnly or a popup's Buttons node
 * each form one group. Text boxes that show the book's fonts take their style from the BookFonts
 * resource through FontBox, and localized strings all pass through Text.
 */
using System;
using UnityEngine;
using static Builder;
using static PopupPrefabs;

/*
 * The options: the options page (Resources "Book/Prefabs/Pages/OptionsPage"), its popups (font, language, controls,
 * hints), the key-binding list element, and the scene "BookToBook" that reloads the book after a change of font or language.
 */
public static class OptionsPrefabs
{
	// The fonts the book may be written with: the descriptions of this style.
	const string BookFontsStyle = "Common/Fonts/BookFonts";

	// The book's hints ("<category> <pages>"); the text of page n is the GUI string HINT_<CATEGORY>_<n>.
	static readonly string[] bookHints = { "BookInterface 2", "BookTurnPage 1", "BookTomeInterface 1", "BookMultipleChoice 1",
		"BookInventory 1", "BookEquipDamage 1", "BookWorldMap 1", "BookCodex 1" };

	static string Text(string key, string defaultText)
	{
		// Every localized string in these builders goes through here, handing the key and the
		// fallback text to the shared GUILocalization instance.
		return GUILocalization.Instance.Localize(key, defaultText);
	}

	// A popup with its standard parts, back button only, and its title.
	static T Titled<T>(string name, string key, string defaultTitle) where T : PopupController
	{
		T popup = Popup<T>(name, false, false);
		popup.objTitleLabel.text = Text(key, defaultTitle);
		return popup;
	}

	static UniTextBox FontBox(GameObject parent, string path)
	{
		// The style is loaded by path on each call. Resources.Load returns null when nothing is at
		// that path, which would leave the box without a style.
		UniTextBox box = Add<UniTextBox>(parent, path);
		box.style = Resources.Load<UniTextStyle>(BookFontsStyle);
		return box;
	}

	// A slider on a collider that takes the drags, with its name written beside it.
	public static TwoTextureSlider Slider(GameObject parent, string name, string text)
	{
		GameObject go = Button(parent.transform, name, text);
		// The slider is added to a Button whose label carries the name; Empty, Full and Thumb are
		// its children, and every slider gets the same width of 100.
		TwoTextureSlider slider = go.AddComponent<TwoTextureSlider>();
		slider.emptyTexture = Add<UITexture>(go, "Empty");
		slider.fullTexture = Add<UITexture>(go, "Full");
		slider.thumb = Node(go, "Thumb").transform;
		slider.width = 100f;
		return slider;
	}

	[PrefabBuilder("Book/Prefabs/Pages/OptionsPage")]
	static GameObject Options()
	{
		GameObject page = new GameObject("OptionsPage");
		// As with the merchant page, the page is inactive before OptionsPage is added, so the
		// component wakes only once all its fields are set.
		page.SetActive(false);
		GameObject content = Node(page, "ContentRoot");
		OptionsPage options = page.AddComponent<OptionsPage>();
		options.musicVolume = Slider(content, "MusicVolume", Text("OPTIONS_MUSIC_VOLUME", "Music"));
		options.sfxVolume = Slider(content, "SfxVolume", Text("OPTIONS_SFX_VOLUME", "Effects"));
		GameObject damage = Node(content, "Damage");
		// Show and hide damage share the Damage node as their group, making them one two-way
		// choice.
		options.showDamage = Option(damage, "ShowDamageButton", Text("OPTIONS_SHOW_DAMAGE", "Show damage"));
		options.hideDamage = Option(damage, "HideDamageButton", Text("OPTIONS_HIDE_DAMAGE", "Hide damage"));
		// The font preview and its previous and next buttons are grouped under a Font node by
		// path.
		options.testFontBox = FontBox(content, "Font/TestFontBox");
		options.previousFontButton = Button(content.transform, "Font/PreviousFontButton", "<");
		options.nextFontButton = Button(content.transform, "Font/NextFontButton", ">");
		GameObject common = Node(content, "Common");
		options.fontButton = Option(common, "FontButton", Text("OPTIONS_FONT", "Font"));
		options.languageButton = Option(common, "LanguageButton", Text("OPTIONS_LANGUAGE", "Language"));
		options.controlsButton = Option(common, "ControlsButton", Text("OPTIONS_CONTROLS", "Controls"));
		options.helpButton = Option(common, "HelpButton", Text("OPTIONS_HELP", "Help"));
		// MenuOnly stays an empty node. CurrentStoryOnly holds the difficulty, restart, checkpoint
		// and quit buttons; OptionsPage keeps both roots.
		options.menuOnlyRoot = Node(content, "MenuOnly");
		GameObject story = Node(content, "CurrentStoryOnly");
		options.currentStoryOnlyRoot = story;
		options.difficultyButton = Option(story, "DifficultyButton", Text("OPTIONS_DIFFICULTY", "Difficulty"));
		options.restartButton = Option(story, "RestartButton", Text("OPTIONS_RESTART_CHAPTER_BUTTON", "Restart chapter"));
		options.checkpointButton = Option(story, "CheckpointButton", Text("OPTIONS_CHECKPOINT_BUTTON", "Last checkpoint"));
		options.exitButton = Option(story, "ExitButton", Text("OPTIONS_QUIT_TO_MENU_BUTTON", "Quit to menu"));
		// The input bypass is a text-less button on the page root, outside ContentRoot.
		options.inputBypass = Button(page.transform, "InputBypass", null);
		GameObject confirm = Button(content.transform, "ConfirmButton", null);
		// The confirm button gets a Filler, an Icon with a TweenAlpha to tween its alpha, and a
		// Highlight.
		options.confirmButton = confirm.AddComponent<OptionsPageConfirmButton>();
		options.confirmButton.filler = Add<UISprite>(confirm, "Filler");
		options.confirmButton.icon = Add<UISprite>(confirm, "Icon");
		options.confirmButton.icon.gameObject.AddComponent<TweenAlpha>();
		options.confirmButton.highlight = Add<UISprite>(confirm, "Highlight");
		return page;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ChangeFontPopup")]
	static GameObject ChangeFont()
	{
		ChangeFontPopupController popup = Titled<ChangeFontPopupController>("ChangeFontPopup", "POPUP_FONT_TITLE", "Book font");
		GameObject contents = popup.objContentsRoot;
		popup.testFontBox = FontBox(contents, "FontName");
		popup.previousFontButton = Button(contents.transform, "PreviousFontButton", "<");
		popup.nextFontButton = Button(contents.transform, "NextFontButton", ">");
		popup.previewBox = FontBox(contents, "Preview");
		// The preview sentence is written into the prefab, so every font choice is shown on the
		// same text.
		popup.previewBox.text = Text("POPUP_FONT_PREVIEW", "You are Lone Wolf, last of the Kai Lords of Sommerlund.");
		popup.saveButton = PageButton(contents.transform, "SaveButton", Text("POPUP_FONT_SAVE", "Save"));
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ChangeLanguagePopup")]
	static GameObject ChangeLanguage()
	{
		ChangeLanguagePopupController popup = Titled<ChangeLanguagePopupController>("ChangeLanguagePopup", "POPUP_LANGUAGE_TITLE", "Language");
		GameObject buttons = Node(popup.objContentsRoot, "Buttons");
		// The Buttons node is both the language buttons' group and the holder of the popup's
		// BlotAnimationContent.
		popup.buttonsRoot = buttons.AddComponent<BlotAnimationContent>();
		// Language names are literals, not passed through Text, so each shows in its own language
		// whatever the current one is.
		popup.englishButton = Option(buttons, "EnglishButton", "English");
		popup.frenchButton = Option(buttons, "FrenchButton", "Français");
		popup.italianButton = Option(buttons, "ItalianButton", "Italiano");
		popup.germanButton = Option(buttons, "GermanButton", "Deutsch");
		popup.spanishButton = Option(buttons, "SpanishButton", "Español");
		popup.saveButton = PageButton(popup.objContentsRoot.transform, "SaveButton", Text("POPUP_LANGUAGE_SAVE", "Save"));
		return popup.gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/OptionsControlsPopup")]
	static GameObject OptionsControls()
	{
		OptionsControlsPopupController popup = Titled<OptionsControlsPopupController>("OptionsControlsPopup", "STEAM_OPTIONS_CONTROLS_TITLE", "Controls");
		GameObject contents = popup.objContentsRoot;
		popup.keyElementsRoot = Node(contents, "KeyElements");
		// The reset button gets a Reset node of its own, so it forms a group of one.
		popup.resetButton = Option(Node(contents, "Reset"), "ResetButton", Text("STEAM_OPTIONS_CONTROLS_RESET", "Default keys"));
		// The press-key and invalid-key frames are plain nodes with a label, and nothing here
		// deactivates them.
		popup.pressKeyFrame = Frame(contents, "PressKeyFrame", Text("STEAM_OPTIONS_CONTROLS_PRESS_KEY", "Press a key"));
		popup.invalidKeyFrame = Frame(contents, "InvalidKeyFrame", Text("STEAM_OPTIONS_CONTROLS_INVALID_KEY", "This key cannot be used"));
		popup.inputBypass = Button(popup.transform, "InputBypass", null);
		// KeyEventComponent goes on the popup root, beside the controller.
		popup.keyEventComponent = popup.gameObject.AddComponent<KeyEventComponent>();
		return popup.gameObject;
	}

	static GameObject Frame(GameObject parent, string name, string text)
	{
		GameObject frame = Node(parent, name);
		Add<UILabel>(frame, "Label").text = text;
		return frame;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/KeyBindingListElement")]
	static GameObject KeyElement()
	{
		// The button is built with no parent, so it is itself the inactive root that the element
		// component goes on.
		GameObject go = Inactive(Button(null, "KeyBindingListElement", null));
		KeyBindingListElement element = go.AddComponent<KeyBindingListElement>();
		element.virtualKeyNameLabel = Add<UniTextBox>(go, "VirtualKeyName");
		element.keyCodeNameLabel = Add<UniTextBox>(go, "KeyCodeName");
		element.frameSprite = Add<UISprite>(go, "Frame");
		// Only the sprite names for the unpressed and pressed frame are stored; frameSprite
		// displays them.
		element.unpressedSprite = "key_frame";
		element.pressedSprite = "key_frame_pressed";
		return go;
	}

	[PrefabBuilder("Book/Prefabs/Popups/HintsPopup")]
	static GameObject Hints()
	{
		return HintsPopup("HintsPopup", bookHints);
	}

	// A hints popup with the pages of the hint categories given ("Category pages").
	public static GameObject HintsPopup(string name, string[] hints)
	{
		HintsPopupController popup = Titled<HintsPopupController>(name, "POPUP_HINTS_TITLE", "Hints");
		GameObject contents = popup.objContentsRoot;
		foreach (string hint in hints)
		{
			// Each entry must be a space-free category, one space and a whole count. For example,
			// "BookInterface 2" gives Page1 and Page2 under HintsRoot/Hints_BookInterface, keyed
			// HINT_BOOKINTERFACE_1 and HINT_BOOKINTERFACE_2. A count of 0 adds no page, an entry
			// without a space throws IndexOutOfRangeException, and a non-numeric count throws
			// FormatException.
			string[] parts = hint.Split(' ');
			for (int page = 1; page <= int.Parse(parts[1]); ++page)
				Add<UniTextBox>(contents, string.Format("HintsRoot/Hints_{0}/Page{1}", parts[0], page)).text =
					Text(string.Format("HINT_{0}_{1}", parts[0].ToUpperInvariant(), page), string.Empty);
		}
		popup.objHintsCtrlsLabel = Add<UniTextBox>(contents, "HintsControls/PageLabel");
		popup.objPrevButton = Button(contents.transform, "HintsControls/PrevButton", "<");
		popup.objNextButton = Button(contents.transform, "HintsControls/NextButton", ">");
		// The skip option is created but not stored on the popup.
		Option(Node(contents, "ShowTutorialRoot"), "SkipButton", Text("POPUP_HINTS_SKIP_TUTORIALS", "Do not show tutorials"));
		return popup.gameObject;
	}

	[SceneBuilder("BookToBook")]
	static void BookToBook()
	{
		// The scene holds a single object carrying the loader.
		new GameObject("BookToBookLoader").AddComponent<BookToBookLoader>();
	}
}
