/*
 * Routes the sell popup's dismissal: Yes calls the sell action with the quantity, Back calls the
 * back action, and any other button throws. The other callbacks do nothing, and every button press
 * is accepted.
 */
using UnityEngine;
using System;

public class SellItemPopupDelegate : IPopupControllerDelegate
{
	
	private Action<int> sellAction;
	private Action backAction;
	
	public SellItemPopupDelegate(Action<int> onSell, Action onBack)
	{
		this.sellAction = onSell;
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
		return true;
	}
	
	public void PopupControllerWillDisappear(PopupController controller)
	{
	}
	
	public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo)
	{
		if (button == PopupController.StandardButton.Yes)
		{
			if (sellAction != null)
			{
				// The extra info is cast to int, as the sell popup passes its quantity there.
				sellAction((int)extraInfo);	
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
