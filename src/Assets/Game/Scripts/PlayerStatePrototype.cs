using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The starting data of the player: stats, powers, equipment, Kai techniques,
/// combat techniques, QTE descriptors and modifier sets. PlayerState is built from it.
/// </summary>
public class PlayerStatePrototype : ScriptableObject
{
	[Serializable]
	public class BeltCooldownDesc
	{
		public ItemTag tag;
		public float cooldownTime;
	}

	// stats
	public float cooldownTime;
	public float dodgeProbability;
	public float woundedThreshold;

	// powers
	public LWConsumablePowerDesc health;
	public LWConsumablePowerDesc endurance;
	public LWConsumablePowerDesc kai;
	public float kaiRefillOnEnemyDeath;
	public float kaiRefillOnEnemyFinishing;
	public float enduranceBoostFactor;
	public float survivalRefillMultiplier;

	// equipment; the character creation choices give the stats, the main weapon and the Kai techniques
	public LWEquipmentDesc equipment;
	public CharacterCreationDescriptor characterCreation;
	// used when no character was created
	public DebugCharacterCreationChoices debugChoices;

	// weapon mastery
	public int skillIncrement;
	public int swordOfTheSunSkillIncrement;
	public float swordOfTheSunDamageMultiplier;
	// Sword of the Sun techniques usable at the start; the others are unlocked at the ends of chapters
	public int swordOfTheSunUnlockedTechniques;

	// combat techniques
	public LWItemTechniquePrototype introTechnique;
	public LWItemTechniquePrototype wakeUpTechnique;
	public LWItemTechniquePrototype wakeUpWoundedTechnique;
	public LWItemTechniquePrototype missTechnique;
	public LWItemTechniquePrototype deathTechnique;
	public LWItemTechniquePrototype heavyDeathTechnique;
	public LWItemTechniquePrototype heavyDamageTechnique;
	public LWItemTechniquePrototype idleToClashTechnique;
	public LWItemTechniquePrototype attackToClashTechnique;
	public LWItemTechniquePrototype getPushedTechnique;
	public LWItemTechniquePrototype backInPositionTechnique;
	public List<LWItemTechniquePrototype> damageTechniques;
	public List<LWItemTechniquePrototype> winTechniques;
	public List<LWTechniqueOverride> damageOverrides;

	// QTE descriptors, by LWDodgeDifficulty where an array
	public LWPrecisionSwipeQTEDescriptor[] dodgeQTEDescriptors;
	public LWPrecisionQTEDescriptor[] parryQTEDescriptors;
	public LWSwipeQTEDescriptor[] defenseQTEDescriptors;
	public LWChargeQTEDescriptor[] clashQTEDescriptors;
	public LWPrecisionQTEDescriptor counterAttackQTEDescriptor;
	public LWChargeQTEDescriptor finishingQTEDescriptor;

	// modifier sets of the special moves
	public LWModifierSet weaponDefenseModifierSet;
	public LWModifierSet cryDefenseModifierSet;
	public LWModifierSet mindBlastDefenseModifierSet;
	public LWModifierSet drainDefenseModifierSet;
	public LWModifierSet drainAttackModifierSet;
	public LWModifierSet strangleHoldModifierSet;
	public LWModifierSet impaleModifierSet;
	public LWModifierSet weaponSkillModifierSet;

	// buffs the player can get, belt cooldowns, fx
	public List<LWBuff> buffs;
	public List<BeltCooldownDesc> beltCooldowns;
	public List<GfxDescriptor> gfxDescs;

	// appearance
	public GameObject prefab;
	public string wolfPrefabPath;
	public AnimationClip idleAnimation;
	public List<AnimationClip> idleAnimations;
}
