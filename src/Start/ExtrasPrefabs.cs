using System;
using UnityEngine;
using static Builder;
using static BookPagePrefabs;

/*
 * The extras page (Resources "Book/Prefabs/Pages/ExtrasPage") and the page elements it loads
 * ("Book/Prefabs/PageElements/..."): the codex pages and entries (the journal loads them too), the credits
 * and the movie gallery.
 */
public static class ExtrasPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/ExtrasPage")]
	static GameObject Extras()
	{
		GameObject page = Inactive(new GameObject("ExtrasPage"));
		SlotButton(Node(page, "ContentRoot/GearsRoot/SideButtonsParent/RotationRoot"), "BackButton");
		GameObject content = Node(page, "ContentRoot/SubContentRoot");
		GameObject options = Node(content, "ExtrasMainMenu/OptionsRoot");
		GroupButton(options, "CodexButton", "EXTRAS_CODEX", "Codex");
		GroupButton(options, "CreditsButton", "EXTRAS_CREDITS", "Credits");
		GroupButton(options, "SoltanexButton", "EXTRAS_BIOGRAPHY", "Joe Dever");
		GroupButton(options, "MoviesButton", "EXTRAS_MOVIES", "Movies");
		Node(options, "GalleryButton");
		Node(content, "GalleryPage");
		ItemList<CodexDescriptionItemList>(content, "JoeSoltanexBiographyLikeCodex/List");
		BoxCollider credits = ItemList<AutoScrollItemList>(content, "CreditsPage/List").GetComponent<BoxCollider>();
		credits.center = new Vector3(0f, -200f, 0f);
		credits.size = new Vector3(600f, 400f, 1f);
		page.AddComponent<ExtrasPage>();
		return page;
	}

	// A list entry showing its label, or its locked label while it is locked.
	static GameObject Entry(Transform parent, string path, out UniTextBox label, out UniTextBox lockedLabel)
	{
		GameObject button = Button(parent, path, null);
		button.AddComponent<OptionButton>();
		label = Add<UniTextBox>(button, "Label");
		lockedLabel = Text(button, "LockedLabel", "EXTRAS_LOCKED", "Locked");
		return button;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/CodexMainRoot")]
	static GameObject CodexMain()
	{
		GameObject root = Inactive(new GameObject("CodexMainRoot"));
		GameObject categories = Node(root, "CategoriesRoot");
		GroupButton(categories, "CategoryNotablePeople", "CODEX_NOTABLE_PEOPLE", "Notable people");
		GroupButton(categories, "CategoryMonstersAndCreatures", "CODEX_MONSTERS_AND_CREATURES", "Monsters and creatures");
		GroupButton(categories, "CategoryGeography", "CODEX_GEOGRAPHY", "Geography");
		GroupButton(categories, "CategoryHistoryAndCulture", "CODEX_HISTORY_AND_CULTURE", "History and culture");
		CodexBack(root);
		return root;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/CodexCategoryRoot")]
	static GameObject CodexCategory()
	{
		GameObject root = Inactive(new GameObject("CodexCategoryRoot"));
		Add<UniTextBox>(root, "ObjectiveRoot/CategoryTitle");
		ItemList(root, "List").elementSpacing = 60f;
		CodexBack(root);
		return root;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/CodexEntryRoot")]
	static GameObject CodexEntryPage()
	{
		GameObject root = Inactive(new GameObject("CodexEntryRoot"));
		Add<UniTextBox>(root, "TitleRoot/EntryTitle");
		Add<UISprite>(root, "ImageRoot/ImageScale/CodexMainImage").atlas = new GameObject("CodexAtlas").AddComponent<UIAtlas>();
		ItemList<CodexDescriptionItemList>(root, "List");
		CodexBack(root);
		return root;
	}

	// The button of a codex page that goes back to the one before (the journal's).
	static void CodexBack(GameObject root)
	{
		Button(root.transform, "BackButton", GUILocalization.Instance.Localize("POPUP_BACK", "Back"));
	}

	[PrefabBuilder("Book/Prefabs/PageElements/CodexEntryDescription")]
	static GameObject CodexEntryDescription()
	{
		GameObject root = Inactive(new GameObject("CodexEntryDescription"));
		Add<UniTextBox>(root, "Text").width = 500f;
		return root;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/CodexEntryButton")]
	static GameObject CodexEntry()
	{
		GameObject button = Inactive(Entry(null, "CodexEntryButton", out UniTextBox label, out UniTextBox lockedLabel));
		CodexEntryButton entry = button.AddComponent<CodexEntryButton>();
		entry.label = label;
		entry.lockedLabel = lockedLabel;
		return button;
	}

	[PrefabBuilder("Book/Prefabs/PageElements/CodexEntrySeparator")]
	static GameObject CodexEntrySeparator()
	{
		return Inactive(new GameObject("CodexEntrySeparator"));
	}

	[PrefabBuilder("Book/Prefabs/PageElements/MovieGalleryRoot")]
	static GameObject MovieGallery()
	{
		GameObject root = Inactive(new GameObject("MovieGalleryRoot"));
		for (int i = 1; i <= 5; ++i)
		{
			GameObject button = Entry(root.transform, "ButtonsRoot/Movie" + i, out UniTextBox label, out UniTextBox lockedLabel);
			ExtrasMovieEntryButton movie = button.AddComponent<ExtrasMovieEntryButton>();
			movie.label = label;
			movie.lockedLabel = lockedLabel;
		}
		return root;
	}

	// The credits, down to their end locator; the final credits (after the last act) scroll them over the book.
	[PrefabBuilder("Book/Prefabs/PageElements/CreditsContent")]
	static GameObject Credits()
	{
		GameObject root = Inactive(new GameObject("CreditsContent"));
		Text(root, "Title", "MAIN_MENU_TITLE", "Lone Wolf");
		Text(root, "BasedOn", "CREDITS_BASED_ON", "Based on the Lone Wolf gamebooks by Joe Dever").transform.localPosition = new Vector3(0f, -150f, 0f);
		Text(root, "Thanks", "CREDITS_THANKS", "Thank you for playing").transform.localPosition = new Vector3(0f, -1100f, 0f);
		FinalCreditsSettings settings = root.AddComponent<FinalCreditsSettings>();
		settings.layerName = "Default";
		settings.localScale = Vector3.one;
		settings.scrollSpeed = 100f;
		settings.finalCreditsOnly = Inactive(Node(root, "FinalCreditsOnly"));
		settings.creditsEndLocator = Node(root, "CreditsEndLocator").transform;
		settings.creditsEndLocator.localPosition = new Vector3(0f, -1200f, 0f);
		return root;
	}
}
