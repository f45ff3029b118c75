using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the named modifier sets acting on a fighter, a weapon or a technique.
/// The parent's modifiers (weapon for a technique, fighter for a weapon) apply too.
/// </summary>
public class LWModifierManager
{
	/// <summary>
	/// Keyed by set name; a name holds at most one set.
	/// </summary>
	private Dictionary<string, LWModifierSet> modifierSets;

	private LWModifierManager parent;

	public LWModifierManager()
	{
		modifierSets = new Dictionary<string, LWModifierSet>();
	}

	public LWModifierManager Parent
	{
		get { return parent; }
		set { parent = value; }
	}

	public void AddModifierSet(string modifierSetName, LWModifierSet modifierSet)
	{
		// Replaces any set already under this name.
		modifierSets[modifierSetName] = modifierSet;
	}

	public void RemoveModifierSet(string modifierSetName)
	{
		modifierSets.Remove(modifierSetName);
	}

	public LWModifierSet GetModifierSet(string modifierSetName)
	{
		LWModifierSet modifierSet;
		// Null when no set has this name, since TryGetValue leaves the out value at its default.
		modifierSets.TryGetValue(modifierSetName, out modifierSet);
		return modifierSet;
	}

	/// <summary>
	/// Adds a single modifier to the set of the given name, creating that set if needed.
	/// </summary>
	public void AddModifier(string modifierSetName, LWValueModifier modifier)
	{
		LWModifierSet modifierSet = GetModifierSet(modifierSetName);
		if (modifierSet == null)
		{
			// Sets are ScriptableObjects, so a new one comes from CreateInstance and is named
			// after its key.
			modifierSet = ScriptableObject.CreateInstance<LWModifierSet>();
			modifierSet.name = modifierSetName;
			modifierSets.Add(modifierSetName, modifierSet);
		}
		modifierSet.AddModifier(modifier);
	}

	/// <summary>
	/// Applies every modifier of the attribute, from this manager and its parents:
	/// all the additions first, then all the multiplications.
	/// </summary>
	/// <param name="consumeOneShots">Removes the one-shot modifiers once applied.</param>
	public float ApplyValueModifiersInStandardOrder(float value, LWTargetAttribute attribute, bool consumeOneShots)
	{
		List<LWValueModifier> applied = new List<LWValueModifier>();
		// Collects this manager's modifiers first, then those of each parent up the chain. The
		// chain must not loop back on itself, or the recursion never ends.
		CollectModifiers(attribute, applied);
		value = LWModifierSet.ApplyInStandardOrder(value, applied, attribute);

		// Runs after the value is computed, so a one-shot still counts in this call. It is removed
		// from the parents' sets too, and only for this attribute.
		if (consumeOneShots)
			RemoveOneShotModifiers(attribute);

		return value;
	}

	private void CollectModifiers(LWTargetAttribute attribute, List<LWValueModifier> result)
	{
		foreach (LWModifierSet modifierSet in modifierSets.Values)
		{
			foreach (LWValueModifier modifier in modifierSet.modifiers)
			{
				if (modifier.targetAttribute == attribute)
					result.Add(modifier);
			}
		}
		if (parent != null)
			parent.CollectModifiers(attribute, result);
	}

	private void RemoveOneShotModifiers(LWTargetAttribute attribute)
	{
		foreach (LWModifierSet modifierSet in modifierSets.Values)
		{
			// RemoveAll runs outside the loop over the modifiers, so no list is changed while it
			// is being enumerated.
			modifierSet.modifiers.RemoveAll(m => m.oneShot && m.targetAttribute == attribute);
		}
		if (parent != null)
			parent.RemoveOneShotModifiers(attribute);
	}

	public override string ToString()
	{
		string text = string.Empty;
		foreach (KeyValuePair<string, LWModifierSet> entry in modifierSets)
		{
			text += entry.Key + " = " + entry.Value.ToString() + "\n";
		}
		return text;
	}
}
