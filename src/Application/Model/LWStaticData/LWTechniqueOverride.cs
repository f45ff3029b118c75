/*
 * Pairs a technique tag with the technique prototype used for that tag.
 */
using System;

[Serializable]
public class LWTechniqueOverride
{
	public LWItemTechniqueTags tag;
	public LWItemTechniquePrototype technique;
}
