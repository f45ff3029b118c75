/*
 * Action button that, once a technique is assigned, shows its combat icon and forwards clicks to
 * the scene's LWPlayer by message. Technique must be set before any click, because only the setter
 * fills the target and method name.
 */
using System;
using UnityEngine;

public class LWActionButton : LWGameButton
{
	protected LWItemTechnique technique;

	private GameObject target;

	private string onClickMethodName;

	public virtual LWItemTechnique Technique
	{
		get
		{
			return this.technique;
		}
		set
		{
			this.technique = value;
			// The icon is only replaced when the technique has a combat atlas; otherwise the
			// button keeps its current icon.
			if (this.technique.IconAtlasCombat != null)
			{
				this.SetIcon(this.technique.IconName, this.technique.IconAtlasCombat);
			}

            // Looks up the first LWPlayer in the scene each time a technique is assigned; with no
            // player present, .gameObject throws.
            target = (UnityEngine.Object.FindObjectOfType(typeof(LWPlayer)) as LWPlayer).gameObject;
            onClickMethodName = "OnBeltActionButtonPressed";
		}
	}

	protected override void OnClick()
	{
		Log.LogInfo("Button {0} pressed", new object[]
		{
			base.gameObject.name
		});
		if (this.buttonEnabled && this.DifficultyBaseCondition())
		{
			// RequireReceiver makes Unity report an error if the player has no
			// OnBeltActionButtonPressed method; the button itself is passed as the argument.
			this.target.SendMessage(this.onClickMethodName, this, SendMessageOptions.RequireReceiver);
		}
	}
}
