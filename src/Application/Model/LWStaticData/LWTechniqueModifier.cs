/*
 * A serializable LWModifier that adds one field referencing an LWItemTechniquePrototype.
 */
using System;

[Serializable]
public class LWTechniqueModifier : LWModifier
{
	public LWItemTechniquePrototype technique;
}
