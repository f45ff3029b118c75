/*
 * Runs a technique button whose two sliders show the progress of an LWTacticalCooldown and whose
 * state is IDLE, COOLDOWN or DISABLED. Start caches the slider foregrounds. After that, Setup
 * binds the cooldown, an enable test and an optional handler for presses while disabled, and it
 * picks the first state. Update tracks the cooldown while in COOLDOWN and polls the enable test
 * while DISABLED. COOLDOWN is left only through the cooldown's onCooldownComplete callback.
 * ResetButton detaches the cooldown and shows the sliders full.
 */
using System;
using UnityEngine;

public class LWTechniqueButton : LWGameButton
{
    public Transform backgroundTransform;
    public GameObject skillBackground;
    public GameObject skillUpgradeIcon;
    public UISprite skillRingFill;
    public UISlider slotSlider;
    public UISlider iconSlider;

    /// <summary>
    /// Polled by Update while the button is DISABLED; a true result moves the button to IDLE.
    /// </summary>
    private EnabledConditionDelegate enabledCondition;
    private Action<LWTechniqueButton> pressOnDisabled;
    /// <summary>
    /// Decides whether Setup fills the skill ring and whether UpdatePersistentState shows the skill
    /// background.
    /// </summary>
    private bool upgradableTechnique;
    private TechniqueButtonState state;
    private LWTacticalCooldown cooldown;
    private Transform slotSliderForegroundTransform;
    private Transform iconSliderForegroundTransform;
    private UIFilledSprite slotSliderForegroundSprite;
    private UISprite iconSliderForeground;

    /// <summary>
    /// Read only in the DISABLED polling: when set, a button whose condition still fails is
    /// disabled instead of enabled with true.
    /// </summary>
    private bool techniqueLocked;

    private void Awake()
    {
        base.Awake();
        this.techniqueLocked = false;
    }

    public LWItemTechnique Technique
    {
        get
        {
            return cooldown.technique;
        }
    }

    public bool TechniqueLocked
    {
        set
        {
            techniqueLocked = value;
        }
        get
        {
            return techniqueLocked;
        }
		
    }

    private enum TechniqueButtonState 
    {
        IDLE,
        COOLDOWN,
        DISABLED
    }

    /// <summary>
    /// Setup calls SetSlidersValue, which reads transforms cached in Start, so Setup must run after
    /// Start. The icon slider shows the plain icon when the technique is unavailable or cooling
    /// down, and the pressed variant otherwise. The completion callback is hooked only in the
    /// cooldown branch.
    /// </summary>
    public void Setup(Action<LWGameButton> onClickMethod, LWTacticalCooldown cooldown, EnabledConditionDelegate enabledCondition, Action<LWTechniqueButton> pressOnDisabled = null, bool upgradableTechnique = false)
    {
        this.onClickMethod = onClickMethod;
        this.cooldown = cooldown;
        this.enabledCondition = enabledCondition;
        this.pressOnDisabled = pressOnDisabled;
        this.upgradableTechnique = upgradableTechnique;

        if (Technique.IconAtlasCombat != null)
        {
            SetIcon(Technique.IconName, Technique.IconAtlasCombat);
            SetIconColor(new Color(1f, 1f, 1f, 0.2f));
            SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, !enabledCondition.Invoke(this) || cooldown.IsInCooldown());
        }

        if (upgradableTechnique && skillRingFill != null)
        {
            // Dividing as floats gives a ring fill of 0.3 for 3 of 10 points.
            skillRingFill.fillAmount = (float)Technique.SkillPoints / (float)LWItemTechnique.MaxSkillPoints;
            skillRingFill.MarkAsChanged();
        }

        if (cooldown.IsInCooldown())
        {
            state = TechniqueButtonState.COOLDOWN;
            // The sliders show 1 - Amount, so an Amount of 0.25 draws 0.75.
            SetSlidersValue(1f - cooldown.Amount);
            cooldown.onCooldownComplete = this.OnCoolDownComplete;
            this.Disable();
        }
        else if (!enabledCondition.Invoke(this))
        {
            state = TechniqueButtonState.DISABLED;
            SetSlidersValue(1f);
            this.Enable(true);
        }
        else
        {
            state = TechniqueButtonState.IDLE;
            SetSlidersValue(1f);
            this.Enable(false);
        }
    }

    public void ResetButton()
    {
        // Clearing the callback first keeps a cooldown that is still running from calling into a
        // button that has released it.
        if (cooldown != null)
        {
            cooldown.onCooldownComplete = null;
            cooldown = null;
        }
        SetSlidersValue(1f);

        if (skillRingFill != null)
        {
            skillRingFill.fillAmount = 0;
            skillRingFill.MarkAsChanged();
        }
    }

    /// <summary>
    /// Turning the slot foreground to 90 degrees also changes which scale axis SetSlidersValue
    /// reads, because that method branches on this rotation being exactly 0.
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
    /// When disabled is true the base sprite name is kept; otherwise "_pressed" is appended, so
    /// "icon" becomes "icon_pressed". Nothing is rebuilt when the sprite name and atlas already
    /// match.
    /// </summary>
    private void SetIconSlider(string baseIconName, UIAtlas atlas, bool disabled)
    {
        string IconName = baseIconName;
        if (!disabled)
        {
            IconName = string.Format("{0}_pressed", IconName);
        }
        
        if (iconSliderForeground.spriteName != IconName ||  iconSliderForeground.atlas != atlas) 
        {
            iconSliderForeground.gameObject.SetActive(false);
            iconSliderForeground.atlas = atlas;
            iconSliderForeground.spriteName = IconName;
            iconSliderForeground.MakePixelPerfect();
            UIAtlas.Sprite nguiSprite = iconSliderForeground.GetAtlasSprite();
            // The icon is shifted by half the padding difference times the inner size: paddingLeft
            // 0.1, paddingRight 0 and an inner width of 64 give x = 0.1 * 64 * 0.5 = 3.2.
            float x = (nguiSprite.paddingLeft - nguiSprite.paddingRight) * nguiSprite.inner.width * 0.5f;
            float y = (nguiSprite.paddingBottom - nguiSprite.paddingTop) * nguiSprite.inner.height * 0.5f;
            Vector3 iconSliderForegroundPosition = new Vector3(x, y, 0);
            iconSliderForeground.transform.localPosition = iconSliderForegroundPosition;
            iconSliderForeground.MakePixelPerfect();
            iconSliderForeground.MarkAsChanged();
            iconSliderForeground.gameObject.SetActive(true);
        }
    }

    protected void OnClick()
    {
        // A click acts only when the button is enabled, IDLE and passes DifficultyBaseCondition;
        // the cooldown is started with Play(true) before the base click handling runs.
        if (buttonEnabled && state == TechniqueButtonState.IDLE)
        {
            if (DifficultyBaseCondition())
            {
                cooldown.Play(true);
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

    /// <summary>
    /// Without a skill background nothing changes. Otherwise the upgrade icon follows
    /// Technique.Upgraded for upgradable techniques and is hidden for all others.
    /// </summary>
    public void UpdatePersistentState()
    {
        if (skillBackground != null)
        {
            if (upgradableTechnique)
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
                if (skillUpgradeIcon != null)
                {
                    skillUpgradeIcon.SetActive(false);
                }
            }
        }
    }

    public void UpdateIconSize()
    {   
        iconSliderForeground.MakePixelPerfect();
        iconSliderForeground.MarkAsChanged();
    }

    /// <summary>
    /// IDLE has no per-frame work, and without a cooldown the sliders are held full.
    /// </summary>
    private void Update()
    {       
        if(cooldown != null)
        {
            switch(state)
            {
                case TechniqueButtonState.COOLDOWN:
                {
                    SetSlidersValue(1f - cooldown.Amount);
                    break;
                }
                case TechniqueButtonState.DISABLED:
                {                    
                    if (!enabledCondition.Invoke(this))
                    {
                        SetSlidersValue(1f);
                        // A locked technique stays disabled; otherwise it gets Enable(true), the
                        // same call Setup makes for this state.
                        if (techniqueLocked)
                        {
                            this.Disable();
                        } 
                        else 
                        {
                            this.Enable(true);
                        }
                        
                    }
                    else
                    {
                        // Once the condition holds, the pressed icon is shown and the button
                        // becomes IDLE and enabled.
                        SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, false);
                        state = TechniqueButtonState.IDLE;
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
     /// Called by the cooldown when it finishes. In the failing case it does not call Enable or
     /// Disable, and leaves that to the DISABLED polling in Update.
     /// </summary>
     private void OnCoolDownComplete()
    {
        if (!enabledCondition.Invoke(this))
        {
            state = TechniqueButtonState.DISABLED;
            SetSlidersValue(1f);
        }
        else
        {
            SetIconSlider(Technique.IconName, Technique.IconAtlasCombat, false);
            state = TechniqueButtonState.IDLE;
            SetSlidersValue(1f);
            Enable(false);
        }
    }

    /// <summary>
    /// Reacts only to the press-down of an enabled DISABLED button. The difficulty test reduces to:
    /// not Hard, or combat unlocked. pressOnDisabled is optional.
    /// </summary>
    void OnPress(bool isDown)
    {
        GameState.DifficultyLevel difficulty = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;

        if (buttonEnabled && state == TechniqueButtonState.DISABLED && isDown )
        {
            if(difficulty != GameState.DifficultyLevel.Hard || (difficulty == GameState.DifficultyLevel.Hard && LWArenaManager.combatManager.IsCombatUnlocked()) )
            {
                if(pressOnDisabled != null)
                {
                    pressOnDisabled(this);
                }
            }
        }

    }

    /// <summary>
    /// Maps the slot value onto the icon slider as clamp01(s * (value - 0.5) / i + 0.5). Here s is
    /// the slot foreground's y scale when upright, or its x scale when turned, and i is the icon's
    /// y scale. With s = 80, i = 100 and a value of 1 the icon slider gets 0.9, and a value of 0.5
    /// stays 0.5 for any scales.
    /// </summary>
    private void SetSlidersValue(float value)
    {        
        float transformSliderFGScale = (slotSliderForegroundTransform.localEulerAngles.z == 0) ? slotSliderForegroundTransform.localScale.y : slotSliderForegroundTransform.localScale.x;
        float iconSliderFGScale = iconSliderForegroundTransform.localScale.y;

        float iconSliderFGValue = Mathf.Clamp01((transformSliderFGScale * (value - 0.5f)) / iconSliderFGScale + 0.5f);

        slotSlider.sliderValue = value;
        iconSlider.sliderValue = iconSliderFGValue;
    }
}
