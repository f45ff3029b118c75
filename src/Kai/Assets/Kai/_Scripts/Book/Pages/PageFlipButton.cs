using UnityEngine;

public class PageFlipButton : MonoBehaviour
{
    /// <summary>
    /// Function called when the page flip button is pressed.
    /// </summary>
    /// <param name="isDown">whether the button is down (true) or released (false)</param>
    public void OnPress(bool isDown)
    {
        if (isDown)
        {
            Book.Instance.FlipManager.OnFlipTouchBegin();
        }
        else
        {
            Book.Instance.FlipManager.OnFlipTouchEnd();
        }
    }

    /// <summary>
    /// Send a drag event to the flip button so we can do some animation synched
    ///     with the drag.
    /// </summary>
    /// <param name="delta">The amount characterizing the drag</param>
    void OnDrag(Vector2 delta)
    {
        Book.Instance.FlipManager.OnFlipDrag(delta);
    }
}
