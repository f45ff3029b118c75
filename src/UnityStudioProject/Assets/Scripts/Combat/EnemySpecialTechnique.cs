/*
 * Serializable entry pairing an enemy technique prototype with a count, a selectable flag and a
 * conditionHandler string.
 */
using System;

[Serializable]
public class LWEnemySpecialTechniquePrototype
{
	public LWItemTechniquePrototype 	technique;
	public int						count;
	public bool						selectable;
	public string					conditionHandler;
}
