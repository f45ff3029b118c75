using UnityEngine;

/// <summary>
/// Page input bypass button.
/// 
/// This isn't actually a button -- it's the parent to the page colliders that facilitate
/// easy interaction with the book.
/// </summary>
public class PageInputBypassButton : MonoBehaviour
{
    /// <summary>
    /// Raises the click event.
    /// 
    /// This message bubbles up to the PageInputBypass object.
    /// </summary>
    void OnClick()
    {
        transform.parent.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Raises the press event.
    /// </summary>
    /// <param name='isDown'>whether the button is down</param>
    void OnPress(bool isDown)
    {
        
    }

    /// <summary>
    /// Raises the drag event.
    /// </summary>
    /// <param name='delta'>The delta for a drag event. Not used.</param>
    void OnDrag(Vector2 delta)
    {
        
    }   
}
