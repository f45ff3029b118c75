/*
 * Forwards a PopupController's lifecycle callbacks to optional stored actions. Will-appear,
 * did-appear and dismissal each run their action only if one was set. Button presses always return
 * true, and will-disappear does nothing.
 */
using System;
using UnityEngine;

public class CloudPopupControllerDelegate : IPopupControllerDelegate
{
	private Action dismissAction;
	private Action willAppearDelegate;
	private Action didAppearDelegate;
	
	public CloudPopupControllerDelegate()
	{
	}

	public void PopupControllerWillAppear(PopupController controller)
	{
		if(willAppearDelegate != null)
		{
			willAppearDelegate();
		}
	}

	public void PopupControllerDidAppear(PopupController controller)
	{
		if(didAppearDelegate != null)
		{
			didAppearDelegate();
		}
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
		if(dismissAction != null)
		{
			dismissAction();
		}
	}

	/// <summary>
	/// Either argument may be null, which makes that lifecycle method do nothing; each call
	/// replaces both stored actions.
	/// </summary>
	public void SetAppearDelegates(Action onWillAppear, Action onDidAppear)
	{
		didAppearDelegate = onDidAppear;
		willAppearDelegate = onWillAppear;
	}

	public void SetDismissAction(System.Action a)
	{
		dismissAction = a;
	}
}
