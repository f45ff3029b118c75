/*
 * Drives a technique button through three states: COOLDOWN while its tactical cooldown runs,
 * KAI_COOLDOWN while the player's kai is below the technique's KaiMod, and IDLE when it can be
 * used. Assigning TacticalCooldown chooses the starting state. OnCoolDownComplete, hooked onto the
 * cooldown, leaves COOLDOWN, and Update polls kai to leave KAI_COOLDOWN. All fill visuals go
 * through SetSlidersValue, which moves the slot slider, icon slider and skill ring together, and
 * SetIconSlider swaps the overlay sprite.
 */
using UnityEngine;

/// <summary>
/// Custom GUI button for the LWConsumablePower action.
/// </summary>
public class LWKaiActionButton : LWGameButton
{
    // Local state
    private enum KaiActionButtonState
    {
        IDLE,
        COOLDOWN,
        KAI_COOLDOWN
    }
    private KaiActionButtonState state = KaiActionButtonState.IDLE;

    public Transform backgroundTransform;
    public RingGauge skillRing;
    public UISlider slotSlider;
    public UISlider iconSlider;
    
    [HideInInspector]
    public LWConsumablePower playerKai;
    private LWTacticalCooldown techniqueCooldown;

    private Transform slotSliderForegroundTransform;
    private UIFilledSprite slotSliderForegroundSprite;
    private Transform iconSliderForegroundTransform;
    private UISprite iconSliderForeground;
    private Transform skillRingTransform;

    public LWItemTechnique Technique
    {
        // Dereferences techniqueCooldown, so it is valid only while a cooldown is assigned; Update
        // checks for that first.
        get { return techniqueCooldown.technique; }
    }

    public virtual LWTacticalCooldown TacticalCooldown
    {
        set
        {
            // The setter updates sliders through transforms cached in Start, so it must run after
            // Start.
            techniqueCooldown = value;
            
            // Update our gfx options
            float kaiCost = Technique.KaiMod;
            if (Technique.IconAtlasCombat != null)
            {
                SetIcon(Technique.IconName, Technique.IconAtlasCombat);
                // The base icon is dimmed to 20% alpha; the icon slider overlay draws the fill on
                // top of it.
                SetIconColor(new Color(1.0f,1.0f,1.0f,0.2f));
                SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, kaiCost > playerKai.Value);
            }

            // update the state
            if (techniqueCooldown.IsInCooldown())
            {
                state = KaiActionButtonState.COOLDOWN;
                // The sliders show the remaining time: an Amount of 0.25 gives a fill of 0.75.
                SetSlidersValue(1f - techniqueCooldown.Amount);
                // The completion callback is hooked only here; the kai shortage is handled by
                // polling in Update instead.
                techniqueCooldown.onCooldownComplete = OnCoolDownComplete;
                Disable();
            }
            else if (kaiCost > playerKai.Value)
            {
                state = KaiActionButtonState.KAI_COOLDOWN;
                SetSlidersValue(1f);
                Disable();
            }
            else
            {
                state = KaiActionButtonState.IDLE;
                SetSlidersValue(1f);
                Enable(false);
            }
        }
    }

    public void ResetButton()
    {
        if (techniqueCooldown != null)
        {
            // Detaching the callback stops a finished cooldown from calling back into this button.
            // Clearing the reference sends Update to its branch that keeps the sliders full.
            techniqueCooldown.onCooldownComplete = null;
            techniqueCooldown = null;
        }
        SetSlidersValue(1f);
        skillRing.amountFilled = 0;
        skillRing.UpdateMaterial();
    }

    public void SetHorizontalLayout(bool isHorizontal)
    {
        Vector3 angle;

        // Horizontal layout rotates the background and slot foreground 90 degrees and fills
        // sideways; SetSlidersValue reads this rotation to choose its scale axis.
        if (isHorizontal)
        {
            angle = backgroundTransform.localEulerAngles;
            angle.z = 90f;
            backgroundTransform.localEulerAngles = angle;
            angle = slotSliderForegroundTransform.localEulerAngles;
            angle.z = 90f;
            slotSliderForegroundTransform.localEulerAngles = angle;
            slotSliderForegroundSprite.fillDirection = UISprite.FillDirection.Horizontal;
        }
        else
        {
            angle = backgroundTransform.localEulerAngles;
            angle.z = 0f;
            backgroundTransform.localEulerAngles = angle;
            angle = slotSliderForegroundTransform.localEulerAngles;
            angle.z = 0f;
            slotSliderForegroundTransform.localEulerAngles = angle;
            slotSliderForegroundSprite.fillDirection = UISprite.FillDirection.Vertical;
        }
    }
    
    // Optimization so we don't calc it after each frame
    private void Start()
    {
        slotSliderForegroundTransform = slotSlider.foreground;
        iconSliderForegroundTransform = iconSlider.foreground;
        slotSliderForegroundSprite = slotSliderForegroundTransform.GetComponent<UIFilledSprite>();
        iconSliderForeground = iconSliderForegroundTransform.GetComponent<UIFilledSprite>();
        skillRingTransform = skillRing.transform;
    }

    private void Update()
    {
        if (techniqueCooldown != null)
        {
            if (state == KaiActionButtonState.COOLDOWN)
            {
                // This branch only refreshes the fill; leaving COOLDOWN depends on
                // onCooldownComplete firing.
                SetSlidersValue(1f - techniqueCooldown.Amount);
            }
            else if (state == KaiActionButtonState.KAI_COOLDOWN)
            {
                float kaiCost = Technique.KaiMod;

                // change the state if kai is high enough
                if (kaiCost <= playerKai.Value)
                {
                    SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, false);
                    state = KaiActionButtonState.IDLE;
                    SetSlidersValue(1f);
                    Enable(false);
                }
                else
                {
                    SetSlidersValue(1f);
                }
            }
        }
        else // Extra check on empty state in case we can't control the cd finished event
        {
            SetSlidersValue(1f);
        }
    }

    private void OnCoolDownComplete()
    {
        float kaiCost = Technique.KaiMod;

        // The cooldown has ended, but the button stays disabled if kai is still short and waits
        // for Update to find enough.
        if (kaiCost > playerKai.Value)
        {
            state = KaiActionButtonState.KAI_COOLDOWN;
            SetSlidersValue(1f);
        }
        else
        {
            SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, false);
            state = KaiActionButtonState.IDLE;
            SetSlidersValue(1f);
            Enable(false);
        }
    }
    
    protected void OnClick()
    {
    }

    private void SetIconSlider(string baseIconName, UIAtlas atlas, bool isKaiCooldown)
    {
        string spriteName = baseIconName;
        // The "_pressed" sprite is used when the technique is affordable, and the plain name when
        // kai is short.
        if (!isKaiCooldown)
            spriteName = spriteName + "_pressed";
        // Skips the rebuild when the overlay already shows this sprite and atlas.
        if (iconSliderForeground.spriteName == spriteName
            && iconSliderForeground.atlas == atlas)
            return;
        // The overlay is deactivated while its atlas, sprite and size change, then reactivated.
        iconSliderForeground.gameObject.SetActive(false);
        iconSliderForeground.atlas = atlas;
        iconSliderForeground.spriteName = spriteName;
        iconSliderForeground.MakePixelPerfect();
        iconSliderForeground.MarkAsChanged();
        iconSliderForeground.gameObject.SetActive(true);
    }

    private void SetSlidersValue(float value)
    {
        // Reads the slot's scale along its fill axis: y when unrotated, x after the horizontal
        // layout.
        float slotScale = slotSliderForegroundTransform.localEulerAngles.z == 0f ? slotSliderForegroundTransform.localScale.y : slotSliderForegroundTransform.localScale.x;
        float iconScale = iconSliderForegroundTransform.localScale.y;
        float skillScale = skillRingTransform.localScale.y;
        // Rescales the fill about the 0.5 centre by the slot-to-child scale ratio so the child
        // edges line up with the slot edge. With slot 2 and icon 4, a value of 1 gives 0.75 and 0
        // gives 0.25; when the ratio exceeds 1, Clamp01 caps results such as 1.5 at 1.
        float reducedValueIcon = Mathf.Clamp01(slotScale * (value - 0.5f) / iconScale + 0.5f);
        float reducedValueSkill = Mathf.Clamp01(slotScale * (value - 0.5f) / skillScale + 0.5f);
        slotSlider.sliderValue = value;
        iconSlider.sliderValue = reducedValueIcon;
        skillRing.verticalFill = reducedValueSkill;
        skillRing.UpdateMaterial();
    }
}
