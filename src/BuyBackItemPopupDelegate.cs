/*
 * Turns the buy-back popup's dismissal into callbacks. Yes passes the int extra info to the
 * purchase callback, No calls the inventory callback and Back calls the back callback, each
 * skipped when null. Any other button throws.
 */
using UnityEngine;
using System;

public class BuyBackItemPopupDelegate : IPopupControllerDelegate
{
	
	private Action<int> purchaseAction;
	private Action inventoryAction;
	private Action backAction;
	
	public BuyBackItemPopupDelegate(Action<int> onPurchase, Action onInventory, Action onBack = null)
	{
		this.purchaseAction = onPurchase;
		this.inventoryAction = onInventory;
		this.backAction = onBack;
	}
	
	
	public void PopupControllerWillAppear(PopupController controller)
	{
	}
	
	public void PopupControllerDidAppear(PopupController controller)
	{
	}
	
	public bool PopupControllerButtonPressed(PopupController controller, PopupController.StandardButton button)
	{
		// Every button press is accepted.
		return true;
	}
	
	public void PopupControllerWillDisappear(PopupController controller)
	{
	}
	
	/// <summary>
	/// Replaces the back callback with one that reports a purchase of extraInfo, so Back after a
	/// no-space purchase still delivers the quantity.
	/// </summary>
	public void SetPurchaseActionOnBack(int extraInfo)
	{
		backAction = () => {
			purchaseAction(extraInfo);
		};
	}
	
	public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo)
	{
		if (button == PopupController.StandardButton.Yes)
		{
			if (purchaseAction != null)
			{
				// The controller dismisses with Yes and the bought quantity as extra info, so this
				// cast expects an int.
				purchaseAction((int)extraInfo);	
			}
		}
		else if (button == PopupController.StandardButton.No)
		{
			if (inventoryAction != null)
			{
				inventoryAction();	
			}
		}
		else if (button == PopupController.StandardButton.Back)
		{
			if (backAction != null)
			{
				backAction();
			}	
		}
		else
		{
			throw new Exception(string.Format("Unknown button type: {0}", button.ToString()));
		}
	}
}
