/*
 * Weapon item asset holding combat stats, upgrades, a starting level and its weapon class;
 * Instantiate wraps it in a new LWWeapon.
 */
using System.Collections.Generic;
using UnityEngine;

public class LWWeaponPrototype : LWItemPrototype
{
    public float damage;
    public float armor;
    public float maxDurability;
    public float debuffProbability;
    public float criticProbability;
	public BuffId weaponSpecificDebuff = BuffId.NONE;
    public float weaponSpecificDebuffProbability;
	public List<LWItemUpgrade> upgrades;
	public int initialLevel;
	public LWWeaponClassPrototype weaponClass;

    public override LWItem Instantiate()
    {
        return new LWWeapon(this);
    }
}
