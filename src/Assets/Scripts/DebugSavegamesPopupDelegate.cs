/*
 * Turns the debug savegame popup's dismissal into one of two callbacks. A Yes dismissal passes the
 * extra info, cast to a string, to the load callback. No or Back runs the back callback. The other
 * popup events do nothing.
 */
using System;

public class DebugSavegamesPopupDelegate : IPopupControllerDelegate
{
    private Action<string> loadAction;
    private Action backAction;

    public DebugSavegamesPopupDelegate(Action<string> onLoad, Action onBack)
    {
        loadAction = onLoad;
        backAction = onBack;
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

    /// <summary>
    /// Any other button throws, and a null callback is skipped. extraInfo must be a string or null
    /// for the cast to succeed.
    /// </summary>
    public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo)
    {

        if(button == PopupController.StandardButton.Yes)
        {
            if (loadAction != null)
            {
                loadAction((string)extraInfo);
            }
        }
        else if(button == PopupController.StandardButton.No || button == PopupController.StandardButton.Back)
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
