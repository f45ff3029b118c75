/*
 * Shows a one-item sample of the ammo that fits the equipped ranged weapon: arrows when it has the
 * CrossBow tag, knives when it has the Scabbard tag, at the projectile level that Equipment stores
 * for that weapon class. GetContent rebuilds the cached sample only when IsAmmoSampleInvalid
 * rejects it. Dropping an item does not move it into the slot. Drop goes through SetContent, which
 * copies the dropped item's prototype and records its level as the preferred projectile level.
 * Content can never be removed.
 */
using UnityEngine;

public class WeaponAmmoSlot : InventorySlot
{
	public float iconScaleFactor;
	public WeaponType weaponType;
	
	/// <summary>
	/// Copy built from a prototype with StackCounter 1, never one of the inventory's own stacks;
	/// null while no matching ammo is in stock.
	/// </summary>
	private LWItem ammoSample;
	
	public bool canBeEmpty = true;
	
	public enum WeaponType
	{
		None,
		RangedWeapon
	}

	public override LWItem GetContent()
	{
		if (IsAmmoSampleInvalid())
		{
			// Cleared first, so the slot reads as empty unless a matching item is found below.
			ammoSample = null;
			
			LWItem instance = null;
			
			LWWeapon weapon = Equipment.RangedWeapon;
			int preferredLevel = Equipment.GetProjectileLevel(weapon.WeaponClassId);
			
			if (weapon.HasTag(ItemTag.CrossBow))
			{
				instance = Equipment.GetItem<LWItem>(ItemTag.Arrow, preferredLevel, false);
			}
			else if (weapon.HasTag(ItemTag.Scabbard))
			{
				instance = Equipment.GetItem<LWItem>(ItemTag.Knife, preferredLevel, false);
			}
			
			// For any weapon without the CrossBow or Scabbard tag, instance stays null. The sample
			// then stays null, and every later call tries the lookup again.
			if (instance != null)
			{
				ammoSample = instance.Prototype.Instantiate();
				ammoSample.StackCounter = 1;
			}
		}
		
		return ammoSample;
	}
	
	public override LWItem RemoveContent()
	{
		throw new System.Exception(string.Format("Can't remove content from {0}", name));
	}
	
	public override void SetContent(LWItem item)
	{
		if (item != null)
		{
			ammoSample = item.Prototype.Instantiate();
			ammoSample.StackCounter = 1;
			
			// Storing the level makes IsAmmoSampleInvalid's level check pass, so the next
			// GetContent keeps this sample rather than rebuilding it.
			Equipment.SetProjectileLevel(Equipment.RangedWeapon.WeaponClassId, ammoSample.Level);
		}
		else
		{
			throw new System.Exception(string.Format("{0} can't accept null content!", name));
		}
	}
	
	public override bool CanAcceptDrop(LWItem droppedItem)
	{
		if (!IsAllowedContent(droppedItem))
		{
			return false;
		}
		
		// Refuses a drop at the level already shown: with a sample at level 2, a level 2 arrow
		// returns false and a level 3 arrow returns true.
		return (IsAmmoSampleInvalid() || droppedItem.Level != ammoSample.Level);
	}
	
	public override LWItem GetDropRemainder(LWItem droppedItem)
	{
		return null;
	}

	public override bool IsAllowedRemainder(LWItem item)
	{
		return IsAllowedContent(item);
	}
	
	public override bool CanBeEmpty()
	{
		return canBeEmpty;
	}
	
	/// <summary>
	/// Returns null because nothing of the dropped item is taken; only its prototype and level are
	/// used.
	/// </summary>
	public override LWItem Drop(LWItem droppedItem)
	{
		SetContent(droppedItem);
		return null;
	}
	
	protected override float GetIconScaleFactor()
	{
		return iconScaleFactor;
	}
	
	protected override float GetIconDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/WeaponAmmoSlot/IconDraggedScaleFactor", 0f);
	}
	
	protected override float GetFillerDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/WeaponAmmoSlot/FillerDraggedScaleFactor", 0f);
	}
	
	protected override InventorySlot.InventorySlotAppearance GetInPlaceSelectedAppearance()
	{
		return new InPlaceSelectedAppearance(this);
	}
	
	/// <summary>
	/// An unequipped or untagged ranged weapon allows no content at all.
	/// </summary>
	private bool IsAllowedContent(LWItem item)
	{
		if (Equipment.RangedWeapon.HasTag(ItemTag.CrossBow))
		{
			return item.HasTag(ItemTag.Arrow);
		}
		else if (Equipment.RangedWeapon.HasTag(ItemTag.Scabbard))
		{
			return item.HasTag(ItemTag.Knife);
		}
		
		return false;
	}
	
	/// <summary>
	/// Invalid when there is no sample, when its level differs from the stored preferred level,
	/// when its tag does not fit the weapon, or when no stock remains at that level.
	/// </summary>
	private bool IsAmmoSampleInvalid()
	{
		if (ammoSample == null)
		{
			return true;
		}
		
		if (ammoSample.Level != Equipment.GetProjectileLevel(Equipment.RangedWeapon.WeaponClassId))
		{
			return true;
		}
		
		if (Equipment.RangedWeapon.HasTag(ItemTag.CrossBow))
		{
			if (!ammoSample.HasTag(ItemTag.Arrow))
			{
				return true;
			}
			
			// A zero count makes GetContent look again. That lookup finds nothing, so the slot
			// shows empty once the last arrow of the preferred level is gone.
			if (Equipment.GetItemCount(ItemTag.Arrow, Equipment.GetProjectileLevel(Equipment.RangedWeapon.WeaponClassId), false) == 0)
			{
				return true;
			}
		}
		
		if (Equipment.RangedWeapon.HasTag(ItemTag.Scabbard))
		{
			if (!ammoSample.HasTag(ItemTag.Knife))
			{
				return true;
			}
			
			if (Equipment.GetItemCount(ItemTag.Knife, Equipment.GetProjectileLevel(Equipment.RangedWeapon.WeaponClassId), false) == 0)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public class InPlaceSelectedAppearance : InventorySlot.InPlaceSelectedAppearance
	{
		public InPlaceSelectedAppearance(WeaponAmmoSlot owner) : base(owner)
		{
		}

		protected override Vector3 GetFillerLocalScale()
		{
			// The selected filler is drawn 1.25 times the glow scale.
			return wu.FillerGlowScale * 1.25f;
		}
	}
}
