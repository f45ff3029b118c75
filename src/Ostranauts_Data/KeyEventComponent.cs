/*
 * Each frame, turns Unity's input state into KeyDownEvent and KeyUpEvent calls for every KeyCode
 * value. Most keys use Input.GetKeyDown and GetKeyUp directly. The two shift keys instead go
 * through UpdateShift, which compares the held state with the value stored on the previous frame
 * and raises an event on each change, after the other keys' events.
 */
using System;
using UnityEngine;

public class KeyEventComponent : MonoBehaviour
{
    private static readonly KeyCode[] keyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

    private bool lsPressed;
    private bool rsPressed;

    public event Action<KeyCode> KeyDownEvent;
    public event Action<KeyCode> KeyUpEvent;

    // Raises the events of the keys pressed and released in this frame; the shift keys are followed by their held state
    private void Update()
    {
        foreach (KeyCode keyCode in keyCodes)
        {
            if (keyCode == KeyCode.LeftShift || keyCode == KeyCode.RightShift)
                continue;
            if (Input.GetKeyDown(keyCode) && KeyDownEvent != null)
                KeyDownEvent(keyCode);
            if (Input.GetKeyUp(keyCode) && KeyUpEvent != null)
                KeyUpEvent(keyCode);
        }
        lsPressed = UpdateShift(KeyCode.LeftShift, lsPressed);
        rsPressed = UpdateShift(KeyCode.RightShift, rsPressed);
    }

    /// <summary>
    /// Returns the current held state for the caller to store; the state is tracked even when no
    /// listener is attached.
    /// </summary>
    private bool UpdateShift(KeyCode keyCode, bool wasPressed)
    {
        bool pressed = Input.GetKey(keyCode);
        if (pressed && !wasPressed && KeyDownEvent != null)
            KeyDownEvent(keyCode);
        else if (!pressed && wasPressed && KeyUpEvent != null)
            KeyUpEvent(keyCode);
        return pressed;
    }
}
