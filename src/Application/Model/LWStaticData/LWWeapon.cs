/*
 * Weapon item with its own durability and upgrade level, both serialized, over a prototype that
 * supplies the base stats. The prototype and the modifier manager are not serialized, so each
 * constructor and OnDeserialization rebuild them and apply the modifier set of the current
 * upgrade. The Mod properties run the base stats through that manager. Durability is sorted into
 * steps 0, 1 and 2, and these steps set the combat factor and the repair price.
 */
using System;
using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class LWWeapon : LWItem
{
    /// <summary>
    /// Not serialized: OnDeserialization recovers it from the base item prototype, and it is null
    /// if that prototype is not a weapon prototype.
    /// </summary>
    protected LWWeaponPrototype weaponPrototype;
    [SerializeThis]
    private float durability;
    [SerializeThis]
    private int level;
    /// <summary>
    /// Rebuilt by Init_ and refilled by ApplyWeaponUpgradeSet; it only ever holds the set named
    /// "Upgrade" from this class.
    /// </summary>
    private LWModifierManager modifierManager;

    /// <summary>
    /// Only creates the modifier manager; the prototype and the upgrade set are left to
    /// OnDeserialization.
    /// </summary>
    public LWWeapon()
    {
        Init_();
    }

    public LWWeapon(LWWeaponPrototype proto) : base(proto)
    {
        Init_();
        this.weaponPrototype = proto;

        // A new weapon starts at full durability and at the prototype's initial level.
        this.durability = this.weaponPrototype.maxDurability;
        this.level = this.weaponPrototype.initialLevel;
        ApplyWeaponUpgradeSet();
    }

    public override void OnDeserialization(System.Object sender)
    {
        base.OnDeserialization(sender);

        // Must come before ApplyWeaponUpgradeSet, which reads the upgrades through this prototype.
        this.weaponPrototype = itemPrototype as LWWeaponPrototype;
        ApplyWeaponUpgradeSet();
    }

    public LWModifierManager ModifierManager
    {
        get { return this.modifierManager; }
    }

    public string WeaponClassId
    {
        get { return this.weaponPrototype.weaponClass.id; }
    }

    public string GetPrefabName()
    {
        return PrefabPath;
    }

    public string Description(bool ranged)
    {
        if (ranged)
        {
            // Ammo level comes from the current player's equipment, keyed by this weapon's class
            // id.
            return string.Format("{0} L{1:D} ammo L{2:D}", Prototype.name, Level, LWApplication.GetInstance().CurrentPlayerState.Equipment.GetProjectileLevel(WeaponClassId));
        }
        return string.Format("{0} L{1:D}", Prototype.name, Level);
    }

    // Base values
    public float Damage
    {
        get { return this.weaponPrototype.damage; }
    }

    public float Armor
    {
        get { return this.weaponPrototype.armor; }
    }

    // Values with the weapon modifiers (upgrades, weapon skill...) applied
    public float DamageMod
    {
        get { return this.modifierManager.ApplyValueModifiersInStandardOrder(this.weaponPrototype.damage, LWTargetAttribute.WEAPON_DAMAGE, true); }
    }

    public float ArmorMod
    {
        get { return this.modifierManager.ApplyValueModifiersInStandardOrder(this.weaponPrototype.armor, LWTargetAttribute.WEAPON_ARMOR, true); }
    }

    public float ArmorAmountMod
    {
        // Armor is a percentage turned into a fraction and capped at 1: ArmorMod 35 gives 0.35,
        // and 150 gives 1.0.
        get { return Mathf.Min(ArmorMod * 0.01f, 1.0f); }
    }

    public float CriticProbabilityMod
    {
        get { return this.modifierManager.ApplyValueModifiersInStandardOrder(this.weaponPrototype.criticProbability, LWTargetAttribute.WEAPON_CRITIC_PROBABILITY, true); }
    }

    public float DebuffProbabilityMod
    {
        get { return this.modifierManager.ApplyValueModifiersInStandardOrder(this.weaponPrototype.debuffProbability, LWTargetAttribute.WEAPON_DEBUFF_PROBABILITY, true); }
    }

    public BuffId WeaponSpecificDebuff
    {
        get { return this.weaponPrototype.weaponSpecificDebuff; }
    }

    public float WeaponSpecificDebuffProbabilityMod
    {
        get { return this.modifierManager.ApplyValueModifiersInStandardOrder(this.weaponPrototype.weaponSpecificDebuffProbability, LWTargetAttribute.WEAPON_SPECIFIC_DEBUFF_PROBABILITY, true); }
    }

    // Durability
    public override bool CanBeDamaged
    {
        // A prototype with zero max durability makes the weapon impossible to damage.
        get { return this.MaxDurability > 0.0f; }
    }

    public override bool NeedsRepair
    {
        get { return this.durability < MaxDurability; }
    }

    public override int RepairPrice
    {
        get
        {
            Registry _registry = LWApplication.GetInstance().Settings;
            // A missing setting reads as 0, which makes the repair free.
            float _damagedPriceFactor = _registry.GetFloat("Book/Items/RepairDamagedPriceFactor", 0);
            float _brokenPriceFactor = _registry.GetFloat("Book/Items/RepairBrokenPriceFactor", 0);
            int _step = GetDurabilityStep();
            float _factor = 0;

            // Step 2 at full durability matches no branch, so the factor stays 0 and the price is
            // 0.
            if (_step == 2 && NeedsRepair)
            {
                // Above half durability the factor falls from the damaged factor at half to 0 at
                // full: with max 100 and durability 75, t = (0.75 - 0.5) * 2 = 0.5, giving half
                // the damaged factor.
                _factor = Mathf.Lerp(_damagedPriceFactor, 0, ((this.durability / this.MaxDurability) - 0.5f) * 2f);
            }
            else if (_step == 1)
            {
                _factor = _damagedPriceFactor;
            }
            else if (_step == 0)
            {
                _factor = _brokenPriceFactor;
            }

            // Rounds up, so with Price 90 and factor 0.25 the result is 22.5, which becomes 23.
            return Mathf.CeilToInt(Price * _factor);
        }
    }

    public float MaxDurability
    {
        get { return this.weaponPrototype.maxDurability; }
    }

    public float Durability
    {
        get { return this.durability; }
        // Keeps durability within 0 to MaxDurability; a value of -5 is stored as 0.
        set { this.durability = Mathf.Clamp(value, 0.0f, this.MaxDurability); }
    }

    public override void Repair()
    {
        this.durability = this.MaxDurability;
    }

    /// <summary>
    /// Indexed by durability step.
    /// </summary>
    /// <returns>The durability step.</returns>
    public override int GetDurabilityStep()
    {
        // With max 100: 0 gives step 0, 1 to 50 gives step 1, and anything above 50 or full gives
        // step 2. With max 0 the result is always 2.
        if (this.durability < this.MaxDurability)
        {
            if (this.durability == 0.0f)
            {
                return 0;
            }
            else if (this.durability <= this.MaxDurability * 0.5f)
            {
                return 1;
            }
            return 2;
        }
        return 2;
    }

    public float GetDurabilityFactor()
    {
        int _step = GetDurabilityStep();
        switch (_step)
        {
        case 0:
            return 0.3f;
        case 1:
            return 0.6f;
        case 2:
            return 1.0f;
        default:
            // Steps outside 0 to 2 cannot come from GetDurabilityStep above; the switch logs them
            // and returns 0.
            Log.LogWarning("Invalid durability step: {0:D}", _step);
            return 0.0f;
        }
    }

    // Upgrades
    public override int Level
    {
        get { return this.level; }
    }

    public override bool IsUpgradable
    {
        // Upgrades are indexed by level, so the next index must exist: with 3 upgrades, level 1
        // can upgrade (2 < 3) but level 2 cannot.
        get { return this.weaponPrototype.upgrades != null && this.level + 1 < this.weaponPrototype.upgrades.Count; }
    }

    public override LWItemUpgrade GetNextItemUpgrade()
    {
        if (IsUpgradable)
        {
            return this.weaponPrototype.upgrades[this.level + 1];
        }
        return null;
    }

    public override LWItemUpgrade GetCurrentItemUpgrade()
    {
        if (this.weaponPrototype.upgrades != null && this.level < this.weaponPrototype.upgrades.Count)
        {
            return this.weaponPrototype.upgrades[this.level];
        }
        return null;
    }

    public void Upgrade()
    {
        if (IsUpgradable)
        {
            this.level++;
            // Swaps the modifier set so the Mod properties reflect the new level at once.
            ApplyWeaponUpgradeSet();
        }
    }

    /// <summary>
    /// Projectile level of saves older than the per weapon class projectile levels: the ammo followed the weapon level.
    /// </summary>
    public int GetLegacyProjectileLevel()
    {
        return this.level;
    }

    private void ApplyWeaponUpgradeSet()
    {
        // Removing the old set first keeps only one upgrade set active after each level change.
        this.modifierManager.RemoveModifierSet("Upgrade");
        LWItemUpgrade upgrade = GetCurrentItemUpgrade();
        if (upgrade != null && upgrade.weaponUpgradeSet != null)
        {
            this.modifierManager.AddModifierSet("Upgrade", upgrade.weaponUpgradeSet);
        }
    }

    private void Init_()
    {
        // The base setup runs before the weapon's own modifier manager is created.
        base.Init_();
        this.modifierManager = new LWModifierManager();
    }
}
