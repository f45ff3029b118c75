/*
 * Confirm button with a pulsing icon. SetActive turns the collider and the icon's TweenAlpha on or
 * off together, and Update keeps the tween off whenever the button is inactive. NGUI press
 * messages swap the filler and icon sprites and toggle a highlight, and click messages invoke
 * OnClickDelegate. OnEnable resets the sprites to their normal look.
 */
using System;
using UnityEngine;

/// <summary>
/// The button the user can tap to confirm changes in this page.
/// </summary>
public class OptionsPageConfirmButton : MonoBehaviour
{
    public UISprite filler;
    public UIAtlas fillerAtlas;
    public string normalFillerSprite;
    public string pressedFillerSprite;
    public UISprite icon;
    public UIAtlas iconAtlas;
    public string normalIconSprite;
    public string pressedIconSprite;
    public UISprite highlight;

    private bool isActive;
    private TweenAlpha tweenAlpha;

    // Input delegates
    private Action onClickDelegate;
    public Action OnClickDelegate
    {
        get
        {
            return onClickDelegate;
        }
        set
        {
            onClickDelegate = value;
        }
    }

    public void SetActive(bool active)
    {
        isActive = active;
        // With the collider disabled, touches no longer reach the button, so no press or click
        // messages arrive.
        collider.enabled = active;
        tweenAlpha.enabled = active;
    }

    public bool IsActive
    {
        get { return isActive; }
    }

    void Awake()
    {
        // The tween lives on the icon object. SetActive uses it, so it must be found before the
        // first SetActive(false).
        tweenAlpha = icon.GetComponent<TweenAlpha>();
        SetActive(false);
    }

    void OnEnable()
    {
        SetButtonAppearance();
    }

    void Update()
    {
        // Switches the tween back off on any frame it is found enabled while the button is
        // inactive.
        if (!isActive && tweenAlpha.enabled)
        {
            tweenAlpha.enabled = false;
        }
    }

    private void OnPress(bool pressed)
    {
        // Checks the component's enabled flag, not isActive, so press visuals run whenever the
        // component is enabled.
        if (enabled)
        {
            // Stops the pulse while held and forces the icon fully opaque, since the tween may
            // have left it partly faded; the highlight is visible only while held.
            tweenAlpha.enabled = !pressed;
            filler.spriteName = pressed ? pressedFillerSprite : normalFillerSprite;
            filler.MakePixelPerfect();
            icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, 1f);
            icon.spriteName = pressed ? pressedIconSprite : normalIconSprite;
            icon.MakePixelPerfect();

            var hightlightAlpha = pressed ? 1f : 0f;
            highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, hightlightAlpha);
        }
    }

    private void OnClick()
    {
        if (onClickDelegate != null)
        {
            onClickDelegate();
        }
    }

    private void SetButtonAppearance()
    {
        icon.atlas = iconAtlas;
        icon.spriteName = normalIconSprite;
        icon.MakePixelPerfect();
        filler.atlas = fillerAtlas;
        filler.spriteName = normalFillerSprite;
        filler.MakePixelPerfect();
        // The highlight starts hidden, with zero alpha.
        highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, 0f);
        highlight.MakePixelPerfect();
    }
}
