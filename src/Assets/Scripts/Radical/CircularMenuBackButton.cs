/*
 * Passes a click on the menu's back button to an optional delegate, and does nothing when none is
 * assigned.
 */
using UnityEngine;

public class CircularMenuBackButton : MonoBehaviour 
{
    public delegate void OnPressDelegate();

    public OnPressDelegate onPressDelegate = null;

    public void OnClick()
    {
        if (onPressDelegate != null)
        {
            onPressDelegate();
        }
    }
}
