using System.Collections.Generic;
using UnityEngine;

public class LWModifierSet : ScriptableObject
{
	/// <summary>
	/// Duration in seconds; zero or less for a set that lasts until removed.
	/// </summary>
	public float time;

	public List<LWValueModifier> modifiers = new List<LWValueModifier>();

	/// <summary>
	/// Message names sent to the fighter when the set is set, unset, reset, paused and resumed.
	/// </summary>
	public string onSet;
	public string onUnset;
	public string onReset;
	public string onPause;
	public string onResume;

	public bool IsTimed()
	{
		return time > 0f;
	}

	public bool IsEmpty()
	{
		return modifiers.Count == 0;
	}

	public LWValueModifier GetModifier(LWTargetAttribute attribute)
	{
		foreach (LWValueModifier modifier in modifiers)
		{
			if (modifier.targetAttribute == attribute)
				return modifier;
		}
		return null;
	}

	public void AddModifier(LWValueModifier modifier)
	{
		modifiers.Add(modifier);
	}

	public void RemoveModifier(LWValueModifier modifier)
	{
		modifiers.Remove(modifier);
	}

	/// <summary>
	/// Applies the modifiers of the attribute: additions first, then multiplications.
	/// </summary>
	public float ApplyValueModifiersInStandardOrder(float value, LWTargetAttribute attribute)
	{
		return ApplyInStandardOrder(value, modifiers, attribute);
	}

	/// <summary>
	/// Applies the given modifiers of the attribute: additions first, then multiplications.
	/// </summary>
	public static float ApplyInStandardOrder(float value, IEnumerable<LWValueModifier> modifiers, LWTargetAttribute attribute)
	{
		foreach (LWValueModifier modifier in modifiers)
		{
			if (modifier.targetAttribute == attribute && modifier.blendMode == LWBlendMode.ADD)
				value = modifier.Apply(value);
		}
		foreach (LWValueModifier modifier in modifiers)
		{
			if (modifier.targetAttribute == attribute && modifier.blendMode == LWBlendMode.MULTIPLY)
				value = modifier.Apply(value);
		}
		return value;
	}

	public override string ToString()
	{
		string text = name + ":";
		foreach (LWValueModifier modifier in modifiers)
		{
			text += string.Format(" {0} {1} {2};", modifier.targetAttribute, modifier.blendMode, modifier.value);
		}
		return text;
	}
}
