/*
 * Serializable group of transforms for hand attachment points and a storage slot for each weapon
 * kind.
 */
using System;
using UnityEngine;

[Serializable]
public class LWMountPoints
{
	public Transform mainHand;
	public Transform secondaryHand;
	public Transform shield;
	
	public Transform mainWeaponSlot;
	public Transform secondaryWeaponSlot;
	public Transform rangedWeaponSlot;
	public Transform swordOfTheSunSlot;
	public Transform shieldSlot;
}
