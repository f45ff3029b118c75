// Stand-in for NGUI's UISlider (NGUI is absent): its value fills the foreground sprite, or else scales the foreground, as NGUI does.
using UnityEngine;

/// <summary>
/// Only setting sliderValue moves the foreground here; unlike NGUI's slider, there is no dragging,
/// thumb or change notification.
/// </summary>
public class UISlider : MonoBehaviour
{
    public enum Direction
    {
        Horizontal,
        Vertical
    }

    public Transform foreground;
    public Direction direction = Direction.Horizontal;

    [SerializeField]
    float rawValue = 1f;

    bool sized;
    Vector3 fullSize;

    public float sliderValue
    {
        get { return rawValue; }
        set
        {
            rawValue = Mathf.Clamp01(value);
            UpdateForeground();
        }
    }

    void UpdateForeground()
    {
        if (foreground == null)
            return;
        UISprite sprite = foreground.GetComponent<UISprite>();
        if (sprite != null && sprite.type == UISprite.Type.Filled)
        {
            sprite.fillAmount = rawValue;
            return;
        }
        if (!sized)
        {
            sized = true;
            fullSize = foreground.localScale;
        }
        foreground.localScale = direction == Direction.Horizontal
            ? new Vector3(fullSize.x * rawValue, fullSize.y, fullSize.z)
            : new Vector3(fullSize.x, fullSize.y * rawValue, fullSize.z);
    }
}
