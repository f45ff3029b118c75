using System;

/// <summary>
/// Enum defining the type of LWParent
/// </summary>
public enum ParentType
{
	FIGHTER,
	ARENA,
	WORLD
}
