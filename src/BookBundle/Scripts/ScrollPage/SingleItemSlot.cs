/*
 * Ties the slot to one Equipment member chosen by itemType. GetContent and SetContent switch on
 * that type, and Drop, RemoveContent and GetDropRemainder build on them. A drop swaps the dropped
 * item in and hands back the previous one as the remainder. CanAcceptDrop admits only an item of
 * the right kind, by type and tag, in a stack of one. The normal icon scale comes from the
 * inspector field; the dragged scales come from settings and default to 0.
 */
using UnityEngine;

/// <summary>
/// An inventory slot holding one equipped item: the armour, a weapon, the necklace or a ring.
/// </summary>
public class SingleItemSlot : InventorySlot
{
	/// <summary>
	/// Ring2 is reached only through the default branches, so any value added after it would act as
	/// the second ring in every switch.
	/// </summary>
	public enum ItemType
	{
		Armor,
		MainWeapon,
		OffHandWeapon,
		RangedWeapon,
		Necklace,
		Ring1,
		Ring2
	}

	public ItemType itemType;
	public float iconScaleFactor;

	public override LWItem GetContent()
	{
		switch (itemType) {
		case ItemType.Armor:
			return Equipment.Outfit;
		case ItemType.MainWeapon:
			return Equipment.MainWeapon;
		case ItemType.OffHandWeapon:
			return Equipment.SecondaryWeapon;
		case ItemType.RangedWeapon:
			return Equipment.RangedWeapon;
		case ItemType.Necklace:
			return Equipment.Necklace;
		case ItemType.Ring1:
			return Equipment.GetRing(0);
		default:
			return Equipment.GetRing(1);
		}
	}

	/// <summary>
	/// The as casts turn an item of the wrong type into null, which empties the slot instead of
	/// throwing; CanAcceptDrop is what screens drops first.
	/// </summary>
	public override void SetContent(LWItem item)
	{
		switch (itemType) {
		case ItemType.Armor:
			Equipment.Outfit = item as LWOutfit;
			break;
		case ItemType.MainWeapon:
			Equipment.MainWeapon = item as LWWeapon;
			break;
		case ItemType.OffHandWeapon:
			Equipment.SecondaryWeapon = item as LWWeapon;
			break;
		case ItemType.RangedWeapon:
			Equipment.RangedWeapon = item as LWWeapon;
			break;
		case ItemType.Necklace:
			Equipment.Necklace = item as LWJewel;
			break;
		case ItemType.Ring1:
			Equipment.SetRing(0, item as LWJewel);
			break;
		default:
			Equipment.SetRing(1, item as LWJewel);
			break;
		}
	}

	public override LWItem RemoveContent()
	{
		LWItem item = GetContent();
		SetContent(null);
		return item;
	}

	public override bool CanAcceptDrop(LWItem droppedItem)
	{
		// An item whose StackCounter is above 1 is refused even if its kind fits.
		return IsAllowedContent(droppedItem) && droppedItem.StackCounter == 1;
	}

	public override LWItem GetDropRemainder(LWItem droppedItem)
	{
		// Matches Drop: the item now in the slot is what the player gets back.
		return GetContent();
	}

	public override bool IsAllowedRemainder(LWItem item)
	{
		return IsAllowedContent(item);
	}

	// Only the jewels may be taken off; the armour and the weapons are always worn (the 3D model and the character sheet show them).
	public override bool CanBeEmpty()
	{
		switch (itemType) {
		case ItemType.Necklace:
		case ItemType.Ring1:
		case ItemType.Ring2:
			return true;
		default:
			return false;
		}
	}

	public override LWItem Drop(LWItem droppedItem)
	{
		// E.g. dropping a sword on a slot holding an axe equips the sword and returns the axe; on
		// an empty ring slot it returns null.
		LWItem remainder = GetContent();
		SetContent(droppedItem);
		return remainder;
	}

	protected override float GetIconScaleFactor()
	{
		return iconScaleFactor;
	}

	protected override float GetIconDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/SingleItemSlot/IconDraggedScaleFactor", 0f);
	}

	protected override float GetFillerDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/SingleItemSlot/FillerDraggedScaleFactor", 0f);
	}

	private bool IsAllowedContent(LWItem item)
	{
		switch (itemType) {
		case ItemType.Armor:
			return item is LWOutfit;
		case ItemType.MainWeapon:
			return item is LWWeapon && item.HasTag(ItemTag.MainWeapon);
		case ItemType.OffHandWeapon:
			return item is LWWeapon && item.HasTag(ItemTag.SecondaryWeapon);
		case ItemType.RangedWeapon:
			return item is LWWeapon && item.HasTag(ItemTag.RangedWeapon);
		case ItemType.Necklace:
			// Jewel slots check only the tag, not the item's class.
			return item.HasTag(ItemTag.Necklace);
		default:
			return item.HasTag(ItemTag.Ring);
		}
	}
}
