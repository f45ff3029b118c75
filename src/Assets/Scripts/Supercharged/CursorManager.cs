/*
 * Draws a software cursor in OnGUI, scaled to the screen height. The cursor switches between
 * pressed and unpressed textures as Update sees mouse buttons go down and up.
 * OverrideCursorPosition pins the drawn cursor to a given point and turns off UICamera mouse
 * input. Update turns the mouse back on once the real pointer moves far enough from where it was
 * when the override began.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    public Texture2D unpressedCursor;
    public Vector2 unpressedHotSpot; // should be 1/2 of width and height to placed in center
    public Texture2D pressedCursor;
    public Vector2 pressedHotSpot;
    public bool showCursor;

    bool pressedState = false; // current cursor state
    bool anyMouseButtonDown;

    Texture2D currentCursor;    
    Vector2 currentHotSpot;

    bool mouseDisabled = false;
    Vector2 originalMousePosition;
    Vector2 cursorPositionOverride;
    
    void Awake()
    {
        // clean up cursor manager from loading prefabs
        Destroy(gameObject);
    }
    
    void Update()
    {
        anyMouseButtonDown = AnyMouseButtonDown();

        if(pressedState) // cursor currently pressed
        {
            if(!anyMouseButtonDown)
            {
                // cursor no longer down so switch back to normal state
                pressedState = false;
                currentCursor = unpressedCursor;
                currentHotSpot = unpressedHotSpot;
            }
        }
        else // cursor not pressed
        {
            if(anyMouseButtonDown)
            {
                // cursor now down so switch to down state
                pressedState = true;
                currentCursor = pressedCursor;
                currentHotSpot = pressedHotSpot;
            }
        }

        if(mouseDisabled)
        {
            Vector2 currentMousePosition = Input.mousePosition;
            // The threshold is 5% of screen height, so on a 1080-pixel screen the pointer must
            // move 54 pixels.
            if(Mathf.Abs(Vector3.Distance(currentMousePosition, originalMousePosition)) >= LWApplication.GetInstance().ScreenHeight * 0.05f)
            {
                mouseDisabled = false;
                UICamera.disableMouseInput = false;
            }
        }
    }
    
    void OnGUI()
    {
        Screen.showCursor = false; // Hide the mouse cursor

        if(showCursor)
        {
            // Scale the Cursor Based on Screen Resolution
            float scale = Screen.height / 2048f;

            // draw normalized position of mouse
            Vector2 cursorPosition = CursorPosition;
            // Input positions start at the bottom-left, but GUI rects start at the top-left, so y
            // is flipped.
            cursorPosition.y = LWApplication.GetInstance().ScreenHeight - cursorPosition.y;

            GUI.DrawTexture(
                new Rect(
                   cursorPosition.x - (currentHotSpot.x * scale),
                   cursorPosition.y - (currentHotSpot.y * scale),
                   currentCursor.width  * scale,
                   currentCursor.height * scale),
                currentCursor);
        }
    }
    
    bool AnyMouseButtonDown()
    {
        // Only the left button counts unless other buttons are enabled. While mouse input is
        // disabled the count is zero, so no press is seen.
        int count = UICamera.enableOtherMouseButtons ? 3 : 1;
        count = UICamera.disableMouseInput ? 0 : count;

        for(int i = 0; i < count; i ++)
        {
            if(Input.GetMouseButtonDown(i) || Input.GetMouseButton(i))
                return true;
        }

        return false;
    }

    private void DisableMouseInput()
    {
        originalMousePosition = Input.mousePosition;
        mouseDisabled = true;
        UICamera.disableMouseInput = true;
    }

    /// <summary>
    /// The real mouse position is recorded at call time. Calling this again moves the point from
    /// which the 5% distance is measured.
    /// </summary>
    public void OverrideCursorPosition(Vector2 cursorPosition)
    {
        DisableMouseInput();
        cursorPositionOverride = cursorPosition;
    }

    public Vector2 CursorPosition
    {
        get
        {
            if(mouseDisabled)
                return cursorPositionOverride;
            else
                return Input.mousePosition;
        }
    }
 }
