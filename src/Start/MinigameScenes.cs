using System;
using UnityEngine;
using static Builder;

/*
 * The scenes between the book and a minigame: "BookToMinigame" loads the minigame of the current session,
 * "MinigameToBook" loads the book back, both behind the loading screen kept from the book. And the book's
 * minigame buttons (Resources "Book/Prefabs/PageElements/LockpickingButton" and ".../ShantiCubeButton").
 */
public static class MinigameScenes
{
	[SceneBuilder("BookToMinigame")]
	static void BookToMinigame()
	{
		new GameObject("Loader").AddComponent<BookToMinigameLoader>();
	}

	[SceneBuilder("MinigameToBook")]
	static void MinigameToBook()
	{
		new GameObject("Loader").AddComponent<MinigameToBookLoader>();
	}

	[PrefabBuilder("Book/Prefabs/PageElements/LockpickingButton")]
	static GameObject LockpickingButton()
	{
		return MinigameButton("LockpickingButton", StorySchema.MinigameType.Lockpicking, GUILocalization.Instance.Localize("MINIGAME_LOCKPICKING", "Pick the lock"));
	}

	[PrefabBuilder("Book/Prefabs/PageElements/ShantiCubeButton")]
	static GameObject ShantiCubeButton()
	{
		return MinigameButton("ShantiCubeButton", StorySchema.MinigameType.ShiantiCube, GUILocalization.Instance.Localize("MINIGAME_SHANTI_CUBE", "Open the Shianti cube"));
	}

	// A page button that launches a minigame; once played it shows whether the minigame was won.
	static GameObject MinigameButton(string name, StorySchema.MinigameType type, string text)
	{
		GameObject root = Inactive(new GameObject(name));
		root.tag = "MinigameButton";
		root.AddComponent<UIPanel>();
		MinigameButtonController button = root.AddComponent<MinigameButtonController>();
		button.minigameType = type;
		button.pressableObject = Node(root, "Unplayed");
		Add<UIFreeSprite>(button.pressableObject, "ButtonBackground");
		Button(button.pressableObject.transform, "PlayButton", text).AddComponent<BookGuiButton>();
		UILabel won = Add<UILabel>(root, "PlayedWon");
		won.text = GUILocalization.Instance.Localize("MINIGAME_WON", "Succeeded");
		button.playedWonObject = Inactive(won.gameObject);
		UILabel failed = Add<UILabel>(root, "PlayedFailed");
		failed.text = GUILocalization.Instance.Localize("MINIGAME_FAILED", "Failed");
		button.playedFailedObject = Inactive(failed.gameObject);
		// each state appears with the page; the played one gives the button's height on the page
		foreach (GameObject state in new[] { button.pressableObject, button.playedWonObject, button.playedFailedObject })
			Animated<ContentAnimation>(state, 0.3f, "Intro");
		Add<UIFreeSprite>(button.playedWonObject, "ButtonBackground").transform.localScale = new Vector3(400f, 80f, 1f);
		return root;
	}
}
