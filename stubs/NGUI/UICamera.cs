// Stand-in for NGUI's UICamera (NGUI is absent): the host or a test delivers clicks and drags to an object with Click and Drag (stand-in only),
// which send NGUI's OnPress, OnClick and OnDrag messages as a touch would; the touches of Input go, as in NGUI, to the object
// that the ray through the touch hits first among those the UICameras take events for.
using System.Collections.Generic;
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

    /// <summary>A touch of Input held down: the object it pressed, the camera that took it and whether it became a drag.</summary>
    sealed class HeldTouch
    {
        public GameObject pressed;
        public UICamera camera;
        public Vector2 start;
        public bool dragged;
        public MouseOrTouch state;
    }

    static readonly Dictionary<int, HeldTouch> held = new Dictionary<int, HeldTouch>();
    static int processedFrame = -1;

    // The touches of the frame, once for all the cameras: press, drag once past the threshold, release with a click if not dragged.
    void Update()
    {
        if (processedFrame == Time.frameCount || Input.touchCount == 0)
            return;
        processedFrame = Time.frameCount;
        activeTouches = Input.touchCount;
        foreach (Touch t in Input.touches)
        {
            held.TryGetValue(t.fingerId, out HeldTouch h);
            if (t.phase == TouchPhase.Began)
            {
                h = held[t.fingerId] = new HeldTouch { start = t.position, state = new MouseOrTouch() };
                h.pressed = Raycast(t.position, out h.camera);
            }
            if (h == null || h.pressed == null)
                continue;
            currentTouchID = t.fingerId;
            currentTouch = h.state;
            currentTouch.pos = lastTouchPosition = t.position;
            currentTouch.delta = t.deltaPosition;
            currentCamera = h.camera.GetComponent<Camera>();
            if (t.phase == TouchPhase.Began)
                Notify(h.pressed, "OnPress", true);
            else if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
            {
                h.dragged |= (t.position - h.start).magnitude > h.camera.touchDragThreshold;
                if (h.dragged && t.deltaPosition != Vector2.zero)
                    Notify(h.pressed, "OnDrag", t.deltaPosition);
            }
            else
            {
                held.Remove(t.fingerId);
                Notify(h.pressed, "OnPress", false);
                if (!h.dragged)
                    Notify(h.pressed, "OnClick", null);
            }
        }
        activeTouches = 0;
    }

    // The first object hit through the deepest camera that takes events for it.
    static GameObject Raycast(Vector2 position, out UICamera taker)
    {
        foreach (UICamera camera in FindObjectsOfType<UICamera>().Where(c => c.isActiveAndEnabled && c.GetComponent<Camera>() != null && c.GetComponent<Camera>().enabled)
            .OrderByDescending(c => c.GetComponent<Camera>().depth))
        {
            Camera cam = camera.GetComponent<Camera>();
            if (Physics.Raycast(cam.ScreenPointToRay(position), out RaycastHit hit, Mathf.Infinity, cam.cullingMask & camera.eventReceiverMask))
            {
                taker = camera;
                return hit.collider.gameObject;
            }
        }
        taker = null;
        return null;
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

    /// <summary>Stand-in only: presses the object (down), or releases it with a click (up), as a touch held over frames on that object would. False if no enabled UICamera takes it.</summary>
    public static bool Press(GameObject target, bool down)
    {
        UICamera camera = FindReceiver(target);
        if (camera == null)
            return false;
        Engine.RunStarts();
        currentCamera = camera.GetComponent<Camera>() ?? Camera.main;
        currentTouchID = LeftMouseButton;
        currentTouch = new MouseOrTouch { pos = TouchPoint(target, currentCamera) };
        lastTouchPosition = currentTouch.pos;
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

    /// <summary>Stand-in only: where a finger touching the object touches the screen: over its collider's centre (its position without one), as the camera sees it.</summary>
    public static Vector2 TouchPoint(GameObject target, Camera cam)
    {
        if (cam == null)
            return Input.mousePosition;
        Collider collider = target.GetComponent<Collider>();
        return cam.WorldToScreenPoint(collider != null ? collider.bounds.center : target.transform.position);
    }

    static void Notify(GameObject go, string message, object argument)
    {
        if (go != null && go.activeInHierarchy)
            go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
    }
}
