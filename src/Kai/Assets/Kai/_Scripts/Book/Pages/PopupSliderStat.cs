using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Popup slider stat.
/// 
/// This handles animating the different stat sliders in the level up popup when 
/// a player levels.
/// </summary>
public class PopupSliderStat : MonoBehaviour
{
    /// <summary>
    /// Represents the type of stat.
    /// </summary>
    public enum StatType
    {
        Vitality,
        Endurance,
        KaiPower
    }

    /// <summary>
    /// The type of stat.
    /// </summary>
    public StatType statType;

    /// <summary>
    /// The bar track.
    /// </summary>
    public Transform barTrack;

    /// <summary>
    /// The frame sprite.
    /// </summary>
    public UISprite frameSprite;

    /// <summary>
    /// The margin on the left hand of the frame sprite to align the frame with
    /// the coinsiding fill amounts.
    /// </summary>
    public float frameLeftBorder;

    /// <summary>
    /// The margin on the right hand of the frame sprite to align the frame with
    /// the coinsiding fill amounts.
    /// </summary>
    public float frameRightBorder;

    /// <summary>
    /// The minimum width of the fill from 0 - .. (i.e. this should line up with
    /// your full width of the filled PopupStatSlider bit.
    /// </summary>
    public float minFrameWidth;

    /// <summary>
    /// Value max stat value / max stat cap.
    /// </summary>
    public float saturationScale;

    /// <summary>
    /// The filled sprite.
    /// </summary>
    public UISprite filledSprite;

    /// <summary>
    /// The glow sprite.
    /// </summary>
    public UISprite glow;

    /// <summary>
    /// The value text box.
    /// </summary>
    public UniTextBox valueTextBox;

    /// <summary>
    /// The current player state.
    /// </summary>
    private PlayerState playerState;

    /// <summary>
    /// True if the slider animation should be skipped.
    /// </summary>
    private bool skipSliderAnimation;

    /// <summary>
    /// Initialize the slider with an initial value.
    /// </summary>
    /// <param name="initialValue">Initial value.</param>
    public void Init(float initialValue)
    {
        playerState = LWApplication.GetInstance().CurrentPlayerState;

        valueTextBox.text = string.Format("{0:D}/{1:D}",
            Mathf.CeilToInt(initialValue), GetMaxModStatValue());

        valueTextBox.FormatText(suppressInitialAnimation:false);

        float pixelsPerPoint = barTrack.localScale.x / 
            (GetCapStatValue() * saturationScale);
        float scaledMaxModStat = GetMaxModStatValue() * pixelsPerPoint;

        Vector3 pos = frameSprite.transform.localScale;
        pos.x = Mathf.Clamp(scaledMaxModStat, 
            minFrameWidth, barTrack.localScale.x);

        frameSprite.transform.localScale = pos;
        
        pos = filledSprite.transform.localScale;
        pos.x = frameSprite.transform.localScale.x - frameLeftBorder -
            frameRightBorder;
        filledSprite.transform.localScale = pos;

        filledSprite.fillAmount = initialValue / GetMaxModStatValue();
        
        glow.transform.localScale = pos;
        skipSliderAnimation = initialValue == GetCurrentStatValue();
    }

    /// <summary>
    /// Animates the attached slider.
    /// </summary>
    /// <param name="onEnd">Method to call at the end of the animation.</param>
    public IEnumerator ChangedSliderCoroutine(Action onEnd)
    {
        if (!skipSliderAnimation)
        {
            valueTextBox.text = string.Format("{0:D}/{1:D}",
                GetCurrentStatValue(), GetMaxModStatValue());

            valueTextBox.FormatText(suppressInitialAnimation:false);

            float statFillTime = LWApplication.GetInstance()
                .Settings.GetFloat("Combat/GUI/PowerBar/FillTime", 0.0f);

            float currentVelocity = 0;
            var progress = 0.0f;
            var startFillAmount = filledSprite.fillAmount;
            var targetFillAmount = GetCurrentStatAmount();

            while (progress < 0.99f)
            {
                float alpha = (progress < 0.5f) ?
                    Mathf.Clamp01(4.0f * progress) :
                    Mathf.Clamp01(4.0f * (1.0f - progress));

                glow.color = new Color(glow.color.r, glow.color.g,
                    glow.color.b, alpha);
                glow.MarkAsChanged();

                progress = Mathf.SmoothDamp(progress, 1.0f, 
                    ref currentVelocity, statFillTime);
                filledSprite.fillAmount = 
                    Mathf.Lerp(startFillAmount, targetFillAmount, progress);
                filledSprite.MarkAsChanged();

                yield return null;
            }

            filledSprite.fillAmount = targetFillAmount;
            filledSprite.MarkAsChanged();
        }

        yield return new WaitForSeconds(0.5f);

        if (onEnd != null)
        {
            onEnd();
        }
    }

    /// <summary>
    /// Returns the modified NumericStat total as a slightly inflated (ceiling)
    /// value.
    /// </summary>
    /// <returns>The mod stat value.</returns>
    private int GetMaxModStatValue()
    {
        float value = 0.0f;
        switch (statType)
        {
            case StatType.Vitality:
                value = playerState.MaxHealthMod;
                break;
            case StatType.Endurance:
                value = playerState.MaxEnduranceMod;
                break;
            case StatType.KaiPower:
                value = playerState.MaxKaiMod;
                break;
        }

        return Mathf.CeilToInt(value);
    }

    /// <summary>
    /// Returns the stat cap as a slightly inflated (ceiling) value.
    /// </summary>
    /// <returns>The cap stat value.</returns>
    private int GetCapStatValue()
    {
        float value = 0.0f;
        switch (statType)
        {
            case StatType.Vitality:
                value = playerState.CapHealth;
                break;
            case StatType.Endurance:
                value = playerState.CapHealth;
                break;
            case StatType.KaiPower:
                value = playerState.CapHealth;
                break;
        }

        return Mathf.CeilToInt(value);
    }

    /// <summary>
    /// Returns the a particular stat value.
    /// </summary>
    /// <returns>The current stat value.</returns>
    private float GetCurrentStatAmount()
    {
        float value = 0.0f;
        switch (statType)
        {
            case StatType.Vitality:
                value = playerState.Health.Amount;
                break;
            case StatType.Endurance:
                value = playerState.Endurance.Amount;
                break;
            case StatType.KaiPower:
                value = playerState.KaiPower.Amount;
                break;
        }

        return value;
    }

    /// <summary>
    /// Returns the a particular stat value.
    /// </summary>
    /// <returns>The current stat value.</returns>
    private int GetCurrentStatValue()
    {
        float value = 0.0f;
        switch (statType)
        {
            case StatType.Vitality:
                value = playerState.Health.Value;
                break;
            case StatType.Endurance:
                value = playerState.Endurance.Value;
                break;
            case StatType.KaiPower:
                value = playerState.KaiPower.Value;
                break;
        }

        return Mathf.CeilToInt(value);
    }
}
