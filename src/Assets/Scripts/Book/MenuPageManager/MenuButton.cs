/*
 * Sends a "<name>_Clicked" event on click, and while pressed swaps the label to the selected text
 * style, then restores the unselected one on release; a null style leaves the label untouched.
 */
using UnityEngine;

public class MenuButton : MenuInputElement {
	#region start here (inspector) variables
	public UniTextStyle unselectedStyle;
	public UniTextStyle selectedStyle;
	public UniTextBox label;
	#endregion start here (inspector) variables
	
	private void OnClick() {
		NotifyEvent("Clicked");
	}
	
	private void OnPress(bool active) {
		if (active) {
			if (selectedStyle != null) {
				label.style = selectedStyle;
				label.FormatText();
			}
		} else {
			if (unselectedStyle != null) {
				label.style = unselectedStyle;
				label.FormatText();
			}
		}
	}
	
	private void Update() {
	}
}
