using UnityEngine;

[RequireComponent(typeof(UICheckbox))]
public class MenuCheckBox : MenuInputElement {
	private UICheckbox uiCheckBox;
	public UniTextStyle unselectedStyle;
	public UniTextStyle selectedStyle;
	private UniTextBox label;
	
	protected new void Awake() {
		base.Awake();
		uiCheckBox = GetComponent<UICheckbox>();
		label = GetComponentInChildren<UniTextBox>();
	}
	
	private void OnActivate(bool active) {
		if (active) {
			NotifyEvent("Activated");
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
	
	private void OnDoubleClick() {
		NotifyEvent("DoubleClicked");
	}
	
	protected new void OnReset() {
		// NGUI bug. If the checkbox is checked and set to be UICheckbox.inspectorReset=true
		// then it will not deactivate its children
		// because of a optimization cache.
		// So when resetting, make sure that you toggle to not
		// checked and then finally reset...
		if (uiCheckBox.isChecked) {
			uiCheckBox.optionCanBeNone = true;
			uiCheckBox.isChecked = false;
			uiCheckBox.optionCanBeNone = false;
		}
		base.OnReset();
	}
}
