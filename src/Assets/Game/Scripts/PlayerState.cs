/*
 * Holds the player's saved progress and the combat data built from a PlayerStatePrototype asset,
 * which is loaded from Resources by prototypePath and never saved. A new character comes from the
 * public constructor: it turns the character creation choices into stats, the main weapon and Kai
 * techniques. A loaded one comes from OnDeserialization, which reloads the prototype and queues
 * InitRuntime after the objects it reads. InitRuntime rebuilds what is not saved: a fresh modifier
 * manager filled from the equipment, the power getters and the prototype's combat techniques.
 * Every "Mod" value runs a base value through that manager, and weapon class data is created
 * lazily per class id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// The player's data kept in the save game: stats, powers, equipment, weapon classes with their
/// techniques, Kai techniques and story items; plus the combat data taken from its prototype.
/// </summary>
[Serializable]
[DoNotSerializePublic]
public class PlayerState : IDeserializationCallback
{
	#region Serialized fields
	/// <summary>
	/// Resources path of the prototype; it is the only link to the prototype kept in the save.
	/// </summary>
	[SerializeThis] private string prototypePath;
	[SerializeThis] private float strength;
	[SerializeThis] private float dexterity;
	[SerializeThis] private float intelligence;
	[SerializeThis] private LWConsumablePower health;
	[SerializeThis] private LWConsumablePower endurance;
	[SerializeThis] private LWConsumablePower kaiPower;
	[SerializeThis] private LWEquipment equipment;
	/// <summary>
	/// Keyed by weapon class id, which is also the Resources path of the class prototype; entries
	/// are added on first lookup.
	/// </summary>
	[SerializeThis] private Dictionary<string, LWWeaponClass> weaponClasses;
	/// <summary>
	/// Only the creation choices for which the descriptor has a Kai technique.
	/// </summary>
	[SerializeThis] private List<StorySchema.Icon> kaiDisciplines;
	[SerializeThis] private LWItemTechnique[] kaiTechniques;
	/// <summary>
	/// Item name to count; HasStoryItem treats a count of zero or below as not owned.
	/// </summary>
	[SerializeThis] private Dictionary<string, int> storyItems;
	[SerializeThis] private bool lockedEquipment;
	#endregion

	#region Runtime fields
	/// <summary>
	/// Not serialized; reloaded from prototypePath on load.
	/// </summary>
	private PlayerStatePrototype prototype;
	/// <summary>
	/// Rebuilt by InitRuntime, so it holds only equipment modifier sets at that point.
	/// </summary>
	private LWModifierManager modifierManager;

	private LWItemTechnique introTechnique;
	private LWItemTechnique wakeUpTechnique;
	private LWItemTechnique wakeUpWoundedTechnique;
	private LWItemTechnique missTechnique;
	private LWItemTechnique deathTechnique;
	private LWItemTechnique heavyDeathTechnique;
	private LWItemTechnique heavyDamageTechnique;
	private LWItemTechnique idleToClashTechnique;
	private LWItemTechnique attackToClashTechnique;
	private LWItemTechnique getPushedTechnique;
	private LWItemTechnique backInPositionTechnique;
	private List<LWItemTechnique> damageTechniques;
	private List<LWItemTechnique> winTechniques;
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> damageOverrides;
	/// <summary>
	/// Round-robin cursor into damageTechniques, reset to 0 by InitRuntime.
	/// </summary>
	private int damageTechniqueIndex;

	private List<BuffId> initialBuffs;
	private List<LWBuff> activeBuffs;
	private List<LWBuff> activeDebuffs;
	private LWCombatBehaviour behaviour;
	private LWTacticalState tacticalTimeStartState;
	private IntroType introType;
	/// <summary>
	/// 2 normally, -1 while sunder armor is applied.
	/// </summary>
	private int armorDurabilityStep;
	#endregion

	#region Constructors
	/// <summary>
	/// Parameterless constructor used when the object is deserialized; fields are then filled by
	/// the serializer and OnDeserialization.
	/// </summary>
	private PlayerState()
	{
	}

	/// <summary>
	/// A new player from the prototype at the given resource path and the character creation choices:
	/// main stat, main weapon, then the Kai disciplines.
	/// </summary>
	public PlayerState(string path, List<StorySchema.Icon> characterCreationChoices)
	{
		prototypePath = path;
		prototype = Resources.Load(path, typeof(PlayerStatePrototype)) as PlayerStatePrototype;

		DebugCharacterCreationChoices debug = prototype.debugChoices;
		// A null choice list falls back to the prototype's debug choices, in this order: main
		// stat, main weapon, then four Kai abilities.
		List<StorySchema.Icon> choices = characterCreationChoices ?? new List<StorySchema.Icon> { debug.mainStat, debug.mainWeapon,
			debug.kaiAbility1, debug.kaiAbility2, debug.kaiAbility3, debug.kaiAbility4 };
		CharacterCreationDescriptor descriptor = prototype.characterCreation;

		CharacterCreationDescriptor.StatProfile profile = descriptor.GetStatProfile(choices);
		strength = profile.strength;
		dexterity = profile.dexterity;
		intelligence = profile.intelligence;

		LWWeaponPrototype mainWeapon = descriptor.GetMainWeapon(choices);
		kaiDisciplines = choices.FindAll(choice => descriptor.GetKaiTechnique(choice) != null);
		// Each chosen Kai technique prototype is instantiated into its own technique object.
		kaiTechniques = descriptor.GetKaiTechniques(choices).ConvertAll(technique => technique.Instantiate()).ToArray();

		equipment = new LWEquipment(prototype.equipment, mainWeapon);
		weaponClasses = new Dictionary<string, LWWeaponClass>();
		storyItems = new Dictionary<string, int>();
		lockedEquipment = false;

		health = new LWConsumablePower(prototype.health);
		endurance = new LWConsumablePower(prototype.endurance);
		kaiPower = new LWConsumablePower(prototype.kai);

		// InitRuntime must come before the three power values below, because the Mod maxima read
		// modifierManager, which is null until it runs.
		InitRuntime();
		// This is the first lookup of the Sword of the Sun's class, so it creates that class entry
		// in weaponClasses.
		SetNumUnlockedTechniques(equipment.SwordOfTheSun, prototype.swordOfTheSunUnlockedTechniques);

		// Powers start full at their modified maxima, so jewel and upgrade bonuses already count.
		health.Value = MaxHealthMod;
		endurance.Value = MaxEnduranceMod;
		kaiPower.Value = MaxKaiMod;
	}

	public void OnDeserialization(object sender)
	{
		prototype = Resources.Load(prototypePath, typeof(PlayerStatePrototype)) as PlayerStatePrototype;
		// Saves that lack these dictionaries get empty ones, so later lookups never see null.
		if (storyItems == null)
			storyItems = new Dictionary<string, int>();
		if (weaponClasses == null)
			weaponClasses = new Dictionary<string, LWWeaponClass>();

		DeserializationQueue.Append(sender, equipment);
		DeserializationQueue.Append(sender, weaponClasses.Values);
		DeserializationQueue.Append(sender, kaiTechniques);
		// InitRuntime is appended last, after the equipment, weapon classes and Kai techniques
		// whose data it reads.
		DeserializationQueue.Append(sender, new Action(InitRuntime));
	}

	/// <summary>
	/// Builds what is not saved: modifiers, power getters and the combat techniques of the prototype.
	/// </summary>
	private void InitRuntime()
	{
		// Replaces any earlier manager, so each call starts over from the current equipment's
		// modifier sets only.
		modifierManager = new LWModifierManager();
		ApplyEquipmentModifiers();

		// The getters are lambdas, so the powers read the current stats and modifiers each time
		// they are called, not a snapshot.
		health.GetMaxValue = () => MaxHealth;
		health.GetMaxValueMod = () => MaxHealthMod;
		health.GetRefillPointsMod = () => modifierManager.ApplyValueModifiersInStandardOrder(
			health.RefillPoints, LWTargetAttribute.HEALTH_REFILL_POINTS_PER_SECOND, true);
		health.GetRefillRateMod = () => modifierManager.ApplyValueModifiersInStandardOrder(
			health.RefillRate, LWTargetAttribute.HEALTH_REFILL_RATE, true);
		health.GetCapValue = () => CapHealth;

		endurance.GetMaxValue = () => MaxEndurance;
		endurance.GetMaxValueMod = () => MaxEnduranceMod;
		endurance.GetRefillPointsMod = () => modifierManager.ApplyValueModifiersInStandardOrder(
			endurance.RefillPoints, LWTargetAttribute.ENDURANCE_REFILL_POINTS_PER_SECOND, true);
		endurance.GetRefillRateMod = () => modifierManager.ApplyValueModifiersInStandardOrder(
			endurance.RefillRate, LWTargetAttribute.ENDURANCE_REFILL_RATE, true);
		endurance.GetCapValue = () => CapHealth;

		kaiPower.GetMaxValue = () => MaxKai;
		kaiPower.GetMaxValueMod = () => MaxKaiMod;
		kaiPower.GetRefillPointsMod = () => modifierManager.ApplyValueModifiersInStandardOrder(
			kaiPower.RefillPoints, LWTargetAttribute.KAI_REFILL_POINTS_PER_SECOND, true);
		kaiPower.GetRefillRateMod = () => modifierManager.ApplyValueModifiersInStandardOrder(
			kaiPower.RefillRate, LWTargetAttribute.KAI_REFILL_RATE, true);
		kaiPower.GetCapValue = () => CapHealth;

		// A technique left empty in the prototype becomes null here rather than throwing.
		introTechnique = InstantiateTechnique(prototype.introTechnique);
		wakeUpTechnique = InstantiateTechnique(prototype.wakeUpTechnique);
		wakeUpWoundedTechnique = InstantiateTechnique(prototype.wakeUpWoundedTechnique);
		missTechnique = InstantiateTechnique(prototype.missTechnique);
		deathTechnique = InstantiateTechnique(prototype.deathTechnique);
		heavyDeathTechnique = InstantiateTechnique(prototype.heavyDeathTechnique);
		heavyDamageTechnique = InstantiateTechnique(prototype.heavyDamageTechnique);
		idleToClashTechnique = InstantiateTechnique(prototype.idleToClashTechnique);
		attackToClashTechnique = InstantiateTechnique(prototype.attackToClashTechnique);
		getPushedTechnique = InstantiateTechnique(prototype.getPushedTechnique);
		backInPositionTechnique = InstantiateTechnique(prototype.backInPositionTechnique);

		damageTechniques = new List<LWItemTechnique>();
		foreach (LWItemTechniquePrototype techPrototype in prototype.damageTechniques)
			damageTechniques.Add(InstantiateTechnique(techPrototype));
		winTechniques = new List<LWItemTechnique>();
		foreach (LWItemTechniquePrototype techPrototype in prototype.winTechniques)
			winTechniques.Add(InstantiateTechnique(techPrototype));
		damageOverrides = new Dictionary<LWItemTechniqueTags, LWItemTechnique>();
		foreach (LWTechniqueOverride ovrd in prototype.damageOverrides)
			damageOverrides.Add(ovrd.tag, InstantiateTechnique(ovrd.technique));
		damageTechniqueIndex = 0;

		initialBuffs = new List<BuffId>();
		activeBuffs = new List<LWBuff>();
		activeDebuffs = new List<LWBuff>();
		behaviour = null;
		tacticalTimeStartState = LWTacticalState.COOLDOWN;
		introType = IntroType.NORMAL;
		armorDurabilityStep = 2;
	}

	private static LWItemTechnique InstantiateTechnique(LWItemTechniquePrototype techPrototype)
	{
		return techPrototype != null ? techPrototype.Instantiate() : null;
	}

	/// <summary>
	/// Puts the modifier sets of the worn jewels and of the equipped weapons' upgrades on the player.
	/// </summary>
	private void ApplyEquipmentModifiers()
	{
		// The necklace and each ring count only when they are LWJewel; their sets are registered
		// under the item's name.
		LWJewel necklace = equipment.Necklace as LWJewel;
		if (necklace != null)
			modifierManager.AddModifierSet(necklace.Name, necklace.ModifierSet);
		for (int i = 0; i < equipment.RingCount; ++i)
		{
			LWJewel ring = equipment.GetRing(i) as LWJewel;
			if (ring != null)
				modifierManager.AddModifierSet(ring.Name, ring.ModifierSet);
		}
		foreach (LWWeapon weapon in new LWWeapon[] { equipment.MainWeapon, equipment.SecondaryWeapon, equipment.RangedWeapon })
		{
			// A weapon adds its set only when the weapon, its current upgrade and that upgrade's
			// player set are all non-null.
			if (weapon != null && weapon.GetCurrentItemUpgrade() != null && weapon.GetCurrentItemUpgrade().playerUpgradeSet != null)
				modifierManager.AddModifierSet(weapon.Name, weapon.GetCurrentItemUpgrade().playerUpgradeSet);
		}
	}
	#endregion

	#region Stats
	public float Strength
	{
		get { return strength; }
		set { strength = value; }
	}

	public float StrengthMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(Strength, LWTargetAttribute.STRENGTH, true); }
	}

	public float Dexterity
	{
		get { return dexterity; }
		set { dexterity = value; }
	}

	public float DexterityMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(Dexterity, LWTargetAttribute.DEXTERITY, true); }
	}

	public float Intelligence
	{
		get { return intelligence; }
		set { intelligence = value; }
	}

	public float IntelligenceMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(Intelligence, LWTargetAttribute.INTELLIGENCE, true); }
	}

	public float DodgeProbabilityMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(prototype.dodgeProbability, LWTargetAttribute.DODGE_PROBABILITY, true); }
	}

	public float CriticProbabilityMod
	{
		// Base crit chance is 0.5% per dexterity point: a DexterityMod of 20 gives 0.1 before the
		// crit modifiers.
		get { return modifierManager.ApplyValueModifiersInStandardOrder(DexterityMod * 0.005f, LWTargetAttribute.CRITIC_PROBABILITY, true); }
	}

	public float ArmorMod
	{
		// Armor starts at a fifth of StrengthMod: 50 strength gives 10.
		get { return modifierManager.ApplyValueModifiersInStandardOrder(StrengthMod * 0.2f, LWTargetAttribute.ARMOR, true); }
	}

	public float ArmorModAmount
	{
		// Armor as a damage fraction, one percent per point and capped at 1: 30 armor gives 0.3,
		// while 150 gives 1.0.
		get { return Mathf.Min(ArmorMod * 0.01f, 1.0f); }
	}

	public float DamageMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(StrengthMod * 10.0f, LWTargetAttribute.DAMAGE, true); }
	}

	public float MindBlastDamageMod
	{
		// Not passed through the modifier manager, unlike the other damage values.
		get { return IntelligenceMod * 35.0f; }
	}

	public float MaxHealth
	{
		// Base value from raw strength with no modifiers: strength 10 gives 2000.
		get { return Strength * 200.0f; }
	}

	public float MaxHealthMod
	{
		// Capped by CapHealth after modifiers: a StrengthMod of 60 gives 12000, which is cut to
		// 10000 with the default cap.
		get { return Mathf.Min(modifierManager.ApplyValueModifiersInStandardOrder(StrengthMod * 200.0f, LWTargetAttribute.HEALTH_MAX, true), CapHealth); }
	}

	public float MaxEndurance
	{
		get { return Dexterity * 150.0f; }
	}

	public float MaxEnduranceMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(DexterityMod * 150.0f, LWTargetAttribute.ENDURANCE_MAX, true); }
	}

	public float MaxKai
	{
		get { return Intelligence * 100.0f; }
	}

	public float MaxKaiMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(IntelligenceMod * 100.0f, LWTargetAttribute.KAI_MAX, true); }
	}

	/// <summary>
	/// The highest health the bars show.
	/// </summary>
	public float CapHealth
	{
		// Read from settings on every call, with 10000 when the setting is missing.
		get { return LWApplication.GetInstance().Settings.GetFloat("Combat/GUI/HealthBarCap", 10000.0f); }
	}

	public float CountdownTimeMod
	{
		get
		{
			// Half the modified intelligence, then clamped to 0..16: an IntelligenceMod of 40
			// gives 20 before modifiers, which is clamped to 16.
			return Mathf.Clamp(modifierManager.ApplyValueModifiersInStandardOrder(IntelligenceMod * 0.5f, LWTargetAttribute.COUNTDOWN_TIME, true), 0.0f, 16.0f);
		}
	}

	public float CooldownTimeMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(prototype.cooldownTime, LWTargetAttribute.COOLDOWN_TIME, true); }
	}

	public float SwordOfTheSunDamageMultiplierMod
	{
		get { return modifierManager.ApplyValueModifiersInStandardOrder(prototype.swordOfTheSunDamageMultiplier, LWTargetAttribute.TECHNIQUE_DAMAGE_MULTIPLIER, true); }
	}

	public float KaiRefillOnEnemyDeath
	{
		get { return prototype.kaiRefillOnEnemyDeath; }
	}

	public float KaiRefillOnEnemyFinishing
	{
		get { return prototype.kaiRefillOnEnemyFinishing; }
	}

	public float EnduranceBoostFactor
	{
		get { return prototype.enduranceBoostFactor; }
	}

	public float SurvivalRefillMultiplier
	{
		get { return prototype.survivalRefillMultiplier; }
	}

	public int SkillIncrement
	{
		get { return prototype.skillIncrement; }
	}

	public int SwordOfTheSunSkillIncrement
	{
		get { return prototype.swordOfTheSunSkillIncrement; }
	}

	public bool IsWounded()
	{
		// Compares the current amount, not a fraction of the maximum, with the prototype's
		// threshold.
		return health.Amount < prototype.woundedThreshold;
	}

	public void ApplySunderArmor()
	{
		// 2 is the normal value, which RemoveSunderArmor puts back.
		armorDurabilityStep = -1;
	}

	public void RemoveSunderArmor()
	{
		armorDurabilityStep = 2;
	}
	#endregion

	#region Powers, equipment, story items
	public LWConsumablePower Health
	{
		get { return health; }
	}

	public LWConsumablePower Endurance
	{
		get { return endurance; }
	}

	public LWConsumablePower KaiPower
	{
		get { return kaiPower; }
	}

	public LWModifierManager ModifierManager
	{
		get { return modifierManager; }
	}

	public LWEquipment Equipment
	{
		get { return equipment; }
	}

	/// <summary>
	/// Whether the story has taken the equipment away (it can not be changed).
	/// </summary>
	public bool LockedEquipment
	{
		get { return lockedEquipment; }
		set { lockedEquipment = value; }
	}

	public Dictionary<string, int> StoryItems
	{
		get { return storyItems; }
		set { storyItems = value; }
	}

	public bool HasStoryItem(string item)
	{
		int count;
		return storyItems.TryGetValue(item, out count) && count > 0;
	}

	public float GetBeltCooldownTime(ItemTag tag)
	{
		// The first entry with a matching tag wins; a tag with no entry gets 0, which the
		// modifiers never see.
		foreach (PlayerStatePrototype.BeltCooldownDesc desc in prototype.beltCooldowns)
		{
			if (desc.tag == tag)
				return modifierManager.ApplyValueModifiersInStandardOrder(desc.cooldownTime, LWTargetAttribute.COOLDOWN_TIME, true);
		}
		return 0f;
	}
	#endregion

	#region Weapon classes and techniques
	/// <summary>
	/// The weapon class of the given id (its resource path), created on first use.
	/// </summary>
	public LWWeaponClass GetWeaponClass(string weaponClassId)
	{
		LWWeaponClass weaponClass;
		// The id is used both as the dictionary key and as the Resources path of the class
		// prototype.
		if (!weaponClasses.TryGetValue(weaponClassId, out weaponClass))
		{
			LWWeaponClassPrototype classPrototype = Resources.Load(weaponClassId, typeof(LWWeaponClassPrototype)) as LWWeaponClassPrototype;
			weaponClass = classPrototype.Instantiate();
			weaponClasses.Add(weaponClassId, weaponClass);
		}
		return weaponClass;
	}

	private LWWeaponClass GetWeaponClass(LWWeapon weapon)
	{
		return GetWeaponClass(weapon.WeaponClassId);
	}

	public List<LWItemTechnique> GetTechniques(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).Techniques;
	}

	public List<LWItemTechnique> GetOffHandTechniques(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).OffHandTechniques;
	}

	// The weapon's techniques, its off-hand ones included.
	public int GetNumTechniques(LWWeapon weapon)
	{
		return GetTechniques(weapon).Count + GetOffHandTechniques(weapon).Count;
	}

	public int GetNumUnlockedTechniques(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).NumUnlockedTechniques;
	}

	public void SetNumUnlockedTechniques(LWWeapon weapon, int numUnlockedTechniques)
	{
		GetWeaponClass(weapon).NumUnlockedTechniques = numUnlockedTechniques;
	}

	public bool HasTechnique(LWWeapon weapon, LWItemTechnique technique)
	{
		int index = GetTechniqueIndex(weapon, technique);
		// Only the main-hand list is searched; with 3 unlocked techniques, indices 0 to 2 count as
		// owned and a technique not in the list gives -1 and false.
		return index >= 0 && index < GetNumUnlockedTechniques(weapon);
	}

	public int GetTechniqueIndex(LWWeapon weapon, LWItemTechnique technique)
	{
		return GetTechniques(weapon).IndexOf(technique);
	}

	public int GetSkillPoints(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).SkillPoints;
	}

	public int GetMaxSkillPoints(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).MaxSkillPoints;
	}

	/// <summary>
	/// Counts the skill points of the weapon class after a hit; true if the weapon got its mastery upgrade now.
	/// </summary>
	public bool UpdateSkillPoints(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).UpdateSkillPoints();
	}

	public bool Upgraded(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).Upgraded;
	}

	public void ApplyMainHandTechniquesUpgrade(LWWeapon weapon)
	{
		GetWeaponClass(weapon).ApplyMainHandTechniquesUpgrade();
	}

	public bool UseShieldLocator(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).UseShieldLocator;
	}

	public LWItemTechnique GetDodgeTechnique(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).DodgeTechnique;
	}

	public LWItemTechnique GetParryTechnique(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).ParryTechnique;
	}

	public LWItemTechnique GetParryTechnique(LWWeapon weapon, LWItemTechnique attackingTechnique)
	{
		// Uses an override for the attacker's tags when one exists, else the weapon's default
		// parry.
		return GetOverride(GetParryOverrides(weapon), attackingTechnique) ?? GetParryTechnique(weapon);
	}

	public LWItemTechnique GetCounterAttackFromClashTechnique(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).CounterAttackFromClashTechnique;
	}

	public LWItemTechnique GetCounterAttackFromDodgeTechnique(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).CounterAttackFromDodgeTechnique;
	}

	public LWItemTechnique GetCounterAttackFromDodgeTechnique(LWWeapon weapon, LWItemTechnique attackingTechnique)
	{
		return GetOverride(GetCounterAttackFromDodgeOverrides(weapon), attackingTechnique) ?? GetCounterAttackFromDodgeTechnique(weapon);
	}

	public Dictionary<LWItemTechniqueTags, LWItemTechnique> GetParryOverrides(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).ParryOverrides;
	}

	public Dictionary<LWItemTechniqueTags, LWItemTechnique> GetCounterAttackFromDodgeOverrides(LWWeapon weapon)
	{
		return GetWeaponClass(weapon).CounterAttackFromDodgeOverrides;
	}

	// NOTE: attacking technique == null implies telekinesis
	private static LWItemTechnique GetOverride(Dictionary<LWItemTechniqueTags, LWItemTechnique> overrides, LWItemTechnique attackingTechnique)
	{
		// Goes through the attacker's tags in order and returns the first one mapped to a non-null
		// technique; a null attacker or no match returns null, so callers fall back to their
		// default.
		LWItemTechnique tech = null;
		if (attackingTechnique != null)
		{
			foreach (LWItemTechniqueTags tag in attackingTechnique.Tags)
			{
				if (overrides.TryGetValue(tag, out tech) && tech != null)
					break;
			}
		}
		return tech;
	}

	public LWItemTechnique[] KaiTechniques
	{
		get { return kaiTechniques; }
	}

	public bool HasKaiTechnique(LWItemTechniqueTags tag)
	{
		foreach (LWItemTechnique technique in kaiTechniques)
		{
			// True if any Kai technique carries the tag; an empty array gives false.
			if (technique.HasTag(tag))
				return true;
		}
		return false;
	}

	public bool HasKaiTechnique(StorySchema.Icon discipline)
	{
		return kaiDisciplines.Contains(discipline);
	}
	#endregion

	#region Combat techniques
	public LWItemTechnique IntroTechnique { get { return introTechnique; } }
	public LWItemTechnique WakeUpTechnique { get { return wakeUpTechnique; } }
	public LWItemTechnique WakeUpWoundedTechnique { get { return wakeUpWoundedTechnique; } }
	public LWItemTechnique MissTechnique { get { return missTechnique; } }
	public LWItemTechnique DeathTechnique { get { return deathTechnique; } }
	public LWItemTechnique HeavyDeathTechnique { get { return heavyDeathTechnique; } }
	public LWItemTechnique HeavyDamageTechnique { get { return heavyDamageTechnique; } }
	public LWItemTechnique IdleToClashTechnique { get { return idleToClashTechnique; } }
	public LWItemTechnique AttackToClashTechnique { get { return attackToClashTechnique; } }
	public LWItemTechnique GetPushedTechnique { get { return getPushedTechnique; } }
	public LWItemTechnique BackInPositionTechnique { get { return backInPositionTechnique; } }
	public List<LWItemTechnique> DamageTechniques { get { return damageTechniques; } }
	public List<LWItemTechnique> WinTechniques { get { return winTechniques; } }
	public Dictionary<LWItemTechniqueTags, LWItemTechnique> DamageOverrides { get { return damageOverrides; } }

	/// <summary>
	/// The damage technique answering the attack: an override for one of its tags, else the next damage technique in turn.
	/// </summary>
	public LWItemTechnique GetDamageTechnique(LWItemTechnique attackingTechnique)
	{
		// When an override is found it is returned and the rotation does not advance.
		LWItemTechnique tech = GetOverride(damageOverrides, attackingTechnique);
		if (tech == null)
		{
			// Cycles through the list: with 3 damage techniques the picks are 0, 1, 2, 0, and so
			// on. An empty list throws when no override matches.
			tech = damageTechniques[damageTechniqueIndex];
			damageTechniqueIndex = (damageTechniqueIndex + 1) % damageTechniques.Count;
		}
		return tech;
	}

	public AnimationClip IdleAnimation
	{
		get
		{
			// A combat behaviour's own idle clip replaces the prototype's, but only when one is
			// set.
			if (behaviour != null && behaviour.idleAnimation != null)
				return behaviour.idleAnimation;
			return prototype.idleAnimation;
		}
	}

	public AnimationClip StandardIdleAnimation
	{
		get { return prototype.idleAnimation; }
	}

	public List<AnimationClip> IdleAnimations
	{
		get { return prototype.idleAnimations; }
	}

	public List<GfxDescriptor> GfxDescs
	{
		get { return prototype.gfxDescs; }
	}

	public GameObject Prefab
	{
		get { return prototype.prefab; }
	}

	public string WolfPrefabPath
	{
		get { return prototype.wolfPrefabPath; }
	}
	#endregion

	#region QTE descriptors
	public LWPrecisionSwipeQTEDescriptor GetDodgeQTEDescriptor(LWDodgeDifficulty difficulty)
	{
		// The difficulty's enum value is the array index, so each prototype array must follow the
		// enum's order.
		return prototype.dodgeQTEDescriptors[(int)difficulty];
	}

	public LWPrecisionQTEDescriptor GetParryQTEDescriptor(LWDodgeDifficulty difficulty)
	{
		return prototype.parryQTEDescriptors[(int)difficulty];
	}

	public LWSwipeQTEDescriptor GetDefenseQTEDescriptor(LWDodgeDifficulty difficulty)
	{
		return prototype.defenseQTEDescriptors[(int)difficulty];
	}

	public LWChargeQTEDescriptor GetClashQTEDescriptor(LWDodgeDifficulty difficulty)
	{
		return prototype.clashQTEDescriptors[(int)difficulty];
	}

	public LWPrecisionQTEDescriptor CounterAttackQTEDescriptor
	{
		get { return prototype.counterAttackQTEDescriptor; }
	}

	public LWChargeQTEDescriptor FinishingQTEDescriptor
	{
		get { return prototype.finishingQTEDescriptor; }
	}
	#endregion

	#region Buffs and modifier sets
	public List<LWBuff> Buffs
	{
		get { return prototype.buffs; }
	}

	public LWBuff GetBuff(BuffId id)
	{
		// Looks in the prototype's buff list, not in the active buffs; returns the first buff with
		// that id, or null.
		foreach (LWBuff buff in prototype.buffs)
		{
			if (buff.id == id)
				return buff;
		}
		return null;
	}

	/// <summary>
	/// Buffs to set at the start of the next combat.
	/// </summary>
	public List<BuffId> InitialBuffs
	{
		get { return initialBuffs; }
	}

	public List<LWBuff> ActiveBuffs
	{
		get { return activeBuffs; }
	}

	public List<LWBuff> ActiveDebuffs
	{
		get { return activeDebuffs; }
	}

	public LWCombatBehaviour Behaviour
	{
		get { return behaviour; }
		set { behaviour = value; }
	}

	public LWModifierSet WeaponDefenseModifierSet { get { return prototype.weaponDefenseModifierSet; } }
	public LWModifierSet CryDefenseModifierSet { get { return prototype.cryDefenseModifierSet; } }
	public LWModifierSet MindBlastDefenseModifierSet { get { return prototype.mindBlastDefenseModifierSet; } }
	public LWModifierSet DrainDefenseModifierSet { get { return prototype.drainDefenseModifierSet; } }
	public LWModifierSet DrainAttackModifierSet { get { return prototype.drainAttackModifierSet; } }
	public LWModifierSet StrangleHoldModifierSet { get { return prototype.strangleHoldModifierSet; } }
	public LWModifierSet ImpaleModifierSet { get { return prototype.impaleModifierSet; } }
	public LWModifierSet WeaponSkillModifierSet { get { return prototype.weaponSkillModifierSet; } }
	#endregion

	#region Combat setup
	public LWTacticalState TacticalTimeStartState
	{
		get { return tacticalTimeStartState; }
		set { tacticalTimeStartState = value; }
	}

	public IntroType IntroType
	{
		get { return introType; }
		set { introType = value; }
	}

	public void InitTacticalTime(LWTacticalTime tacticalTime)
	{
		tacticalTime.state = tacticalTimeStartState;
		// The plain getters give unmodified values (prototype cooldown, raw intelligence times
		// 0.5), while the Mod getters go through the modifiers. All are lambdas, so they are read
		// live. Init runs only after they are set.
		tacticalTime.GetCooldownTime = () => prototype.cooldownTime;
		tacticalTime.GetCooldownTimeMod = () => CooldownTimeMod;
		tacticalTime.GetCountdownTime = () => Intelligence * 0.5f;
		tacticalTime.GetCountdownTimeMod = () => CountdownTimeMod;
		tacticalTime.Init();
	}
	#endregion

	#region Texts
	/// <summary>
	/// Replaces the {Name} placeholders of a description with the values of a technique.
	/// </summary>
	public string FormatStatsString(string text, LWItemTechnique technique)
	{
		// Every value is rounded to a whole number: a StrengthMod of 12.6 fills {Strength} with
		// 13. Braces are part of each key, so {Damage} does not touch {DamageMultiplier}.
		text = ReplaceStat(text, "Strength", StrengthMod);
		text = ReplaceStat(text, "Dexterity", DexterityMod);
		text = ReplaceStat(text, "Intelligence", IntelligenceMod);
		text = ReplaceStat(text, "Damage", technique.DamageMultiplierMod * DamageMod);
		text = ReplaceStat(text, "DamageMultiplier", technique.DamageMultiplierMod);
		text = ReplaceStat(text, "EnduranceCost", technique.EnduranceMod);
		text = ReplaceStat(text, "KaiCost", technique.KaiMod);
		text = ReplaceStat(text, "CooldownDuration", technique.CooldownTimeMod);
		return text;
	}

	/// <summary>
	/// Replaces the {Name} placeholders of a description with the values of an item and of its belt action.
	/// </summary>
	public string FormatStatsString(string text, LWItem item)
	{
		if (item.BeltAction != null)
			text = FormatStatsString(text, item.BeltAction);
		text = ReplaceStat(text, "CooldownDuration", GetBeltCooldownTime(item.MainTag));
		return text;
	}

	/// <summary>
	/// Replaces the {Name} placeholders of a description with the duration and the modifier values of a buff.
	/// </summary>
	public string FormatStatsString(string text, LWBuff buff)
	{
		text = ReplaceStat(text, "Duration", buff.time);
		foreach (LWValueModifier modifier in buff.modifiers)
		{
			// Multiply modifiers are shown as percent changes without a sign: 1.25 gives 25 and
			// 0.8 gives 20. The placeholder is the target attribute's enum name.
			float value = modifier.blendMode == LWBlendMode.MULTIPLY ? (modifier.value - 1f) * 100f : modifier.value;
			text = ReplaceStat(text, modifier.targetAttribute.ToString(), Mathf.Abs(value));
		}
		return text;
	}

	private static string ReplaceStat(string text, string key, float value)
	{
		return text.Replace("{" + key + "}", Mathf.RoundToInt(value).ToString());
	}

	/// <summary>
	/// Key/value pairs describing the player for analytics.
	/// </summary>
	public string[] FlurryStats()
	{
		// Alternates key and value, and uses raw stats rather than the modified ones.
		List<string> stats = new List<string>();
		stats.Add("strength");
		stats.Add(Mathf.RoundToInt(strength).ToString());
		stats.Add("dexterity");
		stats.Add(Mathf.RoundToInt(dexterity).ToString());
		stats.Add("intelligence");
		stats.Add(Mathf.RoundToInt(intelligence).ToString());
		stats.Add("mainweapon");
		// An empty value when there is no main weapon.
		stats.Add(equipment.MainWeapon != null ? equipment.MainWeapon.MainTag.ToString() : string.Empty);
		stats.Add("kai");
		// Disciplines are joined by spaces, each with "Kai" removed from its name.
		stats.Add(string.Join(" ", kaiDisciplines.ConvertAll(d => d.ToString().Replace("Kai", string.Empty)).ToArray()));
		return stats.ToArray();
	}
	#endregion
}
