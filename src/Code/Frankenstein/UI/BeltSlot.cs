/*
 * Shows and edits one slot of the shared Equipment.Belt container, chosen by the index given to
 * ConfigSlot; reads, writes and removals all go straight to the belt at that index. Drag-and-drop
 * uses three steps. CanAcceptDrop decides whether a drop is allowed. GetDropRemainder runs the
 * private Drop in simulate mode to preview what would come back. The public Drop runs the same
 * code for real, merging stacks up to MaxBeltStack or swapping items. Nested appearance classes
 * set the stack counter and disabler for each visual state, and the scale factors come from
 * application settings.
 */
using UnityEngine;

public class BeltContentSlot : InventorySlot
{	
	/// <summary>
	/// Sprite that DisabledAppearance turns on at full alpha on entry and turns off at zero alpha
	/// on exit.
	/// </summary>
	public UISprite disabler;
	/// <summary>
	/// Widget that the in-place appearances fill with the stack value and per-part alphas; it is
	/// disabled when they exit.
	/// </summary>
	public InventoryStackCounter stackCounter;
	public int row;
	
	/// <summary>
	/// Index into Equipment.Belt set by ConfigSlot; every content read and write targets this
	/// index.
	/// </summary>
	private int slot;
	
	public override LWItem GetContent ()
	{
		// An out-of-range index reads as an empty slot (null) without querying the belt.
		if (this.slot > -1 && this.slot < Equipment.Belt.Slots)
		{
			return Equipment.Belt.GetSlotContent(this.slot);
		}
		return null;
	}
	
	public override void SetContent (LWItem item)
	{
		// Unlike GetContent, an out-of-range index throws here, so the item is not placed
		// anywhere.
		if (this.slot > -1 && this.slot < Equipment.Belt.Slots)
		{
			Equipment.Belt.AddItemAt(item, this.slot);
		}
		else
		{
			throw new System.Exception(string.Format("Cannot set content for slot {0}: slot not correctly configured", this.slot));
		}
	}
	
	public override LWItem RemoveContent ()
	{
		LWItem removed = Equipment.Belt.RemoveItemAt(this.slot);
		return removed;
	}
	
	/// <summary>
	/// The item must be allowed on the belt. An empty slot accepts any stack, and Drop hands back
	/// the excess. The same prototype is accepted only while the current stack is below its max;
	/// for example, 3 of 5 accepts and 5 of 5 refuses. A different prototype means a swap, so it is
	/// accepted only if the whole dropped stack fits, because nothing would be left over.
	/// </summary>
	public override bool CanAcceptDrop (LWItem droppedItem)
	{
		if (Equipment.Belt.IsAllowedContent(droppedItem))
		{
			if (this.IsEmpty)
			{
				return true;
			}
			
			LWItem curContent = this.GetContent();
			if (droppedItem.Prototype == curContent.Prototype)
			{
				if (curContent.StackCounter < curContent.MaxBeltStack) return true;
			}
			else if (droppedItem.StackCounter <= droppedItem.MaxBeltStack)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Preview only: Drop with simulate set leaves the belt and droppedItem untouched and returns
	/// what a real drop would give back.
	/// </summary>
	public override LWItem GetDropRemainder (LWItem droppedItem)
	{
		return this.Drop(droppedItem, true);
	}
	
	/// <summary>
	/// A remainder may land in this slot only if the belt allows it and its whole stack fits within
	/// MaxBeltStack.
	/// </summary>
	public override bool IsAllowedRemainder (LWItem item)
	{
		return (Equipment.Belt.IsAllowedContent(item) && item.StackCounter <= item.MaxBeltStack);
	}

	public override bool CanBeEmpty ()
	{
		return true;
	}
	
	public override LWItem Drop (LWItem droppedItem)
	{
		return this.Drop(droppedItem, false);
	}
	
	/// <summary>
	/// Must be called before content is read or written, since every belt access uses this index.
	/// </summary>
	public void ConfigSlot (int slotId)
	{
		this.slot = slotId;
	}
	
	public LWItemContainer GetContainer ()
	{
		return Equipment.Belt;
	}


    /// <summary>
    /// Per-slot-type settings lookups, with 0 passed as the default value.
    /// </summary>
    protected override float GetIconScaleFactor()
    {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/BeltContentSlot/IconScaleFactor", 0f);
    }

    protected override float GetIconDraggedScaleFactor()
    {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/BeltContentSlot/IconDraggedScaleFactor", 0f);
    }

    protected override float GetFillerDraggedScaleFactor()
    {
        return LWApplication.GetInstance().Settings.GetFloat("Book/Inventory/BeltContentSlot/FillerDraggedScaleFactor", 0f);
    }

    /// <summary>
    /// Each state getter builds a new appearance bound to this slot.
    /// </summary>
    protected override InventorySlotAppearance GetDisabledAppearance()
    {
        return new DisabledAppearance(this);
    }

    protected override InventorySlotAppearance GetInPlaceSelectedAppearance()
    {
        return new InPlaceSelectedAppearance(this);
    }

    protected override InventorySlotAppearance GetInPlaceDeemphasizedAppearance()
    {
        return new InPlaceDeemphasizedAppearance(this);
    }

    protected override InventorySlotAppearance GetInPlaceFadedAppearance()
    {
        return new InPlaceFadedAppearance(this);
    }

    protected override InventorySlotAppearance GetInPlaceCannotDropInfoAppearance()
    {
        return new InPlaceCannotDropInfoAppearance(this);
    }




	/// <summary>
	/// Returns what is left for the caller: the excess of a split stack as a newly instantiated
	/// item, the displaced item after a swap, or null. With simulate true, the remainder is
	/// computed but neither the belt nor droppedItem is changed.
	/// </summary>
	private LWItem Drop (LWItem droppedItem, bool simulate)
	{
		LWItem remainder = null;
		
		if (this.IsEmpty)
		{
			// Example: 8 dropped with a max of 5 gives 3 remaining. The remainder gets 3,
			// droppedItem is cut to 5, and droppedItem itself goes into the slot.
			int remainingStacks = droppedItem.StackCounter - droppedItem.MaxBeltStack;
			if (remainingStacks > 0)
			{
				remainder = droppedItem.Prototype.Instantiate();
				remainder.StackCounter = remainingStacks;
				if (!simulate)
				{
					droppedItem.StackCounter -= remainingStacks;
				}
			}
			if (!simulate)
			{
				Equipment.Belt.AddItemAt(droppedItem, this.slot);
			}
		}
		else
		{
			LWItem curContent = this.GetContent();
			if (curContent.Prototype == droppedItem.Prototype)
			{
				if (curContent.StackCounter < curContent.MaxBeltStack)
				{
					// The free room is max minus current, and the remainder is whatever exceeds
					// it, clamped at 0. Example: current 3 of 5 and 4 dropped gives room 2 and
					// remaining 2. droppedItem drops to 2 and the current stack becomes 5.
					int remainingStacks = Mathf.Clamp(droppedItem.StackCounter - (curContent.MaxBeltStack - curContent.StackCounter), 0, int.MaxValue);
					if (remainingStacks > 0)
					{
						remainder = curContent.Prototype.Instantiate();
						remainder.StackCounter = remainingStacks;
						if (!simulate) 
						{
							droppedItem.StackCounter -= remainingStacks;
						}
					}
					if (!simulate) 
					{
						curContent.StackCounter += droppedItem.StackCounter;
					}
					return remainder;
				}
			}
			// Reached for a different prototype or for a full stack of the same one: the current
			// item is swapped out and becomes the remainder.
			remainder = curContent;
			if (!simulate) 
			{
				Equipment.Belt.RemoveItemAt(this.slot);
				Equipment.Belt.AddItemAt(droppedItem, this.slot);
			}
		}
		
		return remainder;
	}

    /// <summary>
    /// Keeps the stack counter in step with the slot. It refreshes the counter on entering the
    /// state and on each content change, and disables it on exit. Subclasses choose the alphas.
    /// </summary>
    public class InPlaceAppearance : InventorySlotAppearance
    {
        protected BeltContentSlot owner;

        public InPlaceAppearance(BeltContentSlot owner)
            : base(owner)
        {
            this.owner = owner;
        }

        public override void OnEnterState()
        {
            base.OnEnterState();
            this.SetStackCounter();
        }

        public override void OnContentChanged()
        {
            base.OnContentChanged();
            this.SetStackCounter();
        }

        public override void OnExitState()
        {
            base.OnExitState();
            this.DisableStackCounter();
        }

        public void SetStackCounter()
        {
            this.owner.stackCounter.SetHighlightAlpha(this.GetStackHighlightAlpha());
            this.owner.stackCounter.SetBackgroundAlpha(this.GetStackBackgroundAlpha());
            this.owner.stackCounter.SetLabelAlpha(this.GetStackLabelAlpha());
            this.owner.stackCounter.SetStackValue(this.GetStackValue());
        }

        public void DisableStackCounter()
        {
            this.owner.stackCounter.SetEnabled(false);
        }

        /// <summary>
        /// Reads the live content, so the slot must hold an item whenever this appearance
        /// refreshes.
        /// </summary>
        protected virtual int GetStackValue()
        {
            return this.owner.GetContent().StackCounter;
        }

        /// <summary>
        /// Base alphas are 0, so any counter part a subclass does not override stays invisible.
        /// </summary>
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
    }

    /// <summary>
    /// Derives straight from InventorySlotAppearance, so it only toggles the disabler and never
    /// touches the stack counter.
    /// </summary>
    private class DisabledAppearance : InventorySlotAppearance
    {
        protected BeltContentSlot owner;

        public DisabledAppearance(BeltContentSlot owner) : base(owner)
        {
            this.owner = owner;
        }

        public override void OnEnterState()
        {
            base.OnEnterState();
            this.ShowDisabler();
        }

        public override void OnExitState()
        {
            base.OnExitState();
            this.HideDisabler();
        }

        public void ShowDisabler()
        {
            this.owner.disabler.gameObject.SetActive(true);
            this.owner.disabler.color = ChangeAlpha(this.owner.disabler.color, 1f);
        }

        public void HideDisabler()
        {
            this.owner.disabler.gameObject.SetActive(false);
            this.owner.disabler.color = ChangeAlpha(this.owner.disabler.color, 0f);
        }
    }

    /// <summary>
    /// Default sprites and scales, with every counter part fully visible.
    /// </summary>
    public class InPlaceDeemphasizedAppearance : InPlaceAppearance
    {
        public InPlaceDeemphasizedAppearance(BeltContentSlot owner) : base(owner)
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
    }

    /// <summary>
    /// Default sprites; the label is at half alpha and the highlight stays at the inherited 0.
    /// </summary>
    public class InPlaceFadedAppearance : InPlaceAppearance
    {
        public InPlaceFadedAppearance(BeltContentSlot owner) : base(owner)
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
            return 0.5f;
        }

        protected override float GetStackBackgroundAlpha()
        {
            return 1f;
        }
    }

    /// <summary>
    /// Glow sprites with the filler scaled by 1.15 and the icon by 1.07, plus full highlight and
    /// counter.
    /// </summary>
    public class InPlaceSelectedAppearance : InPlaceAppearance
    {
        public InPlaceSelectedAppearance(BeltContentSlot owner) : base(owner)
        {
        }

        protected override Vector3 GetFillerLocalScale()
        {
            return owner.FillerGlowScale * 1.15f;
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
    }

    /// <summary>
    /// Desaturated icon at half alpha and half-alpha label, with no highlight, to show that the
    /// drop is refused.
    /// </summary>
    public class InPlaceCannotDropInfoAppearance : InPlaceAppearance
    {
        public InPlaceCannotDropInfoAppearance(BeltContentSlot owner) : base(owner)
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
    }
}
