/*
 * Shows or hides a button with a warning image and enter and exit animations; the shown flag makes
 * repeated Show or Hide calls do nothing.
 */
using System;
using UnityEngine;

public class FacebookButton : MonoBehaviour
{
    private bool shown = false;

    /// <summary>
    /// Only when hidden: plays a sound, binds onClicked to the button and plays the enter
    /// animation.
    /// </summary>
    public void Show(Action onClicked)
    {
        if (!shown) {
            AudioManager.instance.PlaySound("sfx_quest_in");

            BookGuiButtonWarning button = GetComponentInChildren<BookGuiButtonWarning>();
            button.EnableWarningImage(true);
            button.OnButtonClicked = delegate(GameObject x) {
                onClicked();
            };
            animation.Play("FacebookEnter");
            shown = true;
        }
    }

    public void Hide()
    {
        if (shown) {
            BookGuiButtonWarning button = GetComponentInChildren<BookGuiButtonWarning>();
            button.EnableWarningImage(false);
            button.OnButtonClicked = null;
            animation.Play("FacebookExit");
            shown = false;
        }
    }
}
