/*
 * Serializable starting equipment: one outfit, three weapon slots, a necklace, any number of rings
 * and bags, a backpack, a merchant chest and a gold amount.
 */
using System;



[Serializable]
public class LWEquipmentDesc
{
    public LWOutfitPrototype outfit;
    public LWWeaponPrototype swordOfTheSun;
	public LWWeaponPrototype secondaryWeapon;
    public LWWeaponPrototype rangedWeapon;
	public LWJewelPrototype necklace;
    public LWJewelPrototype[] rings;
    public LWItemContainerPrototype backpack;
	public LWItemContainerPrototype[] bags;

	
	public LWInfiniteItemContainerPrototype merchantInfiniteChest;
    public int gold;
}
