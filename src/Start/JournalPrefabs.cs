using System;
using UnityEngine;
using static Builder;
using static BookPagePrefabs;

/*
 * The journal ("Book/Prefabs/Pages/JournalPage"): the quest objective, the Sommerswerd and the story items, and the
 * codex pages it loads from the extras' page elements, with the side button that goes back from them.
 */
public static class JournalPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/JournalPage")]
	static GameObject Journal()
	{
		GameObject page = Inactive(new GameObject("JournalPage"));
		GameObject content = Node(page, "ContentRoot");
		SlotButton(Node(content, "GearsRoot/SideButtonsParent/RotationRoot"), "BackButton");
		JournalPage journal = page.AddComponent<JournalPage>();
		GameObject tabs = Node(content, "TabsRoot");
		journal.journalButton = GroupButton(tabs, "JournalButton", "JOURNAL_JOURNAL", "Journal");
		journal.codexButton = GroupButton(tabs, "CodexButton", "JOURNAL_CODEX", "Codex");
		journal.journalContent = Node(content, "DisplayRoot/JournalRoot");
		Text(journal.journalContent, "ObjectiveRoot/Title", "JOURNAL_OBJECTIVE", "Current objective");
		Add<UniTextBox>(journal.journalContent, "ObjectiveRoot/ObjectiveDescription");
		Text(journal.journalContent, "SosRoot/Title", "JOURNAL_SOMMERSWERD", "The Sommerswerd");
		Slot(journal.journalContent, "SosRoot/SosContent", journal, 0, 0);
		Text(journal.journalContent, "StoryItemRoot/Title", "JOURNAL_STORY_ITEMS", "Story items");
		for (int row = 0; row < 3; ++row)
			for (int col = 0; col < 2; ++col)
				Slot(journal.journalContent, string.Format("StoryItemRoot/StoryItem{0}{1}", row, col), journal, row, col);
		journal.defaultEntrySpriteName = "codex_default";
		return page;
	}

	// A slot showing an item, which a click opens in the item info popup.
	static void Slot(GameObject parent, string path, JournalPage page, int row, int col)
	{
		GameObject go = Button(parent.transform, path, null);
		foreach (string sprite in new[] { "Icon", "Filler", "Highlight" })
			Add<UISprite>(go, "ScaledRoot/" + sprite);
		JournalItemSlot slot = go.AddComponent<JournalItemSlot>();
		slot.parent = page;
		slot.row = row;
		slot.col = col;
	}
}
