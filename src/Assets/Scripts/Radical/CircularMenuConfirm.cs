/*
 * The confirm button of a circular menu option. A click reports the option to the menu root and
 * then to an optional delegate, unless the button is disabled, in which case only a different
 * sound plays. While the button is held down it shows the selection sprite and pauses the
 * background's alpha tween. MenuRoot must be set before the first enabled click.
 */
using UnityEngine;

public class CircularMenuConfirm : MonoBehaviour
{
    private CircularMenuRoot _menuRoot;
    public StorySchema.IconKey _optionType;
    private CircularMenuOptionConfirmed _onConfirmDelegate;
    private bool disabled;

    public GameObject selection;

    public CircularMenuRoot MenuRoot
    {
        set { _menuRoot = value; }
    }
    public StorySchema.IconKey OptionType
    {
        get { return _optionType; }
        set { _optionType = value; }
    }
    public CircularMenuOptionConfirmed OnConfirm
    {
        get { return _onConfirmDelegate; }
        set { _onConfirmDelegate = value; }
    }

    public void SetDisabled()
    {
        SetAlphaTweenEnabled(false);
        disabled = true;
    }

    public void SetEnabled()
    {
        SetAlphaTweenEnabled(true);
        disabled = false;
    }

    /// <summary>
    /// The menu root is notified before the optional OnConfirm delegate is called.
    /// </summary>
    private void OnClick()
    {
        if (disabled)
        {
            // play disabled sound here
            AudioManager.instance.PlaySound("sfx_multi_disabled");
        }
        else
        {
            AudioManager.instance.PlaySound("sfx_multi_select");
            _menuRoot.OptionConfirmed(_optionType);
            if (OnConfirm != null)
            {
                OnConfirm(_optionType);
            }
        }
    }

    private void OnPress(bool isDown)
    {
        if (!disabled && selection != null)
        {
            selection.SetActive(isDown);

            // The tween is stopped while the button is held and restarted when it is released.
            SetAlphaTweenEnabled(!isDown);
        }
    }

    public void SetSelectionColor(Color colorToSet)
    {
        if (selection != null)
        {
            selection.GetComponent<UISprite>().color = colorToSet;
        }
    }

    /// <summary>
    /// Finds a "Background" child even if it is inactive; that child must carry both a TweenAlpha
    /// and a UISprite. After resetting the tween, alpha is forced back to 1, so a stopped tween
    /// never leaves the background partly transparent.
    /// </summary>
    public void SetAlphaTweenEnabled(bool isEnabled)
    {
        Transform backgroundTransform = Radical.FindChildIncludingDeactivated(transform, "Background");
        TweenAlpha tweenAlpha = backgroundTransform.GetComponent<TweenAlpha>();
        tweenAlpha.Reset();
        tweenAlpha.enabled = isEnabled;

        UISprite spr = backgroundTransform.GetComponent<UISprite>();
        Color backgroundColor = spr.color;
        backgroundColor.a = 1.0f;
        spr.color = backgroundColor;
    }
}
