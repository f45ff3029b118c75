/*
 * Scroll page kinds; Invalid comes first, so a zero or default value reads as Invalid.
 */
using UnityEngine;

public enum ScrollPageType
{
	Invalid,
	EmptyScroll, 
	MapScroll, 
	ScrollBranch,
	DataSelection,
	Loot,
	Inventory,
	EndChapter,
	CharacterSheet,
	CharacterSelection,
	CharacterCreationConfirm,
	Options,
	Merchant,
	Journal,
	GameOverRight,
	Extras,
	Cheats
}
