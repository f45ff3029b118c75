/// <summary>
/// Receives a PopupController's lifecycle: will and did appear, button presses answered with a
/// bool, will disappear, and dismissal with the button and extra info.
/// </summary>
public interface IPopupControllerDelegate
{
	void PopupControllerWillAppear(PopupController controller);
	void PopupControllerDidAppear(PopupController controller);
	bool PopupControllerButtonPressed(PopupController controller, PopupController.StandardButton button);
	void PopupControllerWillDisappear(PopupController controller);
	void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo);
}
