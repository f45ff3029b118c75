/*
 * Runs a weapon action button for a technique whose use costs endurance and Kai. Assigning
 * TechniqueCooldown picks IDLE, COOLDOWN or POWER_COOLDOWN, and it must happen after Start and
 * after playerEndurance and playerKai are set. POWER_COOLDOWN means one of the costs is above the
 * player's current value. Update refreshes the skill ring, tracks cooldown progress and rechecks
 * the costs while in POWER_COOLDOWN; the cooldown's onCooldownComplete callback ends COOLDOWN.
 * Pressing a button held back by its costs blinks each resource bar that falls short and fades in
 * a thumb marking the cost.
 */
using UnityEngine;

public class LWWeaponActionButton : LWGameButton
{
    public Transform backgroundTransform;
    public UISprite skillRingFill;
    public GameObject skillBackground;
    public GameObject skillUpgradeIcon;
    public UISlider slotSlider;
    public UISlider iconSlider;
    [HideInInspector]
    public LWConsumablePower playerEndurance;
    [HideInInspector]
    public LWConsumablePower playerKai;
    public LWConsumablePowerGui enduranceBar;
    public LWLinearThumb enduranceWarningThumb;
    public LWConsumablePowerGui kaiBar;
    public LWLinearThumb kaiWarningThumb;
    public float maxSkillPointsBarSize;
    [HideInInspector]
    public string weaponRole;

    private WeaponActionButtonState state;
    private LWTacticalCooldown techniqueCooldown;
    private Transform slotSliderForegroundTransform;
    private UIFilledSprite slotSliderForegroundSprite;
    private UISprite iconSliderForeground;
    private Transform iconSliderForegroundTransform;

    public LWItemTechnique Technique
    {
        get
        {
            return techniqueCooldown.technique;
        }
    }

    /// <summary>
    /// Costs are tested with a strict greater-than, so a cost of 20 with 20 endurance counts as
    /// affordable and gives IDLE. The icon slider shows the plain icon when a cost is out of reach
    /// and the pressed variant otherwise. The completion callback is hooked only in the cooldown
    /// branch.
    /// </summary>
    public LWTacticalCooldown TechniqueCooldown
    {
        set
        {
            techniqueCooldown = value;
            float enduranceMod = Technique.EnduranceMod;
            float kaiMod = Technique.KaiMod;

            if (Technique.IconAtlasCombat != null)
            {
                SetIcon(Technique.IconName, Technique.IconAtlasCombat);
                SetIconColor(new Color(1f, 1f, 1f, 0.2f));
                SetIconSlider(Technique.IconName, Technique.IconAtlasCombat,
                    enduranceMod > playerEndurance.Value || kaiMod > playerKai.Value);
            }

            if (techniqueCooldown.IsInCooldown())
            {
                state = WeaponActionButtonState.COOLDOWN;
                SetSlidersValue(1f - techniqueCooldown.Amount);
                techniqueCooldown.onCooldownComplete = this.OnCoolDownComplete;
                this.Disable();
            }
            else if (enduranceMod > playerEndurance.Value || kaiMod > playerKai.Value)
            {
                state = WeaponActionButtonState.POWER_COOLDOWN;
                SetSlidersValue(1f);
                this.Enable(true);
            }
            else
            {
                state = WeaponActionButtonState.IDLE;
                SetSlidersValue(1f);
                this.Enable(false);
            }
        }
    }

    private enum WeaponActionButtonState
    {
        IDLE,
        COOLDOWN,
        POWER_COOLDOWN
    }

    /// <summary>
    /// Clearing onCooldownComplete keeps a cooldown that is still running from calling this button
    /// after it is detached.
    /// </summary>
    public void ResetButton()
    {
        if (techniqueCooldown != null)
        {
            techniqueCooldown.onCooldownComplete = null;
            techniqueCooldown = null;
        }

        SetSlidersValue(1f);

        if (skillRingFill != null)
        {
            skillRingFill.fillAmount = 0;
            skillRingFill.MarkAsChanged();
        }
    }

    /// <summary>
    /// The 90-degree turn of the slot foreground also switches SetSlidersValue over to reading the
    /// x scale.
    /// </summary>
    public void SetHorizontalLayout(bool isHorizontal)
    {
        if (isHorizontal)
        {
            Vector3 eulerAngles = backgroundTransform.localEulerAngles;
            eulerAngles.z = 90;
            backgroundTransform.localEulerAngles = eulerAngles;
            eulerAngles = slotSliderForegroundTransform.localEulerAngles;
            eulerAngles.z = 90f;
            slotSliderForegroundTransform.localEulerAngles = eulerAngles;
            slotSliderForegroundSprite.fillDirection = UIFilledSprite.FillDirection.Horizontal;
        }
        else
        {
            Vector3 eulerAngles = backgroundTransform.localEulerAngles;
            eulerAngles.z = 0;
            backgroundTransform.localEulerAngles = eulerAngles;
            eulerAngles = slotSliderForegroundTransform.localEulerAngles;
            eulerAngles.z = 0f;
            slotSliderForegroundTransform.localEulerAngles = eulerAngles;
            slotSliderForegroundSprite.fillDirection = UIFilledSprite.FillDirection.Vertical;
        }
    }

    public void SetIconSlider(string baseIconName, UIAtlas atlas)
    {
        SetIconSlider(baseIconName, atlas, true);
    }

    /// <summary>
    /// A click acts only when the button is enabled, IDLE and passes DifficultyBaseCondition; here
    /// the cooldown is started with Play(false).
    /// </summary>
    protected void OnClick()
    {
        if (buttonEnabled && state == WeaponActionButtonState.IDLE)
        {
            if (DifficultyBaseCondition())
            {
                techniqueCooldown.Play(false);
                base.OnClick();
            }
        }
    }

    private void Start()
    {
        slotSliderForegroundTransform = slotSlider.foreground;
        slotSliderForegroundSprite = slotSliderForegroundTransform.GetComponent<UIFilledSprite>();
        iconSliderForegroundTransform = iconSlider.foreground;
        iconSliderForeground = iconSliderForegroundTransform.GetComponent<UIFilledSprite>();
    }

    public void UpdatePersistentState()
    {
        if (skillBackground != null)
        {
            // Only the main-weapon and Sword of the Sun roles show the skill background. Other
            // roles hide it and leave the upgrade icon as it was.
            bool isMainWeapon = weaponRole == LWInteractiveWeapon.mainWeaponTag 
																|| weaponRole == LWInteractiveWeapon.swordOfTheSunTag;
            if (isMainWeapon)
            {
                skillBackground.SetActive(true);
                if (skillUpgradeIcon != null)
                {
                    skillUpgradeIcon.SetActive(Technique.Upgraded);
                }
            }
            else
            {
                skillBackground.SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (techniqueCooldown != null)
        {
            if (skillRingFill != null)
            {
                // The ring is recomputed every frame as a float ratio, so 3 of 10 points fill it
                // to 0.3.
                skillRingFill.fillAmount = (float)Technique.SkillPoints / (float)LWItemTechnique.MaxSkillPoints;
                skillRingFill.MarkAsChanged();
            }

            switch (state)
            {
                case WeaponActionButtonState.COOLDOWN:
                {
                    SetSlidersValue(1f - techniqueCooldown.Amount);
                    break;
                }
                case WeaponActionButtonState.POWER_COOLDOWN:
                {
                    float enduranceCost = Technique.EnduranceMod;
                    float kaiCost = Technique.KaiMod;
                    // Costs are rechecked every frame against the current values; once both fit,
                    // the pressed icon is shown and the button becomes IDLE and enabled.
                    if (enduranceCost > playerEndurance.Value || kaiCost > playerKai.Value)
                    {
                        SetSlidersValue(1f);
                        this.Enable(true);
                    }
                    else
                    {
                        SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, false);
                        state = WeaponActionButtonState.IDLE;
                        SetSlidersValue(1f);
                        Enable(false);
                    }

                    break;
                }
            }
        }
        else
        {
            SetSlidersValue(1f);
        }
    }

    /// <summary>
    /// Runs when the cooldown finishes and uses the same cost test to send the button to
    /// POWER_COOLDOWN or IDLE; the POWER_COOLDOWN branch leaves enabling to Update.
    /// </summary>
    private void OnCoolDownComplete()
    {
        float enduranceCost = Technique.EnduranceMod;
        float kaiCost = Technique.KaiMod;
        if (enduranceCost > playerEndurance.Value || kaiCost > playerKai.Value)
        {
            state = WeaponActionButtonState.POWER_COOLDOWN;
            SetSlidersValue(1f);
        }
        else
        {
            SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, false);
            state = WeaponActionButtonState.IDLE;
            SetSlidersValue(1f);
            Enable(false);
        }
    }

    void OnPress(bool isDown)
    {
        // Requires an enabled POWER_COOLDOWN button, a press-down and unlocked combat. Each
        // resource that falls short gets its own warning, so both warnings can show at once.
        if (buttonEnabled && state == WeaponActionButtonState.POWER_COOLDOWN && isDown && LWArenaManager.combatManager.IsCombatUnlocked())
        {
            float enduranceCost = Technique.EnduranceMod;
            float kaiCost = Technique.KaiMod;
            if (enduranceCost > playerEndurance.Value)
            {
                EnduranceWarning();
            }
            if (kaiCost > playerKai.Value)
            {
                KaiWarning();
            }
        }

    }

    /// <summary>
    /// When isEnduranceCooldown is true the plain icon name is kept, and when false "_pressed" is
    /// appended. Unlike the technique button, no padding offset is applied.
    /// </summary>
    private void SetIconSlider(string baseIconName, UIAtlas atlas, bool isEnduranceCooldown)
    {
        string IconName = baseIconName;
        if (!isEnduranceCooldown)
        {
            IconName = string.Format("{0}_pressed", IconName);
        }

        if (iconSliderForeground.spriteName == IconName && iconSliderForeground.atlas == atlas)
        {
            return;
        }
        iconSliderForeground.gameObject.SetActive(false);
        iconSliderForeground.atlas = atlas;
        iconSliderForeground.spriteName = IconName;
        iconSliderForeground.MakePixelPerfect();
        iconSliderForeground.MarkAsChanged();
        iconSliderForeground.gameObject.SetActive(true);
    }

    /// <summary>
    /// Value 0.5 always maps to 0.5, and with a slot scale of 80 and an icon scale of 100 a full
    /// value gives 0.9.
    /// </summary>
    private void SetSlidersValue(float value)
    {
        //transformSliderFGScale = Scale of FGvalue when foreground == 100% // the size of the components isn't regular
        float transformSliderFGScale = slotSliderForegroundTransform.localEulerAngles.z == 0 ? slotSliderForegroundTransform.localScale.y : slotSliderForegroundTransform.localScale.x;
        float iconSliderFGScale = iconSliderForegroundTransform.localScale.y;

        //iconsliderFGValue = Scale of FGvalue / Height of foreground
        float iconSliderFGValue = Mathf.Clamp01((transformSliderFGScale * (value - 0.5f)) / iconSliderFGScale + 0.5f);

        slotSlider.sliderValue = value;
        iconSlider.sliderValue = iconSliderFGValue;
    }

    /// <summary>
    /// The thumb is placed at the cost divided by the bar's GetMaxValueMod, so a cost of 30 on a
    /// maximum of 120 puts it at 0.25.
    /// </summary>
    private void EnduranceWarning()
    {
        enduranceBar.Blink();
        enduranceWarningThumb.SetValue(Technique.EnduranceMod / enduranceBar.GetMaxValueMod());
        enduranceWarningThumb.FadeIn();
    }

    private void KaiWarning()
    {
        kaiBar.Blink();
        kaiWarningThumb.SetValue(Technique.KaiMod / kaiBar.GetMaxValueMod());
        kaiWarningThumb.FadeIn();
    }

}
