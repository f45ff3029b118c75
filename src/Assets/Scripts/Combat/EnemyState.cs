/*
 * Holds the live combat state of one enemy, built from an EnemyStatePrototype: its own copies of
 * every combat technique, tag-keyed technique overrides, three consumable pools (health,
 * endurance, kai) and a modifier manager. Most plain attributes read through to the prototype,
 * while each "Mod" variant runs the base value through modifierManager for its target attribute.
 * The consumable pools and the tactical timer do not store limits; they get getter delegates bound
 * to this object, so they see modifiers when they call them. The technique getters turn an
 * attacker's technique tags into the reaction technique to play, and a null attacker means
 * telekinesis.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyState {
	#region Private fields
	/// <summary>
	/// Enemy special techniques.
	/// </summary>
	private List<LWEnemySpecialTechnique> specialTechniques;
	
	/// <summary>
	/// The spawn special technique.
	/// </summary>
	private LWItemTechnique spawnTechnique;

	/// <summary>
	/// The miss technique.
	/// </summary>
	private LWItemTechnique missTechnique;
	
	/// <summary>
	/// Enemy push technique.
	/// </summary>
	private LWItemTechnique getPushedTechnique;
	
	/// <summary>
	/// Enemy push technique for strangle hold.
	/// </summary>
	private LWItemTechnique strangleHoldGetPushedTechnique;
	
	/// <summary>
	/// Enemy IdleToClash technique.
	/// </summary>
	private LWItemTechnique idleToClashTechnique;
	
	/// <summary>
	/// Enemy AttackToClash technique.
	/// </summary>
	private LWItemTechnique attackToClashTechnique;
	
	/// <summary>
	/// Enemy Dodge technique.
	/// </summary>
	private LWItemTechnique dodgeTechnique;
	
	/// <summary>
	/// Enemy Parry technique.
	/// </summary>
	private LWItemTechnique parryTechnique;
	
	/// <summary>
	/// Enemy CounterAttackFromClash technique.
	/// </summary>
	private LWItemTechnique counterAttackFromClashTechnique;
	
	/// <summary>
	/// Enemy CounterAttackFromDodge technique.
	/// </summary>
	private LWItemTechnique counterAttackFromDodgeTechnique;
	
	/// <summary>
	/// Enemy BackInPosition technique.
	/// </summary>
	private LWItemTechnique backInPositionTechnique;
	
	/// <summary>
	/// Enemy DefenseTechnique technique.
	/// </summary>
	private LWItemTechnique defenseTechnique;
	
	/// <summary>
	/// Enemy MindShield technique.
	/// </summary>
	private LWItemTechnique mindShieldTechnique;
	
	/// <summary>
	/// Finishing death technique.
	/// </summary>
	private LWItemTechnique finishingDeathTechnique;
	
	/// <summary>
	/// The damage techniques.
	/// </summary>
	private List<LWItemTechnique> damageTechniques;
	/// <summary>
	/// The telekinesis damage technique.
	/// </summary>
	private LWItemTechnique telekinesisDamageTechnique;
	/// <summary>
	/// The telekinesis touch technique.
	/// </summary>
	private LWItemTechnique telekinesisTouchTechnique;
	/// <summary>
	/// The death technique.
	/// </summary>
	private LWItemTechnique deathTechnique;
	
	/// <summary>
	/// The telekinesis death technique.
	/// </summary>
	private LWItemTechnique telekinesisDeathTechnique;
	
	
	/// <summary>
	/// Per-tag reaction overrides built in the constructor. A tag can map to a null technique,
	/// which the lookup loops treat the same as a missing tag.
	/// </summary>
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> damageOverrides;
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> heavyDamageOverrides;
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> deathOverrides;
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> missOverrides;
	/// <summary>
	/// Unlike the other four maps, this one has no attacker-driven fallback; only
	/// GetOverrideTechnique reads it, by a single tag.
	/// </summary>
	private Dictionary<LWItemTechniqueTags, LWItemTechnique> techniqueOverrides;
	
	private LWItemTechnique heavyDamage;
	private LWItemTechnique telekinesisHeavyDamage;
	
	
	/// <summary>
	/// The endurance.
	/// </summary>
	private LWConsumablePower endurance;
	
	/// <summary>
	/// The health.
	/// </summary>
	private LWConsumablePower health;
	
	/// <summary>
	/// The kai.
	/// </summary>
	private LWConsumablePower kai;

	/// <summary>
	/// The modifier manager.
	/// </summary>
	private LWModifierManager modifierManager;
	
	/// <summary>
	/// Buff lists start empty; this class only creates them and hands them out through the
	/// ActiveBuffs and ActiveDebuffs properties.
	/// </summary>
	private List<LWBuff> activeDebuffs;
	private List<LWBuff> activeBuffs;
	
	/// <summary>
	/// Optional behaviour set from outside; when it is non-null, it takes over the heal and defense
	/// curves and the wait animations, and can take over the idle animation.
	/// </summary>
	private LWCombatBehaviour behaviour;

	/// <summary>
	/// Armor state flag with two known values: 2 is the normal state and -1 is set by
	/// ApplySunderArmor; GetDurabilityFactor maps them to a factor.
	/// </summary>
	private int armorDurabilityStep;

	/// <summary>
	/// Source of every base attribute; the constructor copies techniques out of it, but stats keep
	/// reading it on each access.
	/// </summary>
	private EnemyStatePrototype prototype;

	#endregion
	#region Constructor
	/// <summary>
	/// Builds per-instance state in dependency order: techniques first, then the pools, then the
	/// delegate wiring, and only then the starting pool values, because those values come from the
	/// Max getters.
	/// </summary>
	public EnemyState(EnemyStatePrototype proto) {
		prototype = proto;
		specialTechniques = new List<LWEnemySpecialTechnique>();
		// Special techniques with a null technique are logged and skipped, so entry i of
		// specialTechniques need not match entry i of the prototype's list.
		for(int i = 0; i < prototype.SpecialTechniques.Count; i++) {
			LWEnemySpecialTechniquePrototype specialTechPrototype = prototype.SpecialTechniques[i];
			if (specialTechPrototype.technique == null) {
				Log.LogWarning("{0}.specialTechniques[{1:D}] is null", prototype.name, i);
			}
			else {
				LWEnemySpecialTechnique tech = new LWEnemySpecialTechnique();
				tech.technique = specialTechPrototype.technique.Instantiate();
				tech.count = specialTechPrototype.count;
				tech.selectable = specialTechPrototype.selectable;
				tech.conditionHandler = specialTechPrototype.conditionHandler;
				specialTechniques.Add(tech);
			}
		}

		// With an ambush intro the ambush spawn technique is tried first; if it is missing, or
		// there is no ambush intro, the check below falls back to the standard spawn technique,
		// which may also be null.
		if (prototype.ambushIntro) {
			spawnTechnique = prototype.SpawnAmbushTechnique!=null ? prototype.SpawnAmbushTechnique.Instantiate() : null;
		}
		if (spawnTechnique == null) {
			spawnTechnique = prototype.SpawnTechnique!=null ? prototype.SpawnTechnique.Instantiate() : null;
		}
		missTechnique = prototype.MissTechnique!=null ? prototype.MissTechnique.Instantiate() : null;
		getPushedTechnique = prototype.GetPushedTechnique!=null ? prototype.GetPushedTechnique.Instantiate() : null;
		strangleHoldGetPushedTechnique = prototype.StrangleHoldGetPushedTechnique!=null ? prototype.StrangleHoldGetPushedTechnique.Instantiate() : null;
		idleToClashTechnique = prototype.IdleToClashTechnique!=null ? prototype.IdleToClashTechnique.Instantiate() : null;
		attackToClashTechnique = prototype.AttackToClashTechnique!=null ? prototype.AttackToClashTechnique.Instantiate() : null;
		dodgeTechnique = prototype.DodgeTechnique!=null ? prototype.DodgeTechnique.Instantiate() : null;
		parryTechnique = prototype.ParryTechnique!=null ? prototype.ParryTechnique.Instantiate() : null;
		counterAttackFromClashTechnique = prototype.CounterAttackFromClashTechnique!=null ? prototype.CounterAttackFromClashTechnique.Instantiate() : null;
		counterAttackFromDodgeTechnique = prototype.CounterAttackFromDodgeTechnique!=null ? prototype.CounterAttackFromDodgeTechnique.Instantiate() : null;
		backInPositionTechnique = prototype.BackInPositionTechnique!=null ? prototype.BackInPositionTechnique.Instantiate() : null;
		defenseTechnique = prototype.DefenseTechnique!=null ? prototype.DefenseTechnique.Instantiate() : null;
		mindShieldTechnique = prototype.MindShieldTechnique!=null ? prototype.MindShieldTechnique.Instantiate() : null;
		finishingDeathTechnique = prototype.FinishingDeathTechnique!=null ? prototype.FinishingDeathTechnique.Instantiate() : null;
		// Null prototypes still add a null entry, so the list keeps the prototype's length and
		// order for the round-robin DamageTechnique getter.
		damageTechniques = new List<LWItemTechnique>();
		foreach(LWItemTechniquePrototype techPrototype in prototype.DamageTechniques) {
			LWItemTechnique tech = techPrototype!=null ? techPrototype.Instantiate() : null;
			damageTechniques.Add(tech);
		}
		telekinesisDamageTechnique = prototype.TelekinesisDamageTechnique!=null ? prototype.TelekinesisDamageTechnique.Instantiate() : null;
		telekinesisTouchTechnique = prototype.TelekinesisTouchTechnique!=null ? prototype.TelekinesisTouchTechnique.Instantiate() : null;
		deathTechnique = prototype.DeathTechnique!=null ? prototype.DeathTechnique.Instantiate() : null;
		telekinesisDeathTechnique = prototype.TelekinesisDeathTechnique!=null ? prototype.TelekinesisDeathTechnique.Instantiate() : null;

		heavyDamage = prototype.HeavyDamage!=null ? prototype.HeavyDamage.Instantiate() : null;
		telekinesisHeavyDamage = prototype.TelekinesisHeavyDamage!=null ? prototype.TelekinesisHeavyDamage.Instantiate() : null;

		// Dictionary.Add throws on a repeated key, so each tag may appear at most once in each
		// prototype override list.
		damageOverrides = new Dictionary<LWItemTechniqueTags, LWItemTechnique>();
		foreach(LWTechniqueOverride ovrd in prototype.DamageOverrides) {
			LWItemTechnique tech = ovrd.technique!=null ? ovrd.technique.Instantiate() : null;
			damageOverrides.Add(ovrd.tag, tech);
		}
		heavyDamageOverrides = new Dictionary<LWItemTechniqueTags, LWItemTechnique>();
		foreach(LWTechniqueOverride ovrd in prototype.HeavyDamageOverrides) {
			LWItemTechnique tech = ovrd.technique!=null ? ovrd.technique.Instantiate() : null;
			heavyDamageOverrides.Add(ovrd.tag, tech);
		}
		deathOverrides = new Dictionary<LWItemTechniqueTags, LWItemTechnique>();
		foreach(LWTechniqueOverride ovrd in prototype.DeathOverrides) {
			LWItemTechnique tech = ovrd.technique!=null ? ovrd.technique.Instantiate() : null;
			deathOverrides.Add(ovrd.tag, tech);
		}
		missOverrides = new Dictionary<LWItemTechniqueTags, LWItemTechnique>();
		foreach(LWTechniqueOverride ovrd in prototype.MissOverrides) {
			LWItemTechnique tech = ovrd.technique!=null ? ovrd.technique.Instantiate() : null;
			missOverrides.Add(ovrd.tag, tech);
		}
		techniqueOverrides = new Dictionary<LWItemTechniqueTags, LWItemTechnique>();
		foreach(LWTechniqueOverride ovrd in prototype.TechniqueOverrides) {
			LWItemTechnique tech = ovrd.technique!=null ? ovrd.technique.Instantiate() : null;
			techniqueOverrides.Add(ovrd.tag, tech);
		}
		
		// The pools are created from the prototype's settings; their limits come from the
		// delegates assigned below rather than from stored numbers.
		endurance = new LWConsumablePower(prototype.Endurance);
		health = new LWConsumablePower(prototype.Health);
		kai = new LWConsumablePower(prototype.Kai);
		modifierManager = new LWModifierManager();
		
		
		// Method groups are bound so that each call re-reads the current attribute and modifier
		// state, not a snapshot taken here.
		health.GetMaxValue = GetMaxHealth;
		health.GetMaxValueMod = GetMaxHealthMod;
		health.GetRefillPointsMod = GetHealthRefillPointsMod;
		health.GetRefillRateMod = GetHealthRefillRateMod;
		health.GetCapValue = GetHealthCap;

		endurance.GetMaxValue = GetMaxEndurance;
		endurance.GetMaxValueMod = GetMaxEnduranceMod;
		endurance.GetRefillPointsMod = GetEnduranceRefillPointsMod;
		endurance.GetRefillRateMod = GetEnduranceRefillRateMod;
		// Endurance and kai are given the same cap getter as health, so all three read one shared
		// settings value.
		endurance.GetCapValue = GetHealthCap;

		kai.GetMaxValue = GetMaxKai;
		kai.GetMaxValueMod = GetMaxKaiMod;
		kai.GetRefillPointsMod = GetKaiRefillPointsMod;
		kai.GetRefillRateMod = GetKaiRefillRateMod;
		kai.GetCapValue = GetHealthCap;
		
		// startValueMalus is a percentage taken off the starting health; zero means the enemy
		// starts at full health.
		if (prototype.Health.startValueMalus == 0) {
			health.Value = GetMaxHealth();
		}
		else {
			// Example: Strength 5 gives MaxHealth 1000; a malus of 25 gives 1000 * (75 * 0.01) =
			// 750 starting health.
			health.Value = GetMaxHealth() * ((100 - prototype.Health.startValueMalus)* 0.01f);
		}
		// Endurance and kai always start full, using the unmodified maximums, since no modifiers
		// exist yet at this point.
		endurance.Value = GetMaxEndurance();
		kai.Value = GetMaxKai();
				
		activeBuffs = new List<LWBuff>();
		activeDebuffs = new List<LWBuff>();
		
		// Starts in the normal armor state, which GetDurabilityFactor maps to 1.0.
		armorDurabilityStep = 2;
	}
	#endregion

	
	/// <summary>
	/// Sets the start state and the getter delegates before calling Init, so Init sees the enemy's
	/// own state and timing values.
	/// </summary>
	public void InitTacticalTime(LWTacticalTime tacticalTime) {
		tacticalTime.state = prototype.tacticalTimeStartState;
		tacticalTime.GetCooldownTime = GetCooldownTime;
		tacticalTime.GetCooldownTimeMod = GetCooldownTimeMod;
		tacticalTime.GetCountdownTime = GetCountdownTime;
		tacticalTime.GetCountdownTimeMod = GetCountdownTimeMod;
		tacticalTime.Init();
	}
	
	public float StartHealthValueMalus {
		get {
			return prototype.Health.startValueMalus;
		}
	}

	public EnemyType Type {
		get {
			return prototype.EnemyType;
		}
	}

	public int Grade {
		get {
			return prototype.EnemyGrade;
		}
	}

	public float Strength {
		get {
			return prototype.Strength;
		}
	}

	/// <summary>
	/// Every "Mod" property follows this pattern: the base value goes through modifierManager for
	/// one target attribute, so active modifiers change it without touching the prototype.
	/// </summary>
	public float StrengthMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				Strength, LWTargetAttribute.STRENGTH, true);
		}
	}

	public float Dexterity {
		get {
			return prototype.Dexterity;
		}
	}

	public float DexterityMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				Dexterity, LWTargetAttribute.DEXTERITY, true);
		}
	}

	public float Intelligence {
		get {
			return prototype.Intelligence;
		}
	}

	public float IntelligenceMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				Intelligence, LWTargetAttribute.INTELLIGENCE, true);
		}
	}

	public float DodgeProbability {
		get {
			return prototype.DodgeProbability;
		}
	}

	public float DodgeProbabilityMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				DodgeProbability, LWTargetAttribute.DODGE_PROBABILITY, true);
		}
	}

	/// <summary>
	/// Derived from Dexterity at 0.5% per point; for example, Dexterity 20 gives 0.1.
	/// </summary>
	public float CriticProbability {
		get {
			return Dexterity * 0.005f;
		}
	}

	/// <summary>
	/// Scales the already-modified dexterity, then applies the critical-probability modifiers on
	/// top, so both layers stack.
	/// </summary>
	public float CriticProbabilityMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				DexterityMod * 0.005f, LWTargetAttribute.CRITIC_PROBABILITY,
				true);
		}
	}

	public float HeavyDamageProbability {
		get {
			return prototype.HeavyDamageProbability;
		}
	}

	public float SwordOfTheSunDamageFactor {
		get {
			return prototype.SwordOfTheSunDamageFactor;
		}
	}

	/// <summary>
	/// Armor is a fifth of Strength; for example, Strength 5 gives Armor 1.
	/// </summary>
	public float Armor {
		get {
			return Strength * 0.2f;
		}
	}

	public float ArmorMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				StrengthMod * 0.2f, LWTargetAttribute.ARMOR, true);
		}
	}

	/// <summary>
	/// Converts armor points to a fraction capped at 1.0; Armor 1 gives 0.01, and Armor 120 or more
	/// gives 1.0. The other Amount properties use the same conversion.
	/// </summary>
	public float ArmorAmount {
		get {
			return Mathf.Min(Armor * 0.01f, 1.0f);
		}
	}

	public float ArmorModAmount {
		get {
			return Mathf.Min(ArmorMod * 0.01f, 1.0f);
		}
	}

	/// <summary>
	/// Mind shield armor equals Intelligence, and its Mod variant uses modified Intelligence only;
	/// no separate target attribute is applied.
	/// </summary>
	public float MindShieldArmor {
		get {
			return Intelligence * 1.0f;
		}
	}

	public float MindShieldArmorMod {
		get {
			return IntelligenceMod * 1.0f;
		}
	}

	public float MindShieldArmorAmount {
		get {
			return Mathf.Min(MindShieldArmor * 0.01f, 1.0f);
		}
	}

	public float MindShieldArmorModAmount {
		get {
			return Mathf.Min(MindShieldArmorMod * 0.01f, 1.0f);
		}
	}

	public float WeaponDamage {
		get {
			return prototype.WeaponDamage;
		}
	}

	public float WeaponDamageMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				WeaponDamage, LWTargetAttribute.WEAPON_DAMAGE, true);
		}
	}

	public float OutfitArmor {
		get {
			return prototype.OutfitArmor;
		}
	}

	public float OutfitArmorAmount {
		get {
			return Mathf.Min(OutfitArmor * 0.01f, 1.0f);
		}
	}

	public float ParryArmor {
		get {
			return prototype.ParryArmor;
		}
	}

	public float ParryArmorAmount {
		get {
			return Mathf.Min(ParryArmor * 0.01f, 1.0f);
		}
	}
	
	/// <summary>
	/// Base melee damage is ten times Strength; for example, Strength 5 gives 50.
	/// </summary>
	public float Damage {
		get {
			return Strength * 10.0f;
		}
	}

	/// <summary>
	/// Starts from modified strength and then applies DAMAGE modifiers, so a strength buff and a
	/// damage buff both count.
	/// </summary>
	public float DamageMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				StrengthMod * 10.0f, LWTargetAttribute.DAMAGE, true);
		}
	}

	/// <summary>
	/// Both mind blast values scale Intelligence by 35, and the Mod variant uses modified
	/// Intelligence with no damage-specific modifier.
	/// </summary>
	public float MindBlastDamage {
		get {
			return Intelligence * 35.0f;
		}
	}

	public float MindBlastDamageMod {
		get {
			return IntelligenceMod * 35.0f;
		}
	}

	/// <summary>
	/// Maximum health is 200 per Strength point, maximum endurance 150 per Dexterity point and
	/// maximum kai 100 per Intelligence point.
	/// </summary>
	public float MaxHealth {
		get {
			return Strength * 200.0f;
		}
	}

	/// <summary>
	/// Starts from the unmodified Strength, unlike ArmorMod and DamageMod, so only HEALTH_MAX
	/// modifiers change the result here.
	/// </summary>
	public float MaxHealthMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				Strength * 200.0f, LWTargetAttribute.HEALTH_MAX, true);
		}
	}

	public float MaxEndurance {
		get {
			return Dexterity * 150.0f;
		}
	}

	public float MaxEnduranceMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				Dexterity * 150.0f, LWTargetAttribute.ENDURANCE_MAX, true);
		}
	}

	public float MaxKai {
		get {
			return Intelligence * 100.0f;
		}
	}

	public float MaxKaiMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				Intelligence * 100.0f, LWTargetAttribute.KAI_MAX, true);
		}
	}

	/// <summary>
	/// For example, Intelligence 10 gives a countdown of 5.
	/// </summary>
	public float CountdownTime {
		get {
			return Intelligence * 0.5f;
		}
	}

	/// <summary>
	/// After the modifiers the result is clamped to the range 0 to 16, so modifiers cannot push it
	/// negative or above 16.
	/// </summary>
	public float CountdownTimeMod {
		get {
			return Mathf.Clamp(
				modifierManager.ApplyValueModifiersInStandardOrder(
					IntelligenceMod * 0.5f,
					LWTargetAttribute.COUNTDOWN_TIME,
					true
				),
				0.0f,
				16.0f
			);
		}
	}

	public float CooldownTime {
		get {
			return prototype.CooldownTime;
		}
	}

	public float CooldownTimeMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				CooldownTime, LWTargetAttribute.COOLDOWN_TIME, true);
		}
	}

	public List<LWBuff> ActiveBuffs {
		get {
			return activeDebuffs;
		}
	}

	public List<LWBuff> ActiveDebuffs {
		get {
			return activeBuffs;
		}
	}

	public LWCombatBehaviour Behaviour {
		get {
			return behaviour;
		}
		set {
			behaviour = value;
		}
	}

	public LWDodgeDifficulty ClashDifficulty {
		get {
			return prototype.ClashDifficulty;
		}
	}

	public bool ForceCounterAttack {
		get {
			return prototype.ForceCounterAttack;
		}
	}

	public BuffId SpecificDebuff {
		get {
			return prototype.SpecificDebuff;
		}
	}

	public float SpecificDebuffProbability {
		get {
			return prototype.SpecificDebuffProbability;
		}
	}

	public float SpecificDebuffProbabilityMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				SpecificDebuffProbability,
				LWTargetAttribute.WEAPON_SPECIFIC_DEBUFF_PROBABILITY,
				true
			);
		}
	}

	public float DebuffProbabilityMultiplier {
		get {
			return prototype.DebuffProbabilityMultiplier;
		}
	}

	public List<BuffId> InitialBuffs {
		get {
			return prototype.initialBuffs;
		}
	}

	public Transform MainWeapon {
		get {
			return prototype.MainWeapon;
		}
	}

	public Transform SecondaryWeapon {
		get {
			return prototype.SecondaryWeapon;
		}
	}
	
	public string Outfit {
		get {
			return prototype.Outfit;
		}
	}
	
	public Transform Shield {
		get {
			return prototype.Shield;
		}
	}

	#region Attribute getter delegates
	/// <summary>
	/// These private wrappers exist to be bound as delegates in the constructor and
	/// InitTacticalTime; each one forwards to its property on every call.
	/// </summary>
	private float GetMaxHealth() {
		return MaxHealth;
	}

	private float GetMaxEndurance() {
		return MaxEndurance;
	}

	private float GetMaxKai() {
		return MaxKai;
	}

	private float GetMaxHealthMod() {
		return MaxHealthMod;
	}

	private float GetMaxEnduranceMod() {
		return MaxEnduranceMod;
	}

	private float GetMaxKaiMod() {
		return MaxKaiMod;
	}

	/// <summary>
	/// Reads the cap from application settings on each call, using 10000 when the key is absent.
	/// </summary>
	private float GetHealthCap() {
		Registry settings = LWApplication.GetInstance().Settings;
		return settings.GetFloat(
			"Combat/GUI/HealthBarCap",
			10000.0f
		);
	}

	/// <summary>
	/// Starts from the pool's own refill value (points or rate) and applies this enemy's modifiers
	/// for that attribute; the refill getters below repeat this for each pool.
	/// </summary>
	private float GetHealthRefillPointsMod() {
		return modifierManager.ApplyValueModifiersInStandardOrder(
			Health.RefillPoints,
			LWTargetAttribute.HEALTH_REFILL_POINTS_PER_SECOND,
			true
		);
	}

	private float GetHealthRefillRateMod() {
		return modifierManager.ApplyValueModifiersInStandardOrder(
			Health.RefillRate, LWTargetAttribute.HEALTH_REFILL_RATE, true);
	}

	private float GetEnduranceRefillPointsMod() {
		return modifierManager.ApplyValueModifiersInStandardOrder(
			Endurance.RefillPoints,
			LWTargetAttribute.ENDURANCE_REFILL_POINTS_PER_SECOND,
			true
		);
	}

	private float GetEnduranceRefillRateMod() {
		return modifierManager.ApplyValueModifiersInStandardOrder(
			Endurance.RefillRate,
			LWTargetAttribute.ENDURANCE_REFILL_RATE,
			true
		);
	}

	private float GetKaiRefillPointsMod() {
		return modifierManager.ApplyValueModifiersInStandardOrder(
			Kai.RefillPoints,
			LWTargetAttribute.KAI_REFILL_POINTS_PER_SECOND,
			true
		);
	}

	private float GetKaiRefillRateMod() {
		return modifierManager.ApplyValueModifiersInStandardOrder(
			Kai.RefillRate,
			LWTargetAttribute.KAI_REFILL_RATE,
			true
		);
	}

	private float GetCountdownTime() {
		return CountdownTime;
	}

	private float GetCountdownTimeMod() {
		return CountdownTimeMod;
	}

	private float GetCooldownTime() {
		return CooldownTime;
	}

	private float GetCooldownTimeMod() {
		return CooldownTimeMod;
	}
	#endregion

	public List<LWBuff> Buffs {
		get {
			return prototype.Buffs;
		}
	}

	public LWModifierManager ModifierManager {
		get {
			return modifierManager;
		}
	}

	public LWTacticalState TacticalTimeStartState {
		get {
			return prototype.tacticalTimeStartState;
		}
	}

	public float MinActionRate {
		get {
			return prototype.MinActionRate;
		}
	}

	public float MinActionRateMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				MinActionRate, LWTargetAttribute.MIN_ACTION_RATE, true);
		}
	}

	public float MaxActionRate {
		get {
			return prototype.MaxActionRate;
		}
	}

	public float MaxActionRateMod {
		get {
			return modifierManager.ApplyValueModifiersInStandardOrder(
				MaxActionRate, LWTargetAttribute.MAX_ACTION_RATE, true);
		}
	}

	/// <summary>
	/// When a behaviour is set, its curve is returned even if it is null; the prototype curve is
	/// used only when there is no behaviour.
	/// </summary>
	public AnimationCurve HealProbability {
		get {
			if (behaviour != null) {
				return behaviour.healProbability;
			}
			return prototype.HealProbability;
		}
	}

	public float DefenseDodgeProbability {
		get {
			return prototype.DefenseDodgeProbability;
		}
	}

	/// <summary>
	/// Same precedence as HealProbability: behaviour first, prototype only when no behaviour is
	/// set.
	/// </summary>
	public AnimationCurve DefenseProbability {
		get {
			if (behaviour != null) {
				return behaviour.defenseProbability;
			}
			return prototype.DefenseProbability;
		}
	}

	public LWItemTechnique SpawnTechnique {
		get {
			return spawnTechnique;
		}
	}

	public AnimationClip BeforeWolfDamage {
		get {
			return prototype.BeforeWolfDamage;
		}
	}

	/// <summary>
	/// Unlike the probability curves, this falls back to the prototype when the behaviour has no
	/// idle clip.
	/// </summary>
	public AnimationClip IdleAnimation {
		get {
			if (behaviour != null &&
				behaviour.idleAnimation!=null) {
				return behaviour.idleAnimation;
			}
			return prototype.IdleAnimation;
		}
	}

	/// <summary>
	/// Always returns the prototype's clip, ignoring any behaviour.
	/// </summary>
	public AnimationClip StandardIdleAnimation {
		get {
			return prototype.IdleAnimation;
		}
	}

	public List<AnimationClip> WaitAnimations {
		get {
			return prototype.WaitAnimations;
		}
	}

	/// <summary>
	/// Picks a random wait clip; Random.Range with int arguments excludes the upper bound, so every
	/// index is valid.
	/// </summary>
	public AnimationClip GetWaitAnimation() {
		if (behaviour != null) {
			// When a behaviour is set, only its array is considered; an empty array returns null
			// and the prototype's list is not used.
			if (behaviour.waitAnimations.Length > 0) {
				return behaviour.waitAnimations[UnityEngine.Random.Range(0, behaviour.waitAnimations.Length)];
			}
			return null;
		}
		
		if (prototype.WaitAnimations.Count > 0) {
			return prototype.WaitAnimations[UnityEngine.Random.Range(0, prototype.WaitAnimations.Count)];
		}
		return null;
	}

	public float MinWaitAnimationRate {
		get {
			return prototype.MinWaitAnimationRate;
		}
	}

	public float MaxWaitAnimationRate {
		get {
			return prototype.MaxWaitAnimationRate;
		}
	}

	#region Technique getters
	// NOTE: attacking technique == null implies telekinesis: ALWAYS CHECK!!!
	public LWItemTechnique GetDamageTechnique(
	    LWItemTechnique attackingTechnique
	) {
		// Returns the hit reaction for an attack: for telekinesis (null attacker) the telekinesis
		// damage technique, otherwise the first attacker tag that maps to a non-null damage
		// override, otherwise the next round-robin damage technique.
		LWItemTechnique tech = null;
		
		if (attackingTechnique == null) {
			tech = TelekinesisDamageTechnique;
		}
		else {
			// TryGetValue sets tech to null for a missing tag, so the loop moves on until a tag
			// with a non-null override is found; tag order therefore decides which override wins.
			foreach (LWItemTechniqueTags tag in attackingTechnique.Tags) {
			    damageOverrides.TryGetValue(tag, out tech);
			    if (tech != null) {
			        break;
			    }
			}
			// Only this fallback advances the round-robin index; a hit resolved by an override
			// leaves the rotation where it was.
			if (tech == null) {
			    tech = DamageTechnique;
			}
		}
		return tech;
	}

	// NOTE: attacking technique == null implies telekinesis: ALWAYS CHECK!!!
	public LWItemTechnique GetHeavyDamageTechnique(
	    LWItemTechnique attackingTechnique
	) {
		// Same lookup as GetDamageTechnique, using the heavy-damage overrides and falling back to
		// the single heavy-damage technique rather than a rotation.
		LWItemTechnique tech = null;
		
		if (attackingTechnique == null) {
			tech = TelekinesisHeavyDamage;	
		}
		else {
			foreach (LWItemTechniqueTags tag in attackingTechnique.Tags) {
			    heavyDamageOverrides.TryGetValue(tag, out tech);
			    if (tech != null) {
			        break;
			    }
			}
			if (tech == null) {
			    tech = HeavyDamage;
			}
		}
		return tech;
	}

	/// <summary>
	/// Same tag lookup for death reactions; it is also used with a null attacker.
	/// </summary>
	public LWItemTechnique GetDeathTechnique(
	    LWItemTechnique attackingTechnique
	) {
		LWItemTechnique tech = null;
		
		// A telekinesis kill prefers the telekinesis death technique and falls back to the normal
		// death technique when none is set.
		if (attackingTechnique == null) {
			if (TelekinesisDeathTechnique != null) {
				tech = TelekinesisDeathTechnique;
			}
			else {
				tech = DeathTechnique;
			}
		}
		else {
			foreach (LWItemTechniqueTags tag in attackingTechnique.Tags) {
			    deathOverrides.TryGetValue(tag, out tech);
			    if (tech != null) {
			        break;
			    }
			}
			if (tech == null) {
			    tech = DeathTechnique;
			}
		}
		return tech;
	}

	// NOTE: attacking technique == null implies telekinesis: ALWAYS CHECK!!!
	public LWItemTechnique GetMissOverride(
	    LWItemTechnique attackingTechnique
	) {
		// A telekinesis attack has no miss-specific variant and always gets the plain miss
		// technique; tagged attacks can override it.
		LWItemTechnique tech = null;
		
		if (attackingTechnique == null) {
			tech = MissTechnique;
		}
		else {
			foreach (LWItemTechniqueTags tag in attackingTechnique.Tags) {
			    missOverrides.TryGetValue(tag, out tech);
			    if (tech != null) {
			        break;
			    }
			}
			if (tech == null) {
			    tech = MissTechnique;
			}
		}
		return tech;
	}

	/// <summary>
	/// Looks up a single tag only; it returns null both for an unknown tag and for a tag mapped to
	/// a null technique.
	/// </summary>
	public LWItemTechnique GetOverrideTechnique(
	    LWItemTechniqueTags tag
	) {
	    LWItemTechnique tech = null;
	    techniqueOverrides.TryGetValue(tag, out tech);
	    return tech;
	}

	/// <summary>
	/// Position of the next entry DamageTechnique will return; it starts at 0 and is shared by
	/// every caller.
	/// </summary>
	private int damageTechniqueIndex;
	
	// Returns in circular queue fashion the next damage techinque in circular order.
	public LWItemTechnique DamageTechnique {
		get {
			// Requires at least one damage technique; it returns the current entry and then
			// advances the index.
			LWItemTechnique technique = damageTechniques[damageTechniqueIndex];
			damageTechniqueIndex++;
			// Wraps to the start; with three techniques the calls return entries 0, 1, 2, 0, and
			// so on. A null entry is returned as it is.
			if(damageTechniqueIndex == damageTechniques.Count) {
				damageTechniqueIndex = 0;
			}
			return technique;
		}
	}

	public List<LWItemTechnique> DamageTechniques {
		get {
			return damageTechniques;
		}
	}

	public LWItemTechnique TelekinesisDamageTechnique {
		get {
			return telekinesisDamageTechnique;
		}
	}

	public LWItemTechnique TelekinesisTouchTechnique {
		get {
			return telekinesisTouchTechnique;
		}
	}

	public LWItemTechnique DeathTechnique {
		get {
			return deathTechnique;
		}
	}

	public LWItemTechnique TelekinesisDeathTechnique {
		get {
			return telekinesisDeathTechnique;
		}
	}

	public Dictionary<LWItemTechniqueTags, LWItemTechnique>
	        DamageOverrides {
		get {
			return damageOverrides;
		}
	}

	public Dictionary<LWItemTechniqueTags, LWItemTechnique>
	        HeavyDamageOverrides {
		get {
			return heavyDamageOverrides;
		}
	}

	public Dictionary<LWItemTechniqueTags, LWItemTechnique>
	        DeathOverrides {
		get {
			return deathOverrides;
		}
	}

	public Dictionary<LWItemTechniqueTags, LWItemTechnique>
	        MissOverrides {
		get {
			return missOverrides;
		}
	}	

	
	public LWItemTechnique HeavyDamage {
		get {
			return heavyDamage;
		}
	}

	public LWItemTechnique TelekinesisHeavyDamage {
		get {
			return telekinesisHeavyDamage;
		}
	}

	public List<LWEnemySpecialTechnique> SpecialTechniques {
		get {
			return specialTechniques;
		}
	}

	public LWItemTechnique MissTechnique {
		get {
			return missTechnique;
		}
	}

	public LWItemTechnique BackInPositionTechnique {
		get {
			return backInPositionTechnique;
		}
	}

	public LWItemTechnique GetPushedTechnique {
		get {
			return getPushedTechnique;
		}
	}

	public LWItemTechnique StrangleHoldGetPushedTechnique {
		get {
			return strangleHoldGetPushedTechnique;
		}
	}

	public LWItemTechnique IdleToClashTechnique {
		get {
			return idleToClashTechnique;
		}
	}

	public LWItemTechnique AttackToClashTechnique {
		get {
			return attackToClashTechnique;
		}
	}

	public LWItemTechnique DodgeTechnique {
		get {
			return dodgeTechnique;
		}
	}

	public LWItemTechnique ParryTechnique {
		get {
			return parryTechnique;
		}
	}

	public LWItemTechnique CounterAttackFromClashTechnique {
		get {
			return counterAttackFromClashTechnique;
		}
	}

	public LWItemTechnique CounterAttackFromDodgeTechnique {
		get {
			return counterAttackFromDodgeTechnique;
		}
	}

	public LWItemTechnique DefenseTechnique {
		get {
			return defenseTechnique;
		}
	}

	public bool MindBlastImmune {
		get {
			return prototype.MindBlastImmune;
		}
	}

	public LWItemTechnique MindShieldTechnique {
		get {
			return mindShieldTechnique;
		}
	}	

	public LWItemTechnique FinishingDeathTechnique {
		get {
			return finishingDeathTechnique;
		}
	}
	#endregion
	
	public LWConsumablePower Endurance {
		get {
			return endurance;
		}
		
		set {
			endurance = value;
		}
	}

	public LWConsumablePower Health {
		get {
			return health;
		}
		
		set {
			health = value;
		}
	}

	public LWConsumablePower Kai {
		get {
			return kai;
		}
		
		set {
			kai = value;
		}
	}

	public List<GfxDescriptor> GfxDescs {
		get {
			return prototype.GfxDescs;
		}
	}

	/// <summary>
	/// Sets the sundered state, which halves the durability factor until RemoveSunderArmor sets it
	/// back.
	/// </summary>
	public void ApplySunderArmor() {
		armorDurabilityStep = -1;
	}
	
	public void RemoveSunderArmor() {
		armorDurabilityStep = 2;
	}

	/// <summary>
	/// Maps the armor step to a factor: -1 (sundered) gives 0.5 and 2 (normal) gives 1.0.
	/// </summary>
	public float GetDurabilityFactor() {
		switch (armorDurabilityStep) {
		case -1:
			return 0.5f;
		case +2:
			return 1.0f;
		// Any other step value logs a warning and gives a factor of 0.
		default:
			Log.LogWarning("Unknown durability step");
			return 0.0f;
		}
	}

	// Returns a string description for the enemy.
	public string Description() {
		// Uses only the last segment of the prefab path; for example, "a/b/c.prefab" gives
		// "c.prefab".
		return System.IO.Path.GetFileName(prototype.prefabString);
	}

	/// <summary>
	/// Returns the first special technique, in list order, whose technique carries the tag, or null
	/// if none does.
	/// </summary>
	public LWEnemySpecialTechnique GetSpecialTechnique(
	    LWItemTechniqueTags tag
	) {
	    foreach (var tech in specialTechniques) {
	        if (tech.technique.HasTag(tag)) {
	            return tech;
	        }
	    }
	    return null;
	}

	public LWCameraType CriticCamera {
		get {
			return prototype.CriticCamera;
		}
	}
}
