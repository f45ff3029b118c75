/*
 * Button for the combat HUD that shows the base element's fade alpha on one sprite and its glow
 * alpha on a second sprite. It also switches an attached LWGameButton on or off as the element
 * moves between opaque and transparent. Awake first runs the base Awake, which reads the timing
 * settings, and then caches the game button that the state callbacks use.
 */
using UnityEngine;

public class LWPlayerGuiButton : LWPlayerGuiElement
{
    public UISprite buttonSprite;
    public UISprite glowSprite;
    private LWGameButton gameButton;

    #region Overrides

    protected override void OnFadeAlphaChanged(float currentFadeAlpha)
    {
        buttonSprite.color = ChangeAlpha(buttonSprite.color, currentFadeAlpha);
    }

    protected override void OnGlowAlphaChanged(float currentGlowAlpha)
    {
        glowSprite.color = ChangeAlpha(glowSprite.color, currentGlowAlpha);
    }

    protected override void OnInitState(ElementState initialState)
    {
        if (initialState == ElementState.Opaque)
        {
            gameButton.Enable(false);
        }
        else if (initialState == ElementState.Transparent)
        {
            gameButton.Disable();
        }
        else
            throw new System.Exception(string.Format("Invalid initial state: {0}", initialState.ToString()));
    }

    protected override void OnStateChanged(ElementState currentState, ElementState newState)
    {
        // The button is enabled as soon as a fade-in starts, not when it ends, and it is disabled
        // as soon as a fade-out starts, so it stays disabled for the whole dimming.
        if (newState == ElementState.FadingIn || currentState == ElementState.Hidden && newState == ElementState.Opaque)
        {
            gameButton.Enable(false);
        }
        else if (newState == ElementState.FadingOut || currentState == ElementState.Hidden && newState == ElementState.Transparent)
        {
            gameButton.Disable();
        }
    }

    #endregion Overrides

    #region MonoBehaviour

    /// <summary>
    /// This hides the base Awake instead of overriding it, so the base must be called here or the
    /// fade and glow timings are never read.
    /// </summary>
    protected new void Awake()
    {
        base.Awake();
        // The button must be cached in Awake, because the base Start calls OnInitState, which uses
        // it.
        gameButton = GetComponent<LWGameButton>();
    }

    #endregion MonoBehaviour
}
