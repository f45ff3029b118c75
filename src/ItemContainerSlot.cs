/*
 * Binds an inventory slot to one of the equipment's three container places: the backpack or one of
 * two bags. GetContent reads and SetContent writes, refusing the backpack; RemoveContent, Drop and
 * GetDropRemainder are built on these two, and a drop's remainder is the container the slot held
 * before.
 */
using System;
using UnityEngine;

public class ItemContainerSlot : InventorySlot
{
	public enum ContainerType
	{
		Backpack,
		Bag1,
		Bag2
	}

	public ContainerType containerType;

	public override LWItem GetContent()
	{
		switch (containerType)
		{
		case ContainerType.Backpack:
			return Equipment.Backpack;
		case ContainerType.Bag1:
			return Equipment.GetBag(0);
		default:
			return Equipment.GetBag(1);
		}
	}

	public override void SetContent(LWItem item)
	{
		switch (containerType)
		{
		case ContainerType.Bag1:
			Equipment.SetBag(0, item as LWItemContainer);
			break;
		case ContainerType.Bag2:
			Equipment.SetBag(1, item as LWItemContainer);
			break;
		default:
			throw new Exception("Cannot set content of the backpack slot");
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
		// The backpack slot cannot be emptied, so it refuses every drop, which keeps SetContent
		// from throwing.
		if (!CanBeEmpty() || !IsAllowedRemainder(droppedItem))
		{
			return false;
		}

		// a bag can replace only an empty bag
		var current = GetContent() as LWItemContainer;
		// A null current means the slot holds no bag, so any bag may go in.
		return current == null || current.UsedSlots == 0;
	}

	public override LWItem GetDropRemainder(LWItem droppedItem)
	{
		return Drop(droppedItem, true);
	}

	public override bool IsAllowedRemainder(LWItem item)
	{
		return item is LWItemContainer && item.HasTag(ItemTag.Bag);
	}

	public override bool CanBeEmpty()
	{
		return containerType != ContainerType.Backpack;
	}

	public override LWItem Drop(LWItem droppedItem)
	{
		return Drop(droppedItem, false);
	}

	protected override float GetIconScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ItemContainerSlot/IconScaleFactor", 0f);
	}

	protected override float GetIconDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ItemContainerSlot/IconDraggedScaleFactor", 0f);
	}

	protected override float GetFillerDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/ItemContainerSlot/FillerDraggedScaleFactor", 0f);
	}

	/// <summary>
	/// With simulate true the slot is left unchanged, so GetDropRemainder only reports which bag a
	/// real Drop would hand back.
	/// </summary>
	private LWItem Drop(LWItem droppedItem, bool simulate)
	{
		LWItem remainder = GetContent();

		if (simulate == false)
		{
			SetContent(droppedItem);
		}

		return remainder;
	}
}
