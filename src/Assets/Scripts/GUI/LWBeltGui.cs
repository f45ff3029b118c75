/*
 * Lays out belt buttons for the belt's slot count and syncs them with its contents. Assigning Belt
 * triggers UpdateSlots, which positions buttons and then shows or blanks each slot. Lock and
 * unlock only touch buttons that hold an item, then disable or enable every button.
 */
using System.Collections.Generic;
using UnityEngine;

public class LWBeltGui : MonoBehaviour
{
	public List<LWBeltActionButton> beltButtons;

	private LWItemContainer _belt;

	public LWItemContainer Belt
	{
		get
		{
			return this._belt;
		}
		set
		{
			this._belt = value;
			this.UpdateSlots();
		}
	}

	/// <summary>
	/// Picks a locator set by slot count: with 3 slots it uses LocatorsRoot3 and moves buttons 0 to
	/// 2 onto Locator1 to Locator3, hiding the rest. The beltButtons list must have at least as
	/// many entries as there are slots.
	/// </summary>
	public void UpdateButtonPositions()
	{
		int slots = this._belt.Slots;
		Transform transform = base.transform.FindChild(string.Format("LocatorsRoot{0}", slots));
		for (int i = 0; i < slots; i++)
		{
			this.beltButtons[i].gameObject.SetActive(true);
			Transform transform2 = transform.FindChild(string.Format("Locator{0}", i + 1));
			this.beltButtons[i].transform.position = transform2.position;
		}
		for (int i = slots; i < this.beltButtons.Count; i++)
		{
			this.beltButtons[i].gameObject.SetActive(false);
		}
	}

	public void UpdateSlots()
	{
		int slots = this._belt.Slots;
		this.UpdateButtonPositions();
		for (int i = 0; i < slots; i++)
		{
			LWItem slotContent = this._belt.GetSlotContent(i);
			// Empty slots get no collider, so they cannot be clicked, and their icons and Glow
			// child are hidden.
			if (slotContent != null)
			{
				this.beltButtons[i].collider.enabled = true;
				this.beltButtons[i].buttonIcon.enabled = true;
				this.beltButtons[i].buttonIconBackground.enabled = true;
				this.beltButtons[i].UpdateCounter();
			}
			else
			{
				this.beltButtons[i].collider.enabled = false;
				this.beltButtons[i].buttonIcon.enabled = false;
				this.beltButtons[i].buttonIconBackground.enabled = false;
				this.beltButtons[i].transform.FindChild("Glow").gameObject.SetActive(false);
			}
		}
	}

	public void Enable()
	{
		for (int i = 0; i < this.beltButtons.Count; i++)
		{
			this.beltButtons[i].Enable(false);
		}
	}

	public void Disable()
	{
		for (int i = 0; i < this.beltButtons.Count; i++)
		{
			this.beltButtons[i].Disable();
		}
	}

	public void LockSelectors()
	{
		foreach (LWBeltActionButton current in this.beltButtons)
		{
			if (current.item != null)
			{
				current.LockSelector();
			}
		}
		// Disabling after locking leaves buttons disabled; the later Enable in UnlockSelectors is
		// still refused by any button whose cooldown is running.
		this.Disable();
	}

	public void UnlockSelectors()
	{
		foreach (LWBeltActionButton current in this.beltButtons)
		{
			if (current.item != null)
			{
				current.UnlockSelector();
			}
		}
		this.Enable();
	}
}
