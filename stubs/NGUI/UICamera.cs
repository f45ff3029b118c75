// Stand-in for NGUI's UICamera (NGUI is absent): no ray casts; the host or a test delivers clicks and drags to an object with Click and Drag (stand-in only), which send NGUI's OnPress, OnClick and OnDrag messages as a touch would.
using System.Linq;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>The state of one touch (or of the mouse) while its events are sent.</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
    }

    const int LeftMouseButton = -1;

    static MouseOrTouch touch = new MouseOrTouch();
    static int activeTouches;

    /// <summary>The touch whose events are being sent; the last one afterwards.</summary>
    public static MouseOrTouch currentTouch
    {
        get { return touch; }
        set { touch = value ?? new MouseOrTouch(); }
    }

    /// <summary>The touch's id: -1, -2, -3 for the mouse buttons, 0 and up for fingers. Delivered clicks are left-button clicks.</summary>
    public static int currentTouchID = LeftMouseButton;

    /// <summary>The camera of the UICamera that delivers the current event.</summary>
    public static Camera currentCamera;

    public static Vector2 lastTouchPosition = Vector2.zero;

    /// <summary>The project's addition to NGUI: mouse events are ignored while it is set (the cursor is driven by a pad).</summary>
    public static bool disableMouseInput;

    /// <summary>The project's addition to NGUI: the right and middle mouse buttons send events too.</summary>
    public static bool enableOtherMouseButtons;

    /// <summary>The project's addition to NGUI: asks for the current input to be cast again; with no ray casts it is only kept.</summary>
    public static bool reprocessInput;

    /// <summary>The layers whose objects this camera sends events to.</summary>
    public LayerMask eventReceiverMask = -1;

    /// <summary>Whether more than one finger may touch at once; delivered events use one touch only.</summary>
    public bool allowMultiTouch = true;

    /// <summary>How far (in pixels) the mouse must move for a press to become a drag; delivered drags are drags whatever their length.</summary>
    public float mouseDragThreshold = 4f;

    /// <summary>How far (in pixels) a finger must move for a touch to become a drag; delivered drags are drags whatever their length.</summary>
    public float touchDragThreshold = 40f;

    /// <summary>Touches (or mouse buttons) held down: 1 while a delivered click or drag is under way.</summary>
    public static int touchCount
    {
        get { return activeTouches; }
    }

    /// <summary>The project's addition to NGUI: acts as if the object had been clicked (used for the Back key).</summary>
    public void VirtualClick(Transform target)
    {
        if (target == null || !target.gameObject.activeInHierarchy)
            return;
        Deliver(target.gameObject, this, null);
    }

    /// <summary>Stand-in only: clicks the object as a touch at Input.mousePosition would. False if no enabled UICamera takes it.</summary>
    public static bool Click(GameObject target)
    {
        UICamera camera = FindReceiver(target);
        if (camera == null)
            return false;
        Deliver(target, camera, null);
        return true;
    }

    /// <summary>Stand-in only: presses the object, drags by delta (in pixels) and releases, as a touch would. False if no enabled UICamera takes it.</summary>
    public static bool Drag(GameObject target, Vector2 delta)
    {
        UICamera camera = FindReceiver(target);
        if (camera == null)
            return false;
        Deliver(target, camera, delta);
        return true;
    }

    /// <summary>Stand-in only: presses the object (down), or releases it with a click (up), as a touch held over frames would. False if no enabled UICamera takes it.</summary>
    public static bool Press(GameObject target, bool down)
    {
        UICamera camera = FindReceiver(target);
        if (camera == null)
            return false;
        Engine.RunStarts();
        currentCamera = camera.GetComponent<Camera>() ?? Camera.main;
        currentTouchID = LeftMouseButton;
        activeTouches = down ? 1 : 0;
        Notify(target, "OnPress", down);
        if (!down)
            Notify(target, "OnClick", null);
        return true;
    }

    /// <summary>The enabled UICamera that would send events to the object: the deepest one whose camera sees its layer and whose mask takes it.</summary>
    static UICamera FindReceiver(GameObject target)
    {
        if (target == null || !target.activeInHierarchy)
        {
            Debug.LogWarning("UICamera: cannot click " + (target == null ? "a missing object" : target.name + ", which is inactive"));
            return null;
        }
        Collider collider = target.GetComponent<Collider>();
        if (collider != null && !collider.enabled)
        {
            Debug.LogWarning("UICamera: cannot click " + target.name + ": its collider is disabled");
            return null;
        }
        int layerBit = 1 << target.layer;
        foreach (UICamera camera in FindObjectsOfType<UICamera>().OrderByDescending(c => c.GetComponent<Camera>() != null ? c.GetComponent<Camera>().depth : 0f))
        {
            if (!camera.isActiveAndEnabled)
                continue;
            Camera cam = camera.GetComponent<Camera>();
            int seen = cam != null ? cam.cullingMask : -1;
            if (cam != null && !cam.enabled)
                continue;
            if ((seen & camera.eventReceiverMask & layerBit) != 0)
                return camera;
        }
        Debug.LogWarning("UICamera: no enabled UICamera takes events for " + target.name + " (layer " + target.layer + ")");
        return null;
    }

    /// <summary>Press, then drag if a delta is given, then release (with a click if there was no drag), as NGUI sends them.</summary>
    static void Deliver(GameObject target, UICamera camera, Vector2? drag)
    {
        Engine.RunStarts();
        Vector2 start = Input.mousePosition;
        Camera cam = camera.GetComponent<Camera>();
        currentCamera = cam != null ? cam : Camera.main;
        currentTouchID = LeftMouseButton;
        currentTouch = new MouseOrTouch { pos = start };
        lastTouchPosition = start;
        activeTouches = 1;
        try
        {
            Notify(target, "OnPress", true);
            if (drag.HasValue)
            {
                currentTouch.delta = drag.Value;
                currentTouch.pos = start + drag.Value;
                lastTouchPosition = currentTouch.pos;
                Notify(target, "OnDrag", drag.Value);
            }
            Notify(target, "OnPress", false);
            if (!drag.HasValue)
                Notify(target, "OnClick", null);
        }
        finally
        {
            activeTouches = 0;
        }
    }

    static void Notify(GameObject go, string message, object argument)
    {
        if (go != null && go.activeInHierarchy)
            go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
    }
}
