/*
 * An outfit item that wraps an outfit prototype and keeps its own durability, held between zero
 * and the prototype's maximum. Durability maps to three steps (0 when empty, 1 at or below half, 2
 * above half), and that step drives both the repair price and a stat multiplier. The repair price
 * uses price factors read from the application settings. Upgrade data comes from the prototype
 * named in nextOutfit, loaded from Resources. Only durability is marked for serialization, so
 * after loading, the typed prototype reference is rebuilt from the base item's prototype.
 */
using System;

using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class LWOutfit : LWItem {
    protected LWOutfitPrototype outfitPrototype;
    [SerializeThis]
    private float durability;
    private LWOutfit upgradedOutfitInstance;

    public LWOutfit() {
        Init_();
    }

    public LWOutfit(LWOutfitPrototype proto) : base(proto) {
        Init_();
        this.outfitPrototype = proto;

        // New outfits start at full durability, so NeedsRepair is false and the step is 2.
        this.durability = this.outfitPrototype.maxDurability;
    }

    public override void OnDeserialization(System.Object sender) {
        base.OnDeserialization(sender);

        // The typed reference is rebuilt from the base prototype; if that is not an
        // LWOutfitPrototype, outfitPrototype becomes null.
        this.outfitPrototype = itemPrototype as LWOutfitPrototype;
    }

    public override bool CanBeDamaged
    {
        get { return true; }
    }

    public override bool NeedsRepair {
        get { return this.durability < MaxDurability; }
    }

    public override int RepairPrice {
        get {
            Registry _registry = LWApplication.GetInstance().Settings;
            // Both factors default to 0 when the setting is missing, which makes repair free.
            float _damagedPriceFactor =_registry.GetFloat("Book/Items/RepairDamagedPriceFactor", 0);
            float _brokenPriceFactor = _registry.GetFloat("Book/Items/RepairBrokenPriceFactor", 0);
            int _step = GetDurabilityStep();
            float _factor = 0;

            if( _step == 2 && NeedsRepair)
            {
                // In step 2 the durability ratio r lies in (0.5, 1), and t = (r - 0.5) * 2. For
                // example, 75 of 100 gives t = 0.5, so the factor is halfway between the damaged
                // factor and 0.
                _factor = Mathf.Lerp(_damagedPriceFactor, 0, ((this.durability / this.MaxDurability) - 0.5f) * 2f);
            }
            else if( _step == 1 )
            {
                _factor = _damagedPriceFactor;
            }
            else if( _step == 0 )
            {
                _factor = _brokenPriceFactor;
            }

            // CeilToInt rounds up, so with Price 10 and a factor of 0.25 the cost is 3. Full
            // durability gives step 2 with NeedsRepair false, so the factor is 0.
            return Mathf.CeilToInt(Price * _factor);
        }
    }

    public string ArmorName {
        get { return this.outfitPrototype.armorName; }
    }

    public float Armor {
        get { return this.outfitPrototype.armor; }
    }

    public float ArmorAmount {
        // Armor is read as a percentage and capped: 40 gives 0.4, and 150 gives 1.
        get { return Mathf.Min(this.Armor * 0.01f, 1.0f); }
    }

    public LWOutfitPrototype NextOutfitPrototype {
        // Loads the asset on every access and yields null if it is missing or of another type.
        get { return Resources.Load(this.outfitPrototype.nextOutfit, typeof(LWOutfitPrototype)) as LWOutfitPrototype; }
    }

    public LWOutfit UpgradedOutfitInstance {
        get { return this.upgradedOutfitInstance; }
        set { this.upgradedOutfitInstance = value; }
    }

    public override LWItemUpgrade GetNextItemUpgrade() {
        if( IsUpgradable ) {
            // Returns the next prototype's upgrade, not the current one.
            return NextOutfitPrototype.upgrade;
        }
        return null;
    }

    public override LWItemUpgrade GetCurrentItemUpgrade() {
        return this.outfitPrototype.upgrade;
    }

    public float MaxDurability {
        get { return this.outfitPrototype.maxDurability; }
    }

    public float Durability {
        get { return this.durability; }
        // The setter clamps, so -5 becomes 0. The constructor and Repair write the field directly
        // and skip this clamp.
        set { this.durability = Mathf.Clamp(value, 0.0f, this.MaxDurability); }
    }

    public override int Level {
        get { return this.outfitPrototype.level; }
    }

    public LWItemContainerPrototype BeltPrototype {
        get { return Resources.Load(this.outfitPrototype.belt, typeof(LWItemContainerPrototype)) as LWItemContainerPrototype; }
    }

    public override void Repair() {
        this.durability = this.MaxDurability;
    }

    /// <summary>
    /// Indexed by durability step.
    /// </summary>
    /// <returns>The durability step.</returns>
    public override int GetDurabilityStep() {
        // With a maximum of 100: 0 gives step 0, 50 gives step 1, and 51 or 100 gives step 2.
        if(this.durability < this.MaxDurability) {
            if(this.durability == 0.0f) {
                return 0;
            }
            else if(this.durability <= this.MaxDurability * 0.5f) {
                return 1;
            }
            return 2;
        }
        return 2;
    }

    public float GetDurabilityFactor() {
        int _step = GetDurabilityStep();
        // Maps steps 0, 1 and 2 to multipliers of 0.3, 0.6 and 1.0.
        switch(_step) {
        case 0:
            return 0.3f;
        case 1:
            return 0.6f;
        case 2:
            return 1.0f;
        default:
            Log.LogWarning("Invalid durability step: {0:D}", _step);
            return 0.0f;
        }
    }

    public override bool IsUpgradable {
        get { return !String.IsNullOrEmpty(this.outfitPrototype.nextOutfit); }
    }

    private void Init_() {
        base.Init_();
    }

    public string GetStats() {
        string _result = string.Empty;
        _result += "Level: " + Level +"\n";
        _result += "Durability: " + this.durability +"\n";

        return _result;
    }
}
