/*
 * Base class for combat HUD elements that fade between full opacity and a set transparent alpha,
 * and play one glow pulse when made opaque. Opaque, Transparent and Hide pick a target state.
 * Update then moves the fade and glow alphas toward their targets with SmoothDamp each frame and
 * snaps each one to its end value once it is within a threshold read from settings. Subclasses
 * draw the alphas through the two alpha callbacks and react to transitions through OnInitState and
 * OnStateChanged, which run before the stored state is updated.
 */
using UnityEngine;

public abstract class LWPlayerGuiElement : MonoBehaviour
{
    public bool startOpaque;
    /// <summary>
    /// This alpha is the fade-out target and the value the element starts with when startOpaque is
    /// false.
    /// </summary>
    public float transparentAlpha;

    /// <summary>
    /// A glow pulse rises to 1, falls back to 0, then stops.
    /// </summary>
    private enum GlowState
    {
        Off,
        GlowingIn,
        GlowingOut
    }

    protected enum ElementState
    {
        Opaque,
        FadingOut,
        Transparent,
        FadingIn,
        Hidden
    };

    private ElementState elementState;
    private GlowState glowState;
    private float currentFadeAlpha;
    private float currentGlowAlpha;
    private float fadingTime;
    private float fadingThreshold;
    private float glowingTime;
    private float glowingThreshold;
    private float currentFadeSpeed;
    private float currentGlowSpeed;

    protected abstract void OnFadeAlphaChanged(float currentFadeAlpha);

    protected abstract void OnGlowAlphaChanged(float currentGlowAlpha);

    protected abstract void OnInitState(ElementState initialState);

    protected abstract void OnStateChanged(ElementState currentState, ElementState newState);

    #region Control

    /// <summary>
    /// This only acts when the element is transparent, fading out or hidden, so calling it while
    /// opaque or fading in does not restart the glow.
    /// </summary>
    public void Opaque()
    {
        if (elementState == ElementState.Transparent ||
            elementState == ElementState.FadingOut ||
            elementState == ElementState.Hidden)
        {
            gameObject.SetActive(true);

            // The fade speed is reset so the SmoothDamp starts from rest and not with velocity
            // left over from the last fade.
            currentFadeSpeed = 0.0f;
            ChangeElementState(ElementState.FadingIn);

            glowState = GlowState.GlowingIn;
        }
    }

    public void Transparent()
    {
        if (elementState == ElementState.Opaque ||
            elementState == ElementState.FadingIn ||
            elementState == ElementState.Hidden)
        {
            gameObject.SetActive(true);

            // A transparent element shows no glow, so any pulse in progress is cut off at once
            // instead of being left to finish.
            if (glowState == GlowState.GlowingIn || glowState == GlowState.GlowingOut)
            {
                currentGlowAlpha = 0.0f;
                OnGlowAlphaChanged(currentGlowAlpha);
                glowState = GlowState.Off;
            }

            currentFadeSpeed = 0.0f;
            ChangeElementState(ElementState.FadingOut);
        }
    }

    /// <summary>
    /// Deactivating the object stops Update, and the fade alpha is left where it was, so a later
    /// Opaque or Transparent call fades on from that value.
    /// </summary>
    public void Hide()
    {
        if (elementState != ElementState.Hidden)
        {
            gameObject.SetActive(false);

            currentGlowAlpha = 0.0f;
            OnGlowAlphaChanged(currentGlowAlpha);
            glowState = GlowState.Off;

            ChangeElementState(ElementState.Hidden);
        }
    }

    #endregion Control

    #region MonoBehaviour

    protected void Awake()
    {
        var settings = LWApplication.GetInstance().Settings;

        fadingTime = settings.GetFloat("Combat/GUI/PlayerGUI/FadingTime");
        fadingThreshold = settings.GetFloat("Combat/GUI/PlayerGUI/FadingThreshold");
        // This is halved because a pulse has two legs, rising and falling, and each leg uses this
        // time; a setting of 0.4 gives 0.2 per leg.
        glowingTime = settings.GetFloat("Combat/GUI/PlayerGUI/GlowingTime") / 2.0f;
        glowingThreshold = settings.GetFloat("Combat/GUI/PlayerGUI/GlowingThreshold");
    }

    // Use this for initialization
    protected void Start()
    {
        currentGlowAlpha = 0.0f;
        glowState = GlowState.Off;

        if (startOpaque)
        {
            // The subclass gets the initial state before any alpha is pushed to it.
            InitElementState(ElementState.Opaque);
            currentFadeAlpha = 1.0f;
        }
        else
        {
            InitElementState(ElementState.Transparent);
            currentFadeAlpha = transparentAlpha;
        }

        OnFadeAlphaChanged(currentFadeAlpha);
        OnGlowAlphaChanged(currentGlowAlpha);
    }

    // Update is called once per frame
    private void Update()
    {
        var deltaTime = TimeManager.Instance.GetUnscaledDeltaTime();

        // Fading
        switch (elementState)
        {
            case ElementState.FadingIn:
                currentFadeAlpha = Mathf.SmoothDamp(currentFadeAlpha, 1.0f, ref currentFadeSpeed, fadingTime,
                    Mathf.Infinity, deltaTime);
                // SmoothDamp only comes close to its target and never lands on it, so without this
                // snap the state would never become Opaque. For example, with a threshold of 0.01,
                // an alpha of 0.995 leaves a gap of 0.005, so it snaps to 1.
                if (1.0f - currentFadeAlpha < fadingThreshold)
                {
                    currentFadeAlpha = 1.0f;
                    currentGlowSpeed = 0.0f;
                    ChangeElementState(ElementState.Opaque);
                }

                OnFadeAlphaChanged(currentFadeAlpha);
                break;

            case ElementState.FadingOut:
                currentFadeAlpha = Mathf.SmoothDamp(currentFadeAlpha, transparentAlpha, ref currentFadeSpeed, fadingTime,
                    Mathf.Infinity, deltaTime);
                // This is the same snap, measured as the distance still left above
                // transparentAlpha.
                if (currentFadeAlpha - transparentAlpha < fadingThreshold)
                {
                    currentFadeAlpha = transparentAlpha;
                    ChangeElementState(ElementState.Transparent);
                }

                OnFadeAlphaChanged(currentFadeAlpha);
                break;
        }

        // Glow
        switch (glowState)
        {
            case GlowState.GlowingIn:
                currentGlowAlpha = Mathf.SmoothDamp(currentGlowAlpha, 1.0f, ref currentGlowSpeed, glowingTime,
                    Mathf.Infinity, deltaTime);
                if (1.0f - currentGlowAlpha < glowingThreshold)
                {
                    currentGlowAlpha = 1.0f;
                    // The speed is reset at the peak so the fall starts from rest and does not
                    // carry the upward velocity.
                    currentGlowSpeed = 0.0f;
                    glowState = GlowState.GlowingOut;
                }

                OnGlowAlphaChanged(currentGlowAlpha);
                break;

            case GlowState.GlowingOut:
                currentGlowAlpha = Mathf.SmoothDamp(currentGlowAlpha, 0.0f, ref currentGlowSpeed, glowingTime,
                    Mathf.Infinity, deltaTime);
                // Once the glow drops below the threshold it is set to exactly 0 and the pulse
                // ends.
                if (currentGlowAlpha < glowingThreshold)
                {
                    currentGlowAlpha = 0.0f;
                    glowState = GlowState.Off;
                }

                OnGlowAlphaChanged(currentGlowAlpha);
                break;
        }
    }

    #endregion MonoBehaviour

    /// <summary>
    /// Keeps the color's RGB and replaces only its alpha.
    /// </summary>
    protected Color ChangeAlpha(Color original, float alpha)
    {
        return new Color(original.r, original.g, original.b, alpha);
    }

    #region Control

    private void InitElementState(ElementState initialState)
    {
        OnInitState(initialState);
        elementState = initialState;
    }

    /// <summary>
    /// OnStateChanged gets the old state while elementState still holds it; the new state is stored
    /// only after the callback returns.
    /// </summary>
    private void ChangeElementState(ElementState newState)
    {
        OnStateChanged(elementState, newState);
        elementState = newState;
    }

    #endregion Control
}
