/*
 * Shows a tactical-time bar made of two stacked filled sprites, plus a glow on the bar and on a
 * wolf-eye sprite. Awake loads tuning values from the settings registry and leaves the component
 * disabled. Assigning TacticalTime turns Update on and picks the cooldown or the ready look. Each
 * frame Update copies tacticalTime.Amount into both fills and eases each sprite's alpha toward its
 * target. It also steps a glow state machine that goes Off, GlowingIn, On, GlowingOut and back to
 * Off.
 */
using UnityEngine;

public class LWTacticalTimeGUI : MonoBehaviour
{
    public UISprite barGlow;
    public UISprite wolfEyeGlow;
    /// <summary>
    /// In the On state this curve is sampled at flickeringTimer / blinkRampDuration; a curve value
    /// of 0 gives full alpha and a value of 1 gives blinkAlphaBase.
    /// </summary>
    public AnimationCurve barGlowFlickering;
    private BarState barState;
    private LWTacticalTime tacticalTime;

    // BAR
    private UIFilledSprite filledSprite;
    private UIFilledSprite cooldownSprite;
    /// <summary>
    /// Snap distance for the glow fades: GlowingIn ends once alpha is within this of 1, and
    /// GlowingOut ends once alpha falls below it.
    /// </summary>
    private float glowThreshold;
    private float glowTime;
    private float currentGlowSpeed;
    private float glowAlpha;
    private float blinkRampDuration;
    private float blinkAlphaRange;
    private float flickeringTimer;
    private float blinkAlphaBase;
    private float cooldownTargetAlpha;
    private float foregroundTargetAlpha = 1.0f;

    public LWTacticalTime TacticalTime
    {
        set
        {
            tacticalTime = value;
            // Start updates
            this.enabled = true;
            // With GlowThreshold above zero, the ready branch starts the glow at alpha 1, so the
            // first Update finds 1 - 1 below the threshold and goes from GlowingIn to On without a
            // visible fade.
            if (tacticalTime.IsInCooldown())
            {
                InvertFill(false);
                SetGlowState(false);
            }
            else
            {
                glowAlpha = 1.0f;
                InvertFill(true);
                SetGlowState(true);
            }
        }
    }

    /// <summary>
    /// Only two transitions are taken here. A request made during a fade is ignored, so that fade
    /// runs to its end state first. Speed is zeroed so SmoothDamp starts from rest.
    /// </summary>
    public void SetGlowState(bool value)
    {
        if (barState == BarState.On && !value)
        {
            currentGlowSpeed = 0f;
            barState = BarState.GlowingOut;
        }
        else if (barState == BarState.Off && value)
        {
            currentGlowSpeed = 0f;
            barState = BarState.GlowingIn;
        }
    }

    /// <summary>
    /// Sets invert on both fills together and picks which sprite fades in: true targets the
    /// foreground at 1 and the cooldown sprite at 0, and false does the reverse.
    /// </summary>
    public void InvertFill(bool value)
    {
        filledSprite.invert = value;
        cooldownSprite.invert = value;

        if (value)
        {
            foregroundTargetAlpha = 1.0f;
            cooldownTargetAlpha = 0.0f;
        }
        else
        {
            foregroundTargetAlpha = 0.0f;
            cooldownTargetAlpha = 1.0f;    
        }
    }

    // AWAKE ****************************************************************************

    private void Awake()
    {

        Registry r = LWApplication.GetInstance().Settings;
        barState = BarState.Off;
        filledSprite = transform.FindChild("Foreground").GetComponent<UIFilledSprite>();
        // Kept off until TacticalTime is set, since Update dereferences tacticalTime.
        this.enabled = false;
        // Starting in COOLDOWN gives an empty fill, otherwise the fill is full; the cooldown
        // sprite copies it.
        filledSprite.fillAmount = LWApplication.GetInstance().CurrentPlayerState.TacticalTimeStartState == LWTacticalState.COOLDOWN ? 0.0f : 1.0f;

        cooldownSprite = transform.FindChild("Cooldown").GetComponent<UIFilledSprite>();
        cooldownSprite.fillAmount = filledSprite.fillAmount;

        glowThreshold = r.GetFloat("Combat/GUI/TacticalTime/GlowThreshold");
        glowTime = r.GetFloat("Combat/GUI/TacticalTime/GlowTime");
        blinkRampDuration = r.GetFloat("Combat/GUI/TacticalTime/BlinkRampDuration");
        blinkAlphaRange = r.GetFloat("Combat/GUI/TacticalTime/BlinkAlphaRange");
        blinkAlphaBase = 1.0f - blinkAlphaRange;
        currentGlowSpeed = 0.0f;
        glowAlpha = 0.0f;
        flickeringTimer = 0.0f;
    }

    // Update ****************************************************************************
    private void Update()
    {
        filledSprite.fillAmount = tacticalTime.Amount;
        cooldownSprite.fillAmount = filledSprite.fillAmount;

        // Fader foreground
        if (filledSprite.alpha != foregroundTargetAlpha)
        {
            // Each frame this closes a share of the remaining gap: with a delta of 0.02 the share
            // is 0.1, so alpha goes from 0 to 0.1 and then 0.19 on its way to 1.
            filledSprite.alpha += TimeManager.Instance.GetUnscaledDeltaTime() * 5.0f * (foregroundTargetAlpha - filledSprite.alpha);
            filledSprite.MarkAsChanged();
        }

        // Fader cooldown
        if (cooldownSprite.alpha != cooldownTargetAlpha)
        {
            cooldownSprite.alpha += TimeManager.Instance.GetUnscaledDeltaTime() * 5.0f * (cooldownTargetAlpha - cooldownSprite.alpha);
            cooldownSprite.MarkAsChanged();
        }

        float timeDelta;

        switch (barState)
        {
            case BarState.GlowingIn:
                timeDelta = TimeManager.Instance.GetUnscaledDeltaTime();
                glowAlpha = Mathf.SmoothDamp(glowAlpha, 1.0f, ref currentGlowSpeed, glowTime, Mathf.Infinity, timeDelta);
                // With a threshold of 0.05, an alpha of 0.96 ends the fade. The state becomes On,
                // alpha snaps to 1 and the pulse curve restarts from time 0.
                if (1.0f - glowAlpha < glowThreshold)
                {
                    barState = BarState.On;
                    flickeringTimer = 0f;
                    glowAlpha = 1.0f;
                }
                barGlow.color = ChangeAlpha(barGlow.color, glowAlpha);
                wolfEyeGlow.color = ChangeAlpha(wolfEyeGlow.color, glowAlpha);
                wolfEyeGlow.MarkAsChanged();
                break;
            case BarState.GlowingOut:
                timeDelta = TimeManager.Instance.GetUnscaledDeltaTime();
                glowAlpha = Mathf.SmoothDamp(glowAlpha, 0.0f, ref currentGlowSpeed, glowTime, Mathf.Infinity, timeDelta);
                if (glowAlpha < glowThreshold)
                {
                    barState = BarState.Off;
                    glowAlpha = 0.0f;
                }
                barGlow.color = ChangeAlpha(barGlow.color, glowAlpha);
                wolfEyeGlow.color = ChangeAlpha(wolfEyeGlow.color, glowAlpha);
                wolfEyeGlow.MarkAsChanged();
                break;
            case BarState.On:
                timeDelta = TimeManager.Instance.GetUnscaledDeltaTime();
                flickeringTimer += timeDelta;
                // A curve value c gives (1 - c) * range + base; with a range of 0.4 and c = 0.5,
                // alpha is 0.5 * 0.4 + 0.6 = 0.8.
                glowAlpha = (1.0f - barGlowFlickering.Evaluate(flickeringTimer / blinkRampDuration)) * blinkAlphaRange + blinkAlphaBase;
                barGlow.color = ChangeAlpha(barGlow.color, glowAlpha);
                wolfEyeGlow.color = ChangeAlpha(wolfEyeGlow.color, glowAlpha);
                wolfEyeGlow.MarkAsChanged();
                break;
        }

    }

    private Color ChangeAlpha(Color original, float alpha)
    {
        return new Color(original.r, original.g, original.b, alpha);
    }

    private enum BarState
    {
        Off,
        GlowingIn,
        On,
        GlowingOut
    }
}
