using System;
using UnityEngine;
using static Builder;

/*
 * The scenes between the book and a minigame: "BookToMinigame" loads the minigame of the current session,
 * "MinigameToBook" loads the book back, both behind the loading screen kept from the book.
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
}
