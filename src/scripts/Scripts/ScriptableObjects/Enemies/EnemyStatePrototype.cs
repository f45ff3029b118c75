/*
 * Holds an enemy's combat, animation, equipment and loot settings as a Unity asset that can
 * inherit from another asset of the same type through parent. Most settings come as a pair: a
 * stored field and an ovr flag. The matching property getter returns the local field when the flag
 * is set or there is no parent; otherwise it asks the parent's property, so lookups climb the
 * chain to the first prototype that sets the flag. Setters only write the local field. The drop
 * and loot methods turn integer weights into fractions and pick entries by walking cumulative
 * probabilities against one random draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyStatePrototype : ScriptableObject
{
    /// <summary>
    /// Prototype whose effective values are returned for every setting whose ovr flag on this asset
    /// is false. A null parent ends the chain, and the local fields are then used whatever the
    /// flags say.
    /// </summary>
    public EnemyStatePrototype parent;

    /// <summary>
    /// Each ovr flag decides whether the field after it or the parent's value is used. While the
    /// flag is false and parent is set, writing the field through its property changes nothing the
    /// getter returns.
    /// </summary>
    public bool ovrEnemyType;
    public EnemyType enemyType;
    public bool ovrEnemyGrade;
    public int enemyGrade;
    public bool ovrPrefabString;
    public string prefabString;
    /// <summary>
    /// Hidden in the inspector and without an ovr flag or inheriting property, so it is read only
    /// from this asset and never from parent.
    /// </summary>
    [HideInInspector]
    public LWTacticalState tacticalTimeStartState;
    public bool ovrStrength;
    public float strength;
    public bool ovrForceCountdown;
    public bool forceCountdown;
    public bool ovrDexterity;
    public float dexterity;
    public bool ovrIntelligence;
    public float intelligence;
    public bool ovrDodgeProbability;
    public float dodgeProbability;
    public bool ovrWeaponDamage;
    public float weaponDamage;
    public bool ovrOutfitArmor;
    public float outfitArmor;
    public bool ovrParryArmor;
    public float parryArmor;
    public bool ovrCooldownTime;
    public float cooldownTime;
    /// <summary>
    /// These flags pair with fields declared further down with initial values (minActionRate
    /// through specificDebuff), not with a field next to them.
    /// </summary>
    public bool ovrMinActionRate;
    public bool ovrMaxActionRate;
    public bool ovrHeavyDamageProbability;
    public bool ovrSwordOfTheSunDamageFactor;
    public bool ovrHealProbability;
    public AnimationCurve healProbability;
    public bool ovrDefenseDodgeProbability;
    public bool ovrDefenseProbability;
    public AnimationCurve defenseProbability;
    public bool ovrSpawnTechnique;
    public LWItemTechniquePrototype spawnTechnique;
    public bool ovrSpawnAmbushTechnique;
    public LWItemTechniquePrototype spawnAmbushTechnique;
    public bool ovrIdleAnimation;
    public AnimationClip idleAnimation;
    public bool ovrBeforeWolfDamage;
    public AnimationClip beforeWolfDamage;
    public bool ovrWaitAnimations;
    public List<AnimationClip> waitAnimations;
    public bool ovrMinWaitAnimationRate;
    public bool ovrMaxWaitAnimationRate;
    public bool ovrMainWeapon;
    public Transform mainWeapon;
    public bool ovrSecondaryWeapon;
    public Transform secondaryWeapon;
    public bool ovrOutfit;
    public string outfit;
    public bool ovrShield;
    public Transform shield;
    public bool ovrHeavyDamage;
    public LWItemTechniquePrototype heavyDamage;
    public bool ovrTelekinesisHeavyDamage;
    public LWItemTechniquePrototype telekinesisHeavyDamage;
    public bool ovrDamageTechniques;
    public List<LWItemTechniquePrototype> damageTechniques;
    public bool ovrTelekinesisDamageTechnique;
    public LWItemTechniquePrototype telekinesisDamageTechnique;
    public bool ovrTelekinesisTouchTechnique;
    public LWItemTechniquePrototype telekinesisTouchTechnique;
    public bool ovrDamageOverrides;
    public List<LWTechniqueOverride> damageOverrides;
    public bool ovrHeavyDamageOverrides;
    public List<LWTechniqueOverride> heavyDamageOverrides;
    public bool ovrDeathTechnique;
    public LWItemTechniquePrototype deathTechnique;
    public bool ovrTelekinesisDeathTechnique;
    public LWItemTechniquePrototype telekinesisDeathTechnique;
    public bool ovrDeathOverrides;
    public List<LWTechniqueOverride> deathOverrides;
    public bool ovrMissOverrides;
    public List<LWTechniqueOverride> missOverrides;
    public bool ovrSpecialTechniques;
    public List<LWEnemySpecialTechniquePrototype> specialTechniques;
    public bool ovrMissTechnique;
    public LWItemTechniquePrototype missTechnique;
    public bool ovrGetPushedTechnique;
    public LWItemTechniquePrototype getPushedTechnique;
    public bool ovrStrangleHoldGetPushedTechnique;
    public LWItemTechniquePrototype strangleHoldGetPushedTechnique;
    public bool ovrIdleToClashTechnique;
    public LWItemTechniquePrototype idleToClashTechnique;
    public bool ovrAttackToClashTechnique;
    public LWItemTechniquePrototype attackToClashTechnique;
    public bool ovrDodgeTechnique;
    public LWItemTechniquePrototype dodgeTechnique;
    public bool ovrParryTechnique;
    public LWItemTechniquePrototype parryTechnique;
    public bool ovrCounterAttackFromClashTechnique;
    public LWItemTechniquePrototype counterAttackFromClashTechnique;
    public bool ovrCounterAttackFromDodgeTechnique;
    public LWItemTechniquePrototype counterAttackFromDodgeTechnique;
    public bool ovrBackInPositionTechnique;
    public LWItemTechniquePrototype backInPositionTechnique;
    public bool ovrDefenseTechnique;
    public LWItemTechniquePrototype defenseTechnique;
    public bool ovrMindBlastImmune;
    public bool mindBlastImmune;
    public bool ovrMindShieldTechnique;
    public LWItemTechniquePrototype mindShieldTechnique;
    public bool ovrFinishingDeathTechnique;
    public LWItemTechniquePrototype finishingDeathTechnique;
    public bool ovrEndurance;
    public LWConsumablePowerDesc endurance;
    public bool ovrHealth;
    public LWConsumablePowerDesc health;
    public bool ovrKai;
    public LWConsumablePowerDesc kai;
    public bool ovrGfxDescs;
    public List<GfxDescriptor> gfxDescs;
    public bool ovrClashDifficulty;
    public LWDodgeDifficulty clashDifficulty;
    public bool ovrForceCounterAttack;
    public bool forceCounterAttack;
    /// <summary>
    /// Governs specificDebuff, which is declared below with its default of BuffId.NONE.
    /// </summary>
    public bool ovrSpecificDebuff;
    public bool ovrSpecificDebuffProbability;
    public float specificDebuffProbability;
    public bool ovrDebuffProbabilityMultiplier;
    public float debuffProbabilityMultiplier;
    public bool ovrBuffs;
    public List<LWBuff> buffs;
    public bool ovrTechniqueOverrides;
    public List<LWTechniqueOverride> techniqueOverrides;
    public bool ovrCriticCamera;
    public LWCameraType criticCamera;
    /// <summary>
    /// Like tacticalTimeStartState, these hidden fields have no ovr flag or property, so a child
    /// asset never takes them from parent.
    /// </summary>
    [HideInInspector]
    public bool ambushIntro;
    [HideInInspector]
    public List<BuffId> initialBuffs;
    /// <summary>
    /// The two gold bounds are inherited separately, so a child can override only one of them.
    /// Nothing here keeps the minimum at or below the maximum.
    /// </summary>
    public bool ovrMinGoldDrop;
    public int minGoldDrop;
    public bool ovrMaxGoldDrop;
    public int maxGoldDrop;
    /// <summary>
    /// dropCountList weights how many items drop, and lootLists says which items drop in each act.
    /// ChooseDropCount and PickItem read both through their inheriting properties.
    /// </summary>
    public bool ovrDropCountList;
    public List<DropNumItem> dropCountList;
    public bool ovrLootLists;
    public List<LootListItem> lootLists;

	/// <summary>
	/// Settings given values at declaration: a new asset starts with them, and they are returned
	/// when the matching ovr flag is set or no parent exists. For example, a fresh prototype with
	/// no parent reports MinActionRate 1 and MaxActionRate 3.
	/// </summary>
	public float minActionRate = 1f;
	public float maxActionRate = 3f;
	public float heavyDamageProbability = 0.3f;
	public float swordOfTheSunDamageFactor = 1f;
    public float defenseDodgeProbability = 0.5f;
    public float minWaitAnimationRate = 0.5f;
    public float maxWaitAnimationRate = 3f;
    public BuffId specificDebuff = BuffId.NONE;

    /// <summary>
    /// First of the inheriting properties, which are all built the same way. Example: child C has
    /// parent P, P has parent G, and only G has ovrEnemyType true. C.EnemyType asks P, P asks G,
    /// and G returns its own enemyType. The getter recurses through each level's property, so the
    /// flag is checked at every level.
    /// </summary>
    public EnemyType EnemyType
    {
        // Writes only this asset's field and leaves ovrEnemyType as it is. To read the value back
        // through the getter, the flag must also be set or parent must be null.
        set
        {
            enemyType = value;
        }
        get
        {
            if (parent != null && !ovrEnemyType)
            {
                return parent.EnemyType;
            }
            else
            {
                return enemyType;
            }
        }
    }
    public int EnemyGrade
    {
        set
        {
            enemyGrade = value;
        }
        get
        {
            if (parent != null && !ovrEnemyGrade)
            {
                return parent.EnemyGrade;
            }
            else
            {
                return enemyGrade;
            }
        }
    }
    public string PrefabString
    {
        set
        {
            prefabString = value;
        }
        get
        {
            if (parent != null && !ovrPrefabString)
            {
                return parent.PrefabString;
            }
            else
            {
                return prefabString;
            }
        }
    }
    public float Strength
    {
        set
        {
            strength = value;
        }
        get
        {
            if (parent != null && !ovrStrength)
            {
                return parent.Strength;
            }
            else
            {
                return strength;
            }
        }
    }
    public bool ForceCountdown
    {
        set
        {
            forceCountdown = value;
        }
        get
        {
            if (parent != null && !ovrForceCountdown)
            {
                return parent.ForceCountdown;
            }
            else
            {
                return forceCountdown;
            }
        }
    }
    public float Dexterity
    {
        set
        {
            dexterity = value;
        }
        get
        {
            if (parent != null && !ovrDexterity)
            {
                return parent.Dexterity;
            }
            else
            {
                return dexterity;
            }
        }
    }
    public float Intelligence
    {
        set
        {
            intelligence = value;
        }
        get
        {
            if (parent != null && !ovrIntelligence)
            {
                return parent.Intelligence;
            }
            else
            {
                return intelligence;
            }
        }
    }
    public float DodgeProbability
    {
        set
        {
            dodgeProbability = value;
        }
        get
        {
            if (parent != null && !ovrDodgeProbability)
            {
                return parent.DodgeProbability;
            }
            else
            {
                return dodgeProbability;
            }
        }
    }
    public float WeaponDamage
    {
        set
        {
            weaponDamage = value;
        }
        get
        {
            if (parent != null && !ovrWeaponDamage)
            {
                return parent.WeaponDamage;
            }
            else
            {
                return weaponDamage;
            }
        }
    }
    public float OutfitArmor
    {
        set
        {
            outfitArmor = value;
        }
        get
        {
            if (parent != null && !ovrOutfitArmor)
            {
                return parent.OutfitArmor;
            }
            else
            {
                return outfitArmor;
            }
        }
    }
    public float ParryArmor
    {
        set
        {
            parryArmor = value;
        }
        get
        {
            if (parent != null && !ovrParryArmor)
            {
                return parent.ParryArmor;
            }
            else
            {
                return parryArmor;
            }
        }
    }
    public float CooldownTime
    {
        set
        {
            cooldownTime = value;
        }
        get
        {
            if (parent != null && !ovrCooldownTime)
            {
                return parent.CooldownTime;
            }
            else
            {
                return cooldownTime;
            }
        }
    }
    /// <summary>
    /// Min and max action rates are resolved independently, so min may come from this asset and max
    /// from an ancestor. The pair is not checked against each other.
    /// </summary>
    public float MinActionRate
    {
        set
        {
            minActionRate = value;
        }
        get
        {
            if (parent != null && !ovrMinActionRate)
            {
                return parent.MinActionRate;
            }
            else
            {
                return minActionRate;
            }
        }
    }
    public float MaxActionRate
    {
        set
        {
            maxActionRate = value;
        }
        get
        {
            if (parent != null && !ovrMaxActionRate)
            {
                return parent.MaxActionRate;
            }
            else
            {
                return maxActionRate;
            }
        }
    }
    public float HeavyDamageProbability
    {
        set
        {
            heavyDamageProbability = value;
        }
        get
        {
            if (parent != null && !ovrHeavyDamageProbability)
            {
                return parent.HeavyDamageProbability;
            }
            else
            {
                return heavyDamageProbability;
            }
        }
    }
    public float SwordOfTheSunDamageFactor
    {
        set
        {
            swordOfTheSunDamageFactor = value;
        }
        get
        {
            if (parent != null && !ovrSwordOfTheSunDamageFactor)
            {
                return parent.SwordOfTheSunDamageFactor;
            }
            else
            {
                return swordOfTheSunDamageFactor;
            }
        }
    }
    /// <summary>
    /// AnimationCurve is a class, so when the value is inherited the getter returns the ancestor's
    /// curve object itself. Editing its keys through a child edits the ancestor's asset.
    /// </summary>
    public AnimationCurve HealProbability
    {
        set
        {
            healProbability = value;
        }
        get
        {
            if (parent != null && !ovrHealProbability)
            {
                return parent.HealProbability;
            }
            else
            {
                return healProbability;
            }
        }
    }
    public float DefenseDodgeProbability
    {
        set
        {
            defenseDodgeProbability = value;
        }
        get
        {
            if (parent != null && !ovrDefenseDodgeProbability)
            {
                return parent.DefenseDodgeProbability;
            }
            else
            {
                return defenseDodgeProbability;
            }
        }
    }
    public AnimationCurve DefenseProbability
    {
        set
        {
            defenseProbability = value;
        }
        get
        {
            if (parent != null && !ovrDefenseProbability)
            {
                return parent.DefenseProbability;
            }
            else
            {
                return defenseProbability;
            }
        }
    }
    public LWItemTechniquePrototype SpawnTechnique
    {
        set
        {
            spawnTechnique = value;
        }
        get
        {
            if (parent != null && !ovrSpawnTechnique)
            {
                return parent.SpawnTechnique;
            }
            else
            {
                return spawnTechnique;
            }
        }
    }
    public LWItemTechniquePrototype SpawnAmbushTechnique
    {
        set
        {
            spawnAmbushTechnique = value;
        }
        get
        {
            if (parent != null && !ovrSpawnAmbushTechnique)
            {
                return parent.SpawnAmbushTechnique;
            }
            else
            {
                return spawnAmbushTechnique;
            }
        }
    }
    public AnimationClip IdleAnimation
    {
        set
        {
            idleAnimation = value;
        }
        get
        {
            if (parent != null && !ovrIdleAnimation)
            {
                return parent.IdleAnimation;
            }
            else
            {
                return idleAnimation;
            }
        }
    }
    public AnimationClip BeforeWolfDamage
    {
        set
        {
            beforeWolfDamage = value;
        }
        get
        {
            if (parent != null && !ovrBeforeWolfDamage)
            {
                return parent.BeforeWolfDamage;
            }
            else
            {
                return beforeWolfDamage;
            }
        }
    }
    /// <summary>
    /// An inherited list is the ancestor's own List instance, not a copy. Adding to or removing
    /// from it through a child changes what the ancestor and every descendant that inherits it
    /// sees.
    /// </summary>
    public List<AnimationClip> WaitAnimations
    {
        set
        {
            waitAnimations = value;
        }
        get
        {
            if (parent != null && !ovrWaitAnimations)
            {
                return parent.WaitAnimations;
            }
            else
            {
                return waitAnimations;
            }
        }
    }
    /// <summary>
    /// Starts at 0.5, and its maximum counterpart starts at 3. As with the action rates, the two
    /// bounds are inherited separately and not compared.
    /// </summary>
    public float MinWaitAnimationRate
    {
        set
        {
            minWaitAnimationRate = value;
        }
        get
        {
            if (parent != null && !ovrMinWaitAnimationRate)
            {
                return parent.MinWaitAnimationRate;
            }
            else
            {
                return minWaitAnimationRate;
            }
        }
    }
    public float MaxWaitAnimationRate
    {
        set
        {
            maxWaitAnimationRate = value;
        }
        get
        {
            if (parent != null && !ovrMaxWaitAnimationRate)
            {
                return parent.MaxWaitAnimationRate;
            }
            else
            {
                return maxWaitAnimationRate;
            }
        }
    }
    public Transform MainWeapon
    {
        set
        {
            mainWeapon = value;
        }
        get
        {
            if (parent != null && !ovrMainWeapon)
            {
                return parent.MainWeapon;
            }
            else
            {
                return mainWeapon;
            }
        }
    }
    public Transform SecondaryWeapon
    {
        set
        {
            secondaryWeapon = value;
        }
        get
        {
            if (parent != null && !ovrSecondaryWeapon)
            {
                return parent.SecondaryWeapon;
            }
            else
            {
                return secondaryWeapon;
            }
        }
    }
    public string Outfit
    {
        set
        {
            outfit = value;
        }
        get
        {
            if (parent != null && !ovrOutfit)
            {
                return parent.Outfit;
            }
            else
            {
                return outfit;
            }
        }
    }
    public Transform Shield
    {
        set
        {
            shield = value;
        }
        get
        {
            if (parent != null && !ovrShield)
            {
                return parent.Shield;
            }
            else
            {
                return shield;
            }
        }
    }
    public LWItemTechniquePrototype HeavyDamage
    {
        set
        {
            heavyDamage = value;
        }
        get
        {
            if (parent != null && !ovrHeavyDamage)
            {
                return parent.HeavyDamage;
            }
            else
            {
                return heavyDamage;
            }
        }
    }
    public LWItemTechniquePrototype TelekinesisHeavyDamage
    {
        set
        {
            telekinesisHeavyDamage = value;
        }
        get
        {
            if (parent != null && !ovrTelekinesisHeavyDamage)
            {
                return parent.TelekinesisHeavyDamage;
            }
            else
            {
                return telekinesisHeavyDamage;
            }
        }
    }
    public List<LWItemTechniquePrototype> DamageTechniques
    {
        set
        {
            damageTechniques = value;
        }
        get
        {
            if (parent != null && !ovrDamageTechniques)
            {
                return parent.DamageTechniques;
            }
            else
            {
                return damageTechniques;
            }
        }
    }
    public LWItemTechniquePrototype TelekinesisDamageTechnique
    {
        set
        {
            telekinesisDamageTechnique = value;
        }
        get
        {
            if (parent != null && !ovrTelekinesisDamageTechnique)
            {
                return parent.TelekinesisDamageTechnique;
            }
            else
            {
                return telekinesisDamageTechnique;
            }
        }
    }
    public LWItemTechniquePrototype TelekinesisTouchTechnique
    {
        set
        {
            telekinesisTouchTechnique = value;
        }
        get
        {
            if (parent != null && !ovrTelekinesisTouchTechnique)
            {
                return parent.TelekinesisTouchTechnique;
            }
            else
            {
                return telekinesisTouchTechnique;
            }
        }
    }
    public List<LWTechniqueOverride> DamageOverrides
    {
        set
        {
            damageOverrides = value;
        }
        get
        {
            if (parent != null && !ovrDamageOverrides)
            {
                return parent.DamageOverrides;
            }
            else
            {
                return damageOverrides;
            }
        }
    }
    public List<LWTechniqueOverride> HeavyDamageOverrides
    {
        set
        {
            heavyDamageOverrides = value;
        }
        get
        {
            if (parent != null && !ovrHeavyDamageOverrides)
            {
                return parent.HeavyDamageOverrides;
            }
            else
            {
                return heavyDamageOverrides;
            }
        }
    }
    public LWItemTechniquePrototype DeathTechnique
    {
        set
        {
            deathTechnique = value;
        }
        get
        {
            if (parent != null && !ovrDeathTechnique)
            {
                return parent.DeathTechnique;
            }
            else
            {
                return deathTechnique;
            }
        }
    }
    public LWItemTechniquePrototype TelekinesisDeathTechnique
    {
        set
        {
            telekinesisDeathTechnique = value;
        }
        get
        {
            if (parent != null && !ovrTelekinesisDeathTechnique)
            {
                return parent.TelekinesisDeathTechnique;
            }
            else
            {
                return telekinesisDeathTechnique;
            }
        }
    }
    public List<LWTechniqueOverride> DeathOverrides
    {
        set
        {
            deathOverrides = value;
        }
        get
        {
            if (parent != null && !ovrDeathOverrides)
            {
                return parent.DeathOverrides;
            }
            else
            {
                return deathOverrides;
            }
        }
    }
    public List<LWTechniqueOverride> MissOverrides
    {
        set
        {
            missOverrides = value;
        }
        get
        {
            if (parent != null && !ovrMissOverrides)
            {
                return parent.MissOverrides;
            }
            else
            {
                return missOverrides;
            }
        }
    }
    public List<LWEnemySpecialTechniquePrototype> SpecialTechniques
    {
        set
        {
            specialTechniques = value;
        }
        get
        {
            if (parent != null && !ovrSpecialTechniques)
            {
                return parent.SpecialTechniques;
            }
            else
            {
                return specialTechniques;
            }
        }
    }
    public LWItemTechniquePrototype MissTechnique
    {
        set
        {
            missTechnique = value;
        }
        get
        {
            if (parent != null && !ovrMissTechnique)
            {
                return parent.MissTechnique;
            }
            else
            {
                return missTechnique;
            }
        }
    }
    public LWItemTechniquePrototype GetPushedTechnique
    {
        set
        {
            getPushedTechnique = value;
        }
        get
        {
            if (parent != null && !ovrGetPushedTechnique)
            {
                return parent.GetPushedTechnique;
            }
            else
            {
                return getPushedTechnique;
            }
        }
    }
    public LWItemTechniquePrototype StrangleHoldGetPushedTechnique
    {
        set
        {
            strangleHoldGetPushedTechnique = value;
        }
        get
        {
            if (parent != null && !ovrStrangleHoldGetPushedTechnique)
            {
                return parent.StrangleHoldGetPushedTechnique;
            }
            else
            {
                return strangleHoldGetPushedTechnique;
            }
        }
    }
    public LWItemTechniquePrototype IdleToClashTechnique
    {
        set
        {
            idleToClashTechnique = value;
        }
        get
        {
            if (parent != null && !ovrIdleToClashTechnique)
            {
                return parent.IdleToClashTechnique;
            }
            else
            {
                return idleToClashTechnique;
            }
        }
    }
    public LWItemTechniquePrototype AttackToClashTechnique
    {
        set
        {
            attackToClashTechnique = value;
        }
        get
        {
            if (parent != null && !ovrAttackToClashTechnique)
            {
                return parent.AttackToClashTechnique;
            }
            else
            {
                return attackToClashTechnique;
            }
        }
    }
    public LWItemTechniquePrototype DodgeTechnique
    {
        set
        {
            dodgeTechnique = value;
        }
        get
        {
            if (parent != null && !ovrDodgeTechnique)
            {
                return parent.DodgeTechnique;
            }
            else
            {
                return dodgeTechnique;
            }
        }
    }
    public LWItemTechniquePrototype ParryTechnique
    {
        set
        {
            parryTechnique = value;
        }
        get
        {
            if (parent != null && !ovrParryTechnique)
            {
                return parent.ParryTechnique;
            }
            else
            {
                return parryTechnique;
            }
        }
    }
    public LWItemTechniquePrototype CounterAttackFromClashTechnique
    {
        set
        {
            counterAttackFromClashTechnique = value;
        }
        get
        {
            if (parent != null && !ovrCounterAttackFromClashTechnique)
            {
                return parent.CounterAttackFromClashTechnique;
            }
            else
            {
                return counterAttackFromClashTechnique;
            }
        }
    }
    public LWItemTechniquePrototype CounterAttackFromDodgeTechnique
    {
        set
        {
            counterAttackFromDodgeTechnique = value;
        }
        get
        {
            if (parent != null && !ovrCounterAttackFromDodgeTechnique)
            {
                return parent.CounterAttackFromDodgeTechnique;
            }
            else
            {
                return counterAttackFromDodgeTechnique;
            }
        }
    }
    public LWItemTechniquePrototype BackInPositionTechnique
    {
        set
        {
            backInPositionTechnique = value;
        }
        get
        {
            if (parent != null && !ovrBackInPositionTechnique)
            {
                return parent.BackInPositionTechnique;
            }
            else
            {
                return backInPositionTechnique;
            }
        }
    }
    public LWItemTechniquePrototype DefenseTechnique
    {
        set
        {
            defenseTechnique = value;
        }
        get
        {
            if (parent != null && !ovrDefenseTechnique)
            {
                return parent.DefenseTechnique;
            }
            else
            {
                return defenseTechnique;
            }
        }
    }
    /// <summary>
    /// Booleans inherit like every other setting. A child whose ovrMindBlastImmune is false reports
    /// the parent's answer even when its own mindBlastImmune is true.
    /// </summary>
    public bool MindBlastImmune
    {
        set
        {
            mindBlastImmune = value;
        }
        get
        {
            if (parent != null && !ovrMindBlastImmune)
            {
                return parent.MindBlastImmune;
            }
            else
            {
                return mindBlastImmune;
            }
        }
    }
    public LWItemTechniquePrototype MindShieldTechnique
    {
        set
        {
            mindShieldTechnique = value;
        }
        get
        {
            if (parent != null && !ovrMindShieldTechnique)
            {
                return parent.MindShieldTechnique;
            }
            else
            {
                return mindShieldTechnique;
            }
        }
    }
    public LWItemTechniquePrototype FinishingDeathTechnique
    {
        set
        {
            finishingDeathTechnique = value;
        }
        get
        {
            if (parent != null && !ovrFinishingDeathTechnique)
            {
                return parent.FinishingDeathTechnique;
            }
            else
            {
                return finishingDeathTechnique;
            }
        }
    }
    public LWConsumablePowerDesc Endurance
    {
        set
        {
            endurance = value;
        }
        get
        {
            if (parent != null && !ovrEndurance)
            {
                return parent.Endurance;
            }
            else
            {
                return endurance;
            }
        }
    }
    /// <summary>
    /// On a child whose ovrHealth is false, this returns whatever the parent chain yields.
    /// MakeHealthWritable below switches this asset over to its own health field.
    /// </summary>
    public LWConsumablePowerDesc Health
    {
        set
        {
            health = value;
        }
        get
        {
            if (parent != null && !ovrHealth)
            {
                return parent.Health;
            }
            else
            {
                return health;
            }
        }
    }
    /// <summary>
    /// Passes the currently inherited Health to health.CopyFrom and then sets ovrHealth, so later
    /// reads of Health resolve to this asset's own field. Order matters: the check reads ovrHealth
    /// before it changes, and setting the flag first would skip the CopyFrom call. With no parent,
    /// or with the flag already true, only the flag is set, so a second call does nothing more.
    /// </summary>
    public void MakeHealthWritable()
    {
        if (parent != null && !ovrHealth)
        {
            health.CopyFrom(parent.Health);
        }
        ovrHealth = true;
    }
    public LWConsumablePowerDesc Kai
    {
        set
        {
            kai = value;
        }
        get
        {
            if (parent != null && !ovrKai)
            {
                return parent.Kai;
            }
            else
            {
                return kai;
            }
        }
    }
    public List<GfxDescriptor> GfxDescs
    {
        set
        {
            gfxDescs = value;
        }
        get
        {
            if (parent != null && !ovrGfxDescs)
            {
                return parent.GfxDescs;
            }
            else
            {
                return gfxDescs;
            }
        }
    }
    public LWDodgeDifficulty ClashDifficulty
    {
        set
        {
            clashDifficulty = value;
        }
        get
        {
            if (parent != null && !ovrClashDifficulty)
            {
                return parent.ClashDifficulty;
            }
            else
            {
                return clashDifficulty;
            }
        }
    }
    public bool ForceCounterAttack
    {
        set
        {
            forceCounterAttack = value;
        }
        get
        {
            if (parent != null && !ovrForceCounterAttack)
            {
                return parent.ForceCounterAttack;
            }
            else
            {
                return forceCounterAttack;
            }
        }
    }
    /// <summary>
    /// Its ovr flag sits apart from the field. The declared default NONE applies only when this
    /// asset answers for itself.
    /// </summary>
    public BuffId SpecificDebuff
    {
        set
        {
            specificDebuff = value;
        }
        get
        {
            if (parent != null && !ovrSpecificDebuff)
            {
                return parent.SpecificDebuff;
            }
            else
            {
                return specificDebuff;
            }
        }
    }
    public float SpecificDebuffProbability
    {
        set
        {
            specificDebuffProbability = value;
        }
        get
        {
            if (parent != null && !ovrSpecificDebuffProbability)
            {
                return parent.SpecificDebuffProbability;
            }
            else
            {
                return specificDebuffProbability;
            }
        }
    }
    /// <summary>
    /// This field has no initializer, unlike the action-rate fields. A fresh asset with no parent
    /// therefore reports 0 until the value is edited.
    /// </summary>
    public float DebuffProbabilityMultiplier
    {
        set
        {
            debuffProbabilityMultiplier = value;
        }
        get
        {
            if (parent != null && !ovrDebuffProbabilityMultiplier)
            {
                return parent.DebuffProbabilityMultiplier;
            }
            else
            {
                return debuffProbabilityMultiplier;
            }
        }
    }
    /// <summary>
    /// Like the other list settings, an inherited Buffs list is the ancestor's instance. Changes
    /// made through it reach every asset that inherits it.
    /// </summary>
    public List<LWBuff> Buffs
    {
        set
        {
            buffs = value;
        }
        get
        {
            if (parent != null && !ovrBuffs)
            {
                return parent.Buffs;
            }
            else
            {
                return buffs;
            }
        }
    }
    public List<LWTechniqueOverride> TechniqueOverrides
    {
        set
        {
            techniqueOverrides = value;
        }
        get
        {
            if (parent != null && !ovrTechniqueOverrides)
            {
                return parent.TechniqueOverrides;
            }
            else
            {
                return techniqueOverrides;
            }
        }
    }
    public LWCameraType CriticCamera
    {
        set
        {
            criticCamera = value;
        }
        get
        {
            if (parent != null && !ovrCriticCamera)
            {
                return parent.CriticCamera;
            }
            else
            {
                return criticCamera;
            }
        }
    }

    public void UpdateProbabilities()
    {
    }

    /// <summary>
    /// Orders the effective LootLists by descending actNumber through LootListItem.Compare, so the
    /// highest act comes first. That first entry is the one PickItem falls back to when the current
    /// act has no entry. When LootLists is inherited, the sort reorders the ancestor's list.
    /// </summary>
    public void SortList()
    {
        UpdateProbabilities();
        LootLists.Sort(EnemyStatePrototype.LootListItem.Compare);
    }

    /// <summary>
    /// Turns each entry's integer weight into its share of the sum of all weights. Example: weights
    /// 1, 3 and 4 sum to 8, so the scale is 0.125 and the entries get 0.125, 0.375 and 0.5. It
    /// reads the local dropCountList field, not the inherited DropCountList. An empty list leaves
    /// nothing to write.
    /// </summary>
    public void UpdateDropCountList()
    {
        int total = 0;
        foreach (DropNumItem item in dropCountList)
        {
            total += item.probabilityNumber;
        }

        // The scale is valid only for the weights summed in the first pass, so both passes must
        // run over the same, unchanged list.
        float probability = 1f / (float)total;

        foreach (DropNumItem item in dropCountList)
        {
            item.probability = item.probabilityNumber * probability;
        }
    }

    /// <summary>
    /// Refreshes the fractions before sorting, so each entry carries its probability to its new
    /// position. The sort puts the largest dropCount first.
    /// </summary>
    public void SortDropCountList()
    {
        UpdateDropCountList();
        dropCountList.Sort(DropNumItem.Compare);
    }

    /// <summary>
    /// Picks a drop count by cumulative probability. It draws a number, adds the entries'
    /// probability fields in list order and returns the first entry whose running sum reaches the
    /// draw. It returns 0 when the sum never does, for example on an empty list or when
    /// UpdateDropCountList has not filled in the fractions.
    /// </summary>
    public int ChooseDropCount(bool simplifiedCombat)
    {
        // With simplifiedCombat the draw is at most 0.7, so entries whose running sum starts above
        // 0.7 can no longer be picked. Because the list is sorted largest count first, this
        // removes the smallest counts. Example: counts 2, 1 and 0 with probabilities 0.2, 0.3 and
        // 0.5 give sums of 0.2, 0.5 and 1.0. A full draw picks them about 20%, 30% and 50% of the
        // time; a reduced draw picks them about 29%, 43% and 29%.
        float random = UnityEngine.Random.Range(0f, simplifiedCombat ? 0.7f : 1f);
        if (simplifiedCombat)
        {
            // Sorts the local dropCountList field in place, while the loop below walks the
            // DropCountList property. The two are the same list only when this asset has no parent
            // or sets ovrDropCountList.
            dropCountList.Sort(DropNumItem.Compare);
        }
        float total = 0f;
        foreach (DropNumItem item in DropCountList)
        {
            total += item.probability;
            // Because of >=, a draw that lands exactly on a boundary goes to the earlier entry,
            // and a draw of 0 picks the first entry even if its probability is 0.
            if (total >= random)
            {
                return item.dropCount;
            }
        }
        return 0;
    }

    /// <summary>
    /// Chooses one loot item for the current act and reports it through the ref arguments: the item
    /// prototype, its maxDroppableCount, and the item's probability multiplied by its list's
    /// probability. If no item's running sum reaches the draw, the arguments keep the values the
    /// caller passed in.
    /// </summary>
    public void PickItem(ref LWItemPrototype itemPrototype, ref int maxCount, ref float probability)
    {
        // The act comes from the application singleton and is cast to int so it can be compared
        // with each entry's actNumber.
        int act = (int)LWApplication.GetInstance().GetCurrentAct();

        bool foundAct = false;
        foreach (LootListItem lootListItem in LootLists)
        {
            if (lootListItem.actNumber == act)
            {
                foundAct = true;
            }
        }

        // When no entry matches the act, a warning is logged and the first entry's act is used
        // instead; after SortList, that is the highest act.
        if (!foundAct)
        {
            Log.LogWarning("Specific Act loot list not found! Act is {0}, enemy is {1}", act, name);
            act = LootLists[0].actNumber;
        }

        // Each entry with the chosen act is tried in turn, each with its own random draw, until
        // one yields an item. A second entry for the same act matters only when the first entry's
        // item probabilities sum to less than its draw.
        foreach (LootListItem lootListItem in LootLists)
        {
            if (lootListItem.actNumber == act)
            {
                float random = UnityEngine.Random.Range(0f, 1f);
                float total = 0f;
                foreach (EnemyLootList.ListItem item in lootListItem.lootList.items)
                {
                    total += item.probability;
                    // Example: two items with probability 0.5 each, an entry probability of 0.4
                    // and a draw of 0.7. The running sum goes 0.5 and then 1.0, so the second item
                    // is chosen and probability becomes 0.5 × 0.4 = 0.2.
                    if (total >= random)
                    {
                        itemPrototype = item.itemPrototype;
                        maxCount = item.maxDroppableCount;
                        probability = item.probability * lootListItem.probability;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inherited separately from MaxGoldDrop, so a child can change one bound and still take the
    /// other from its parent.
    /// </summary>
    public int MinGoldDrop
    {
        set
        {
            minGoldDrop = value;
        }
        get
        {
            if (parent != null && !ovrMinGoldDrop)
            {
                return parent.MinGoldDrop;
            }
            else
            {
                return minGoldDrop;
            }
        }
    }
    public int MaxGoldDrop
    {
        set
        {
            maxGoldDrop = value;
        }
        get
        {
            if (parent != null && !ovrMaxGoldDrop)
            {
                return parent.MaxGoldDrop;
            }
            else
            {
                return maxGoldDrop;
            }
        }
    }
    /// <summary>
    /// ChooseDropCount iterates this inherited view, while UpdateDropCountList and
    /// SortDropCountList work only on the local field. On a child that does not override it, the
    /// fractions read here are the ancestor's.
    /// </summary>
    public List<DropNumItem> DropCountList
    {
        set
        {
            dropCountList = value;
        }
        get
        {
            if (parent != null && !ovrDropCountList)
            {
                return parent.DropCountList;
            }
            else
            {
                return dropCountList;
            }
        }
    }
    /// <summary>
    /// PickItem and SortList go through this property, so a child without ovrLootLists picks from,
    /// and sorts, its ancestor's loot lists.
    /// </summary>
    public List<LootListItem> LootLists
    {
        set
        {
            lootLists = value;
        }
        get
        {
            if (parent != null && !ovrLootLists)
            {
                return parent.LootLists;
            }
            else
            {
                return lootLists;
            }
        }
    }

    /// <summary>
    /// One weighted drop-count entry. probabilityNumber is the editable integer weight, and
    /// probability is the fraction that UpdateDropCountList derives from it and ChooseDropCount
    /// sums.
    /// </summary>
    [Serializable]
    public class DropNumItem
    {
        public int dropCount;
        public int probabilityNumber;
        public float probability;

        /// <summary>
        /// A new entry starts with a drop count of 0 and a weight of 1, so it counts as much as any
        /// other untouched entry when the fractions are recomputed.
        /// </summary>
        public DropNumItem()
        {
            dropCount = 0;
            probabilityNumber = 1;
        }

        /// <summary>
        /// Reversed comparison: it returns 1 when left has the smaller dropCount, so List.Sort puts
        /// larger counts first. Equal counts return 0, and because List.Sort is not stable, their
        /// relative order may change.
        /// </summary>
        public static int Compare(DropNumItem left, DropNumItem right)
        {
            int result = 0;

            if (left.dropCount < right.dropCount)
            {
                result = 1;
            }
            else if (left.dropCount > right.dropCount)
            {
                result = -1;
            }

            return result;
        }
    }

    /// <summary>
    /// One loot table tied to one act. PickItem multiplies each item's probability by this entry's
    /// probability to report the combined chance.
    /// </summary>
    [Serializable]
    public class LootListItem
    {
        public EnemyLootList lootList;
        public int probabilityNumber;
        public float probability;
        public int actNumber;

        /// <summary>
        /// A new entry starts with no loot table, a weight of 1 and act 1.
        /// </summary>
        public LootListItem()
        {
            lootList = null;
            probabilityNumber = 1;
            actNumber = 1;
        }

        /// <summary>
        /// Also reversed, so sorting acts 1, 3 and 2 gives 3, 2 and 1. Entries with equal acts
        /// compare as 0 and may end up in either order.
        /// </summary>
        public static int Compare(LootListItem left, LootListItem right)
        {
            int result = 0;

            if (left.actNumber < right.actNumber)
            {
                result = 1;
            }
            else if (left.actNumber > right.actNumber)
            {
                result = -1;
            }

            return result;
        }
    }
}
