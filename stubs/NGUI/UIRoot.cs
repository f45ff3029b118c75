// Stand-in for NGUI's UIRoot (NGUI is absent): holds the virtual screen height that the UI is laid out for.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}
