using System;
using UnityEngine;

/// <summary>
/// A button of the book GUI (bookstand panels, scroll pages): an icon over a background,
/// that forwards NGUI clicks to OnButtonClicked and can be enabled or disabled.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class BookGuiButton : MonoBehaviour
{
    public UISprite foregroundImage;

    // The icon shown in place of the foreground sprite after SwitchForegroundIcon
    public string alternateForegroundSprite;

    private static readonly Color enabledColor = new Color(1f, 1f, 1f);
    private static readonly Color disabledColor = new Color(0.5f, 0.5f, 0.5f);

    private Action<GameObject> onButtonClicked;
    public Action<GameObject> OnButtonClicked
    {
        get { return onButtonClicked; }
        set { onButtonClicked = value; }
    }

    public void Enable()
    {
        collider.enabled = true;
        SetForegroundColor(enabledColor);
    }

    public void Disable()
    {
        collider.enabled = false;
        SetForegroundColor(disabledColor);
    }

    /// <summary>
    /// Swaps the foreground icon with the alternate one.
    /// </summary>
    public void SwitchForegroundIcon()
    {
        string currentSprite = foregroundImage.spriteName;
        foregroundImage.spriteName = alternateForegroundSprite;
        alternateForegroundSprite = currentSprite;
        foregroundImage.MakePixelPerfect();
    }

    private void SetForegroundColor(Color color)
    {
        // keep the alpha, which may be animated
        color.a = foregroundImage.alpha;
        foregroundImage.color = color;
    }

    protected void OnClick()
    {
        if (onButtonClicked != null)
        {
            onButtonClicked(gameObject);
        }
    }
}
