/*
 * Item prototype storing outfit stats; Instantiate passes the prototype itself to a new LWOutfit.
 */
using UnityEngine;

public class LWOutfitPrototype : LWItemPrototype
{
    public string armorName;
    public float armor;
    public float maxDurability;
    public string nextOutfit;
    public string belt;
    public int level;
    public LWItemUpgrade upgrade;
    
    public override LWItem Instantiate()
    {
        // Each call creates a separate LWOutfit object.
        return new LWOutfit(this);
    }
	
	
}
