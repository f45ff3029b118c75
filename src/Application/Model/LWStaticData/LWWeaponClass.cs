using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Techniques of a weapon class (sword, axe, mace, shield, crossbow, Sword of the Sun...) with the player's skill on them.
/// </summary>
[Serializable]
[DoNotSerializePublic]
public class LWWeaponClass : IDeserializationCallback
{
	[SerializeThis]
	private string prototypeId;
	[SerializeThis]
	private List<LWItemTechnique> techniques;
	[SerializeThis]
	private List<LWItemTechnique> offHandTechniques;
	[SerializeThis]
	private int numUnlockedTechniques;
	[SerializeThis]
	private bool upgraded;
	[SerializeThis]
	private bool mainHandTechniquesUpgraded;

	private LWWeaponClassPrototype prototype;
	private LWItemTechnique dodgeTechnique;
	private LWItemTechnique parryTechnique;
	private LWItemTechnique counterAttackFromClashTechnique;
	private LWItemTechnique counterAttackFromDodgeTechnique;
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> parryOverrides;
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> counterAttackFromDodgeOverrides;

	private const string MainHandTechniquesUpgradeName = "MainHandTechniquesUpgrade";

	/// <summary>
	/// Use this for deserialization.
	/// </summary>
	public LWWeaponClass()
	{
	}

	public LWWeaponClass(LWWeaponClassPrototype proto)
	{
		prototype = proto;
		prototypeId = proto.id;
		techniques = InstantiateTechniques(proto.techniques);
		offHandTechniques = InstantiateTechniques(proto.offHandTechniques);
		numUnlockedTechniques = techniques.Count;
		upgraded = false;
		mainHandTechniquesUpgraded = false;
		InstantiateDefenseTechniques();
	}

	public void OnDeserialization(object sender)
	{
		prototype = Resources.Load(prototypeId) as LWWeaponClassPrototype;
		if (techniques == null)
			techniques = InstantiateTechniques(prototype.techniques);
		if (offHandTechniques == null)
			offHandTechniques = InstantiateTechniques(prototype.offHandTechniques);
		InstantiateDefenseTechniques();

		DeserializationQueue.Append(sender, techniques);
		DeserializationQueue.Append(sender, offHandTechniques);
		if (mainHandTechniquesUpgraded)
			DeserializationQueue.Append(sender, new Action(AddMainHandTechniquesUpgrade));
	}

	public List<LWItemTechnique> Techniques
	{
		get { return techniques; }
	}

	public List<LWItemTechnique> OffHandTechniques
	{
		get { return offHandTechniques; }
	}

	public LWItemTechnique DodgeTechnique
	{
		get { return dodgeTechnique; }
	}

	public LWItemTechnique CounterAttackFromClashTechnique
	{
		get { return counterAttackFromClashTechnique; }
	}

	public bool UseShieldLocator
	{
		get { return prototype.useShieldLocator; }
	}

	public LWItemTechnique ParryTechnique
	{
		get { return parryTechnique; }
	}

	public LWItemTechnique CounterAttackFromDodgeTechnique
	{
		get { return counterAttackFromDodgeTechnique; }
	}

	/// <summary>
	/// Parry techniques replacing the default one against attacks with given tag.
	/// </summary>
	public Dictionary<LWItemTechniqueTags, LWItemTechnique> ParryOverrides
	{
		get { return parryOverrides; }
	}

	/// <summary>
	/// Counter attacks replacing the default one after dodging attacks with given tag.
	/// </summary>
	public Dictionary<LWItemTechniqueTags, LWItemTechnique> CounterAttackFromDodgeOverrides
	{
		get { return counterAttackFromDodgeOverrides; }
	}

	public int NumUnlockedTechniques
	{
		get { return numUnlockedTechniques; }
		set { numUnlockedTechniques = Mathf.Clamp(value, 0, techniques.Count); }
	}

	/// <summary>
	/// Skill of the class: the skill gained on all its techniques.
	/// </summary>
	public int SkillPoints
	{
		get
		{
			int points = 0;
			foreach (LWItemTechnique technique in techniques)
				points += technique.SkillPoints;
			return points;
		}
	}

	public int MaxSkillPoints
	{
		get { return LWItemTechnique.MaxSkillPoints; }
	}

	/// <summary>
	/// The class is mastered when every technique is at its maximum skill.
	/// </summary>
	public bool Upgraded
	{
		get { return upgraded; }
	}

	/// <summary>
	/// Updates the mastery of the class from its techniques' skill.
	/// </summary>
	/// <returns><c>true</c> if the class has just been mastered.</returns>
	public bool UpdateSkillPoints()
	{
		if (upgraded || techniques.Count == 0)
			return false;
		foreach (LWItemTechnique technique in techniques)
		{
			if (technique.SkillPoints < LWItemTechnique.MaxSkillPoints)
				return false;
		}
		upgraded = true;
		return true;
	}

	/// <summary>
	/// Applies the main hand techniques upgrade of a mastered class to all its techniques.
	/// </summary>
	public void ApplyMainHandTechniquesUpgrade()
	{
		if (mainHandTechniquesUpgraded)
			return;
		mainHandTechniquesUpgraded = true;
		AddMainHandTechniquesUpgrade();
	}

	/// <summary>
	/// Replaces the technique at given index with a new instance of its prototype, keeping its skill.
	/// </summary>
	public void ReistantiateTechnique(int index)
	{
		LWItemTechnique old = techniques[index];
		LWItemTechnique technique = prototype.techniques[index].Instantiate();
		technique.SkillPoints = old.SkillPoints;
		if (old.Upgraded)
			technique.ApplyUpgrade();
		if (mainHandTechniquesUpgraded && prototype.mainHandTechniquesUpgrade != null)
			technique.ModifierManager.AddModifierSet(MainHandTechniquesUpgradeName, prototype.mainHandTechniquesUpgrade);
		techniques[index] = technique;
	}

	private void AddMainHandTechniquesUpgrade()
	{
		if (prototype.mainHandTechniquesUpgrade == null)
			return;
		foreach (LWItemTechnique technique in techniques)
			technique.ModifierManager.AddModifierSet(MainHandTechniquesUpgradeName, prototype.mainHandTechniquesUpgrade);
	}

	private void InstantiateDefenseTechniques()
	{
		dodgeTechnique = InstantiateTechnique(prototype.dodgeTechnique);
		parryTechnique = InstantiateTechnique(prototype.parryTechnique);
		counterAttackFromClashTechnique = InstantiateTechnique(prototype.counterAttackFromClashTechnique);
		counterAttackFromDodgeTechnique = InstantiateTechnique(prototype.counterAttackFromDodgeTechnique);
		parryOverrides = InstantiateOverrides(prototype.parryOverrides);
		counterAttackFromDodgeOverrides = InstantiateOverrides(prototype.counterAttackFromDodgeOverrides);
	}

	private static LWItemTechnique InstantiateTechnique(LWItemTechniquePrototype proto)
	{
		return proto != null ? proto.Instantiate() : null;
	}

	private static List<LWItemTechnique> InstantiateTechniques(List<LWItemTechniquePrototype> protos)
	{
		List<LWItemTechnique> ret = new List<LWItemTechnique>();
		if (protos != null)
		{
			foreach (LWItemTechniquePrototype proto in protos)
				ret.Add(proto.Instantiate());
		}
		return ret;
	}

	private static Dictionary<LWItemTechniqueTags, LWItemTechnique> InstantiateOverrides(List<LWTechniqueOverride> overrides)
	{
		Dictionary<LWItemTechniqueTags, LWItemTechnique> ret = new Dictionary<LWItemTechniqueTags, LWItemTechnique>();
		if (overrides != null)
		{
			foreach (LWTechniqueOverride ovrd in overrides)
				ret[ovrd.tag] = InstantiateTechnique(ovrd.technique);
		}
		return ret;
	}
}
