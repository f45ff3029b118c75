/*
 * Seven page kinds: empty, dynamic, menu, character creation and game-over pages.
 */
using UnityEngine;

public enum PageTypeEnum
{
	EmptyLeft, 
	DynamicRight,
	MainMenu,
	LoadingMenu,
	EmptyMenu,
	CharacterCreation,
	GameOverLeft
}
