// Stand-in for NGUI's UIImageButton (NGUI is absent): swaps its target sprite's name on hover and press, as NGUI does.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;

    void Awake()
    {
        if (target == null)
            target = GetComponentInChildren<UISprite>();
    }

    void OnEnable()
    {
        Show(normalSprite);
    }

    void OnHover(bool isOver)
    {
        if (enabled)
            Show(isOver ? hoverSprite : normalSprite);
    }

    void OnPress(bool pressed)
    {
        if (enabled)
            Show(pressed ? pressedSprite : normalSprite);
    }

    void Show(string spriteName)
    {
        if (target != null && !string.IsNullOrEmpty(spriteName))
        {
            target.spriteName = spriteName;
            target.MakePixelPerfect();
        }
    }
}
