/*
 * Image button with a settable hoverEnabled predicate and an empty OnHover handler.
 */
using UnityEngine;

public class CombatImageButton : UIImageButton {

    public System.Func<bool> hoverEnabled = null;

    void OnHover(bool isOver)
    {
    }
}
