/*
 * Serves as an inventory slot that views one position of an item container. ConfigSlot binds the
 * container and the index, and content reads, writes, removals and drops all go through that
 * container at that index. A drop either fills an empty slot, merges into a same-prototype stack
 * that has room, or swaps with the current item, and it hands back whatever no longer fits. A
 * simulate flag lets the same code predict that remainder without changing anything. Nested
 * appearance classes set the alphas, sprites and scales for each slot state, and each appearance
 * factory builds a fresh one on every request.
 */
using System;
using UnityEngine;

public class BagContentSlot : InventorySlot
{

	#region Appearances

	/// <summary>
	/// Covers the slot with the disabler sprite while it is in the disabled state, and hides the
	/// sprite again on exit.
	/// </summary>
	private class DisabledAppearance : InventorySlotAppearance
	{
		protected BagContentSlot owner;

		public DisabledAppearance(BagContentSlot owner) : base(owner)
		{
			this.owner = owner;
		}

		public override void OnEnterState()
		{
			base.OnEnterState();
			ShowDisabler();
		}

		public override void OnExitState()
		{
			base.OnExitState();
			HideDisabler();
		}

		public void ShowDisabler()
		{
			owner.disabler.gameObject.SetActive(true);
			owner.disabler.color = ChangeAlpha(owner.disabler.color, 1f);
		}

		public void HideDisabler()
		{
			owner.disabler.gameObject.SetActive(false);
			owner.disabler.color = ChangeAlpha(owner.disabler.color, 0f);
		}
	}

	/// <summary>
	/// Base for the in-place states. Every alpha hook here returns 0, so the highlight background,
	/// stack counter and durability display stay hidden unless a subclass raises them. The stack
	/// value and durability step come from the slot's current item.
	/// </summary>
	public class InPlaceAppearance : InventorySlotAppearance
	{
		protected BagContentSlot owner;

		public InPlaceAppearance(BagContentSlot owner) : base(owner)
		{
			this.owner = owner;
		}

		public override void OnEnterState()
		{
			base.OnEnterState();

			SetHighlightBkg();
			SetStackCounter();
			SetDurabilityRoot();
		}

		/// <summary>
		/// A content change refreshes the stack counter and durability, but not the highlight
		/// background, because that alpha comes from a constant and not from the item.
		/// </summary>
		public override void OnContentChanged()
		{
			base.OnContentChanged();
			SetStackCounter();
			SetDurabilityRoot();
		}

		public override void OnExitState()
		{
			base.OnExitState();
			DisableHighlightBkg();
			DisableStackCounter();
			DisableDurabilityRoot();
		}

		public void SetStackCounter()
		{
			owner.stackCounter.SetHighlightAlpha(GetStackHighlightAlpha());
			owner.stackCounter.SetBackgroundAlpha(GetStackBackgroundAlpha());
			owner.stackCounter.SetLabelAlpha(GetStackLabelAlpha());
			owner.stackCounter.SetStackValue(GetStackValue());
		}

		/// <summary>
		/// durabilityRoot may be unassigned, so it is null-checked here and in
		/// DisableDurabilityRoot. stackCounter and highlightBkg have no such check and must be set.
		/// </summary>
		public void SetDurabilityRoot()
		{
			if(owner.durabilityRoot != null) {
				owner.durabilityRoot.SetHighlightAlpha(GetDurabilityHighlightAlpha());
				owner.durabilityRoot.SetBackgroundAlpha(GetDurabilityBackgroundAlpha());
				owner.durabilityRoot.SetIconAlpha(GetDurabilityIconAlpha());
				owner.durabilityRoot.SetDurabilityStep(GetDurabilityStep());
			}
		}

		public void DisableStackCounter()
		{
			owner.stackCounter.SetEnabled(false);
		}

		public void DisableDurabilityRoot()
		{
			if(owner.durabilityRoot != null) {
				// Ideally, I could call SetEnabled(false) on durabilityRoot, but
				// that requires a few other guys, who are (sometimes) disabled,
				// to refresh their settings and that's a lot more work for much
				// less benefit. Thus, I just disable this element's visual appearance
				owner.durabilityRoot.SetHighlightAlpha(0f);
				owner.durabilityRoot.SetBackgroundAlpha(0f);
				owner.durabilityRoot.SetIconAlpha(0f);
			}
		}

		public void SetHighlightBkg()
		{
			owner.highlightBkg.color = ChangeAlpha(owner.highlightBkg.color, GetHighlightBkgAlpha());
		}

		public void DisableHighlightBkg()
		{
			owner.highlightBkg.color = ChangeAlpha(owner.highlightBkg.color, 0f);
		}

		protected virtual float GetHighlightBkgAlpha()
		{
			return 0f;
		}

		protected virtual int GetStackValue()
		{
			return owner.GetContent().StackCounter;
		}

		protected virtual float GetStackLabelAlpha()
		{
			return 0f;
		}

		protected virtual float GetStackHighlightAlpha()
		{
			return 0f;
		}

		protected virtual float GetStackBackgroundAlpha()
		{
			return 0f;
		}

		protected virtual int GetDurabilityStep()
		{
			return owner.GetContent().GetDurabilityStep();
		}

		protected virtual float GetDurabilityIconAlpha()
		{
			return 0f;
		}

		protected virtual float GetDurabilityHighlightAlpha()
		{
			return 0f;
		}

		protected virtual float GetDurabilityBackgroundAlpha()
		{
			return 0f;
		}
	}

	/// <summary>
	/// The resting look: default filler and icon at full alpha, and the stack counter and
	/// durability display fully shown, with the highlight background left at 0.
	/// </summary>
	public class InPlaceDeemphasizedAppearance : InPlaceAppearance
	{

		public InPlaceDeemphasizedAppearance(BagContentSlot owner) : base(owner)
		{
		}

		protected override string GetFillerSpriteName()
		{
			return owner.FillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha()
		{
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale()
		{
			return owner.FillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas()
		{
			return owner.IconDefaultAtlas;
		}

		protected override string GetIconSpriteName()
		{
			return owner.IconDefaultSpriteName;
		}

		protected override float GetIconAlpha()
		{
			return 1f;
		}

		protected override Vector3 GetIconLocalScale()
		{
			return owner.IconDefaultScale;
		}

		protected override float GetStackLabelAlpha()
		{
			return 1f;
		}

		protected override float GetStackHighlightAlpha()
		{
			return 1f;
		}

		protected override float GetStackBackgroundAlpha()
		{
			return 1f;
		}

		protected override float GetDurabilityIconAlpha()
		{
			return 1f;
		}

		protected override float GetDurabilityHighlightAlpha()
		{
			return 1f;
		}

		protected override float GetDurabilityBackgroundAlpha()
		{
			return 1f;
		}
	}

	/// <summary>
	/// Like the de-emphasized state but dimmer: the stack label and durability icon are at half
	/// alpha, their backgrounds at full, and their highlights stay at the inherited 0.
	/// </summary>
	public class InPlaceFadedAppearance : InPlaceAppearance
	{

		public InPlaceFadedAppearance(BagContentSlot owner) : base(owner)
		{
		}

		protected override string GetFillerSpriteName()
		{
			return owner.FillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha()
		{
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale()
		{
			return owner.FillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas()
		{
			return owner.IconDefaultAtlas;
		}

		protected override string GetIconSpriteName()
		{
			return owner.IconDefaultSpriteName;
		}

		protected override float GetIconAlpha()
		{
			return 1f;
		}

		protected override Vector3 GetIconLocalScale()
		{
			return owner.IconDefaultScale;
		}

		protected override float GetStackBackgroundAlpha()
		{
			return 1f;
		}

		protected override float GetStackLabelAlpha()
		{
			return 0.5f;
		}

		protected override float GetDurabilityIconAlpha()
		{
			return 0.5f;
		}

		protected override float GetDurabilityBackgroundAlpha()
		{
			return 1f;
        }
	}

	/// <summary>
	/// The only state here that raises the highlight background. It also switches the filler and
	/// icon to the glow sprites, uses the pressed icon atlas, and enlarges the icon to 1.07 times
	/// its glow scale.
	/// </summary>
	public class InPlaceSelectedAppearance : InPlaceAppearance
	{

		public InPlaceSelectedAppearance(BagContentSlot owner) : base(owner)
		{
		}

		protected override float GetHighlightAlpha()
		{
			return 1f;
		}

		protected override string GetFillerSpriteName()
		{
			return owner.FillerGlowSpriteName;
		}

		protected override float GetFillerAlpha()
		{
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale()
		{
			return owner.FillerGlowScale;
		}

		protected override UIAtlas GetIconAtlas()
		{
			return owner.IconPressedAtlas;
		}

		protected override string GetIconSpriteName()
		{
			return owner.IconGlowSpriteName;
		}

		protected override float GetIconAlpha()
		{
			return 1f;
		}

		protected override Vector3 GetIconLocalScale()
		{
			return owner.IconGlowScale * 1.07f;
		}

		protected override float GetHighlightBkgAlpha()
		{
			return 1f;
		}

		protected override float GetStackLabelAlpha()
		{
			return 1f;
		}

		protected override float GetStackHighlightAlpha()
		{
			return 1f;
		}

		protected override float GetStackBackgroundAlpha()
		{
			return 1f;
		}

		protected override float GetDurabilityIconAlpha()
		{
			return 1f;
		}

		protected override float GetDurabilityHighlightAlpha()
		{
			return 1f;
		}

		protected override float GetDurabilityBackgroundAlpha()
		{
			return 1f;
		}
	}

	/// <summary>
	/// Marks a slot that can take the dragged item. Drop info is raised, the filler and the
	/// desaturated icon are at half alpha, the icon shrinks to 0.93 of its default scale, and the
	/// stack counter and durability stay hidden.
	/// </summary>
	public class InPlaceCanDropInfoAppearance : InPlaceAppearance
	{

		public InPlaceCanDropInfoAppearance(BagContentSlot owner) : base(owner)
		{
		}

		protected override float GetDropInfoAlpha()
		{
			return 1f;
		}

		protected override string GetFillerSpriteName()
		{
			return owner.FillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha()
		{
			return 0.5f;
		}

		protected override Vector3 GetFillerLocalScale()
		{
			return owner.FillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas()
		{
			return owner.IconDesaturatedAtlas;
		}

		protected override string GetIconSpriteName()
		{
			return owner.IconDefaultSpriteName;
		}

		protected override float GetIconAlpha()
		{
			return 0.5f;
		}

		protected override Vector3 GetIconLocalScale()
		{
			return owner.IconDefaultScale * 0.93f;
		}
	}

	/// <summary>
	/// Marks a slot that cannot take the dragged item. Drop info is not raised, the filler is at
	/// full alpha, the desaturated icon is at half alpha and default scale, and the stack label and
	/// durability icon are at half alpha.
	/// </summary>
	public class InPlaceCannotDropInfoAppearance : InPlaceAppearance
	{

		public InPlaceCannotDropInfoAppearance(BagContentSlot owner) : base(owner)
		{
		}

		protected override string GetFillerSpriteName()
		{
			return owner.FillerDefaultSpriteName;
		}

		protected override float GetFillerAlpha()
		{
			return 1f;
		}

		protected override Vector3 GetFillerLocalScale()
		{
			return owner.FillerDefaultScale;
		}

		protected override UIAtlas GetIconAtlas()
		{
			return owner.IconDesaturatedAtlas;
		}

		protected override string GetIconSpriteName()
		{
			return owner.IconDefaultSpriteName;
		}

		protected override float GetIconAlpha()
		{
			return 0.5f;
		}

		protected override Vector3 GetIconLocalScale()
		{
			return owner.IconDefaultScale;
		}

		protected override float GetStackLabelAlpha()
		{
			return 0.5f;
		}

		protected override float GetStackBackgroundAlpha()
		{
			return 1f;
		}

		protected override float GetDurabilityIconAlpha()
		{
			return 0.5f;
		}

		protected override float GetDurabilityBackgroundAlpha()
		{
			return 1f;
		}
	}

	#endregion

	public UISprite highlightBkg;
	public UISprite disabler;
	public InventoryStackCounter stackCounter;
	public InventoryDurabilityRoot durabilityRoot;

	public int row;
	public int col;

	/// <summary>
	/// Index inside container. Together with container it is set only through ConfigSlot, and valid
	/// values run from 0 to container.Slots - 1.
	/// </summary>
	private int slot;

	private LWItemContainer container;

	public override LWItem GetContent()
	{
		// An unconfigured slot or an index outside 0..Slots-1 reads as empty instead of failing.
		// SetContent below treats the same cases as an error.
		if((container == null) || (slot <= -1) || (slot >= container.Slots))
		{
			return null;
		}

		return container.GetSlotContent(slot);
	}

	public override void SetContent(LWItem item)
	{
		if((container != null) && (slot > -1) && (slot < container.Slots))
		{
			container.AddItemAt(item, slot);
		}
		else
		{
			throw new Exception("Cannot set content for slot {0}: slot not correctly configured");
		}
	}

	public override LWItem RemoveContent()
	{
		LWItem item = container.RemoveItemAt(slot);

		return item;
	}

	public override bool CanAcceptDrop(LWItem droppedItem)
	{
		// A container item is accepted only while it holds nothing (UsedSlots is 0) and the bag
		// allows it. Any other item only needs to pass IsAllowedContent.
		var bag = droppedItem as LWItemContainer;

		if(bag != null)
		{
			if(bag.UsedSlots == 0 && container.IsAllowedContent(bag))
			{
				return true;
			}

			return false;
		}

		if(container.IsAllowedContent(droppedItem))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Runs the real drop logic in simulate mode, so callers learn what would come back without
	/// touching either item or the container.
	/// </summary>
	public override LWItem GetDropRemainder(LWItem droppedItem)
	{
		return Drop(droppedItem, true);
	}

	public override bool IsAllowedRemainder(LWItem item)
	{
		return container.IsAllowedContent(item);
	}

	public override bool CanBeEmpty()
	{
		return true;
	}

	public override LWItem Drop(LWItem droppedItem)
	{
		return Drop(droppedItem, false);
	}

	public LWItemContainer GetContainer()
	{
		return container;
	}

	public void ConfigSlot(LWItemContainer b, int slotId)
	{
		container = b;
		slot = slotId;
	}

	/// <summary>
	/// The three scale factors are read from the settings on every call; they are not cached.
	/// </summary>
	protected override float GetIconScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/BagContentSlot/IconScaleFactor");
	}

	protected override float GetIconDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/BagContentSlot/IconDraggedScaleFactor");
	}

	protected override float GetFillerDraggedScaleFactor()
	{
		return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/BagContentSlot/FillerDraggedScaleFactor");
	}

	/// <summary>
	/// Each factory returns a new appearance bound to this slot.
	/// </summary>
	protected override InventorySlotAppearance GetDisabledAppearance()
	{
		return new DisabledAppearance(this);
	}
	protected override InventorySlotAppearance GetInPlaceDeemphasizedAppearance()
	{
		return new InPlaceDeemphasizedAppearance(this);
	}

	protected override InventorySlotAppearance GetInPlaceFadedAppearance()
	{
		return new InPlaceFadedAppearance(this);
	}

	protected override InventorySlotAppearance GetInPlaceSelectedAppearance()
	{
		return new InPlaceSelectedAppearance(this);
	}

	protected override InventorySlotAppearance GetInPlaceCanDropInfoAppearance()
	{
		return new InPlaceCanDropInfoAppearance(this);
	}

	protected override InventorySlotAppearance GetInPlaceCannotDropInfoAppearance()
	{
		return new InPlaceCannotDropInfoAppearance(this);
	}

	#region Private Methods

	/// <summary>
	/// Returns what is left for the caller to hold. That is null after filling an empty slot or
	/// merging everything, a new item holding the overflow after a partial merge, or the previous
	/// item after a swap. With simulate true, the remainder is computed the same way but nothing is
	/// written.
	/// </summary>
	private LWItem Drop(LWItem droppedItem, bool simulate)
	{
		var current = GetContent();
		LWItem remainder = null;

		if(IsEmpty)
		{
			if(simulate == false)
			{
				container.AddItemAt(droppedItem, slot);
			}
		}
		else
		{
			// Merges only into a stack of the same prototype that still has room. A full stack or
			// a different prototype falls through to the swap.
			if(current.Prototype == droppedItem.Prototype && current.StackCounter < current.MaxStack)
			{
				// The overflow is what does not fit. With 7 of 10 held and 5 dropped, 5 - (10 - 7)
				// = 2 comes back and 3 are merged. With 2 dropped, the result clamps to 0.
				var remaining = Mathf.Clamp(droppedItem.StackCounter - (current.MaxStack - current.StackCounter), 0, int.MaxValue);

				if(remaining > 0)
				{
					remainder = current.Prototype.Instantiate();
					remainder.StackCounter = remaining;

					if(simulate == false)
					{
						// The dropped stack shrinks first, so the addition below moves only what
						// fits. In the example, the current stack becomes 7 + 3 = 10.
						droppedItem.StackCounter = droppedItem.StackCounter - remaining;
					}
				}

				if(simulate == false)
				{
					current.StackCounter = current.StackCounter + droppedItem.StackCounter;
				}


				return remainder;
			}

			// Swap: the previous item becomes the remainder, and the dropped item takes its slot.
			remainder = current;

			if(simulate == false)
			{
				container.RemoveItemAt(slot);
				container.AddItemAt(droppedItem, slot);
			}
		}

		return remainder;
	}

	#endregion

	/// <summary>
	/// Forwards each frame to the base Update; this slot adds no per-frame work of its own.
	/// </summary>
	private void Update() {
		base.Update();
	}
}
