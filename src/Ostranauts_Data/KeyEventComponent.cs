using System;
using UnityEngine;

public class KeyEventComponent : MonoBehaviour
{
    private bool lsPressed;
    private bool rsPressed;

    public event Action<KeyCode> KeyDownEvent;
    public event Action<KeyCode> KeyUpEvent;
}
