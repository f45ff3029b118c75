/*
 * Timer whose duration is copied from each modifier set assigned to it.
 */
using UnityEngine;

public class LWModifierSetTimer : LWTimer
{
	private LWModifierSet modifierSet;
	
	public LWModifierSet ModifierSet 
	{ 
		get { return modifierSet; }
		set
		{
			modifierSet = value;
			time = modifierSet.time;
		}
	}
}
