/*
 * Asset listing a weapon class's main-hand and off-hand techniques, its dodge, parry and
 * counter-attack techniques, their overrides and a main-hand upgrade set.
 */
using System.Collections.Generic;
using UnityEngine;

public class LWWeaponClassPrototype : ScriptableObject
{
	public string id;
	public List<LWItemTechniquePrototype> techniques;
	public List<LWItemTechniquePrototype> offHandTechniques;
	public LWItemTechniquePrototype dodgeTechnique;
	public LWItemTechniquePrototype parryTechnique;
	public LWItemTechniquePrototype counterAttackFromClashTechnique;
	public LWItemTechniquePrototype counterAttackFromDodgeTechnique;
	public List<LWTechniqueOverride> parryOverrides;
	public List<LWTechniqueOverride> counterAttackFromDodgeOverrides;
	public LWModifierSet mainHandTechniquesUpgrade;
	public bool useShieldLocator;

	/// <summary>
	/// Each call builds a new runtime LWWeaponClass from this asset.
	/// </summary>
	public virtual LWWeaponClass Instantiate()
	{
		return new LWWeaponClass(this);
	}
}
