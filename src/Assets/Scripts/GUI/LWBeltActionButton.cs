/*
 * Belt slot button that tracks an item's cooldown and stack count and can be locked. Setup binds
 * it to an LWTacticalCooldown and sets its starting state. While in COOLDOWN, Update redraws the
 * icon fill from the cooldown's progress. The cooldown's completion callback returns it to IDLE
 * and re-enables it if the enabled condition allows. Enable and OnClick both refuse while cooling
 * down or locked.
 */
using System;
using UnityEngine;

public class LWBeltActionButton : LWGameButton
{
	private enum BeltButtonState
	{
		IDLE,
		COOLDOWN
	}

	protected bool _locked;

	[HideInInspector]
	public UISprite buttonIconBackground;

	public UIAtlas normalAtlas;

	public UIAtlas cooldownAtlas;

	[HideInInspector]
	public LWItem item;

	public GameObject stackCounterRoot;

	public DigitalCounter counter;

	private BeltButtonEnabledConditionDelegate enabledCondition;

	private UISprite lockSprite;

	/// <summary>
	/// IDLE accepts clicks; COOLDOWN only animates the fill until OnCoolDownComplete.
	/// </summary>
	private LWBeltActionButton.BeltButtonState state;

	/// <summary>
	/// Technique reads through this field, so Technique is only valid after Setup.
	/// </summary>
	private LWTacticalCooldown cooldown;

    void Awake()
    {
        base.Awake();

        // The icon background child is required. The lock sprite is optional, and without it
        // LockSelector and UnlockSelector do nothing, so _locked stays false.
        buttonIconBackground = transform.FindChild("IconRoot/IconBackground").GetComponent<UISprite>();
        Transform lockSpriteTransform = transform.FindChild("Lock/Sprite");
        if ((bool)lockSpriteTransform)
        {
            lockSprite = lockSpriteTransform.GetComponent<UISprite>();
            this.UnlockSelector();
        }
    }

	public LWItemTechnique Technique
	{
		get
		{
			return this.cooldown.technique;
		}
	}

	/// <summary>
	/// The stack number is hidden for counts of 0 or 1 and shown from 2 upward.
	/// </summary>
	public void UpdateCounter()
	{
		int stackCounter = this.item.StackCounter;
		if (stackCounter < 2)
		{
			this.stackCounterRoot.SetActive(false);
		}
		else
		{
			this.stackCounterRoot.SetActive(true);
			this.counter.SetValue(stackCounter);
		}
	}

	public override void Enable(bool isWarning)
	{
        // Blocks enabling while the cooldown runs or the selector is locked; OnCoolDownComplete is
        // the path that re-enables after a cooldown.
        if (this.cooldown != null && this.cooldown.IsInCooldown())
        {
            return;
        }

		if (this._locked)
		{
			return;
		}
		base.Enable(isWarning);
	}

	public override void Disable()
	{
		base.Disable();
	}

	public void Setup(LWTacticalCooldown cooldown, Action<LWGameButton> onClickMethod, BeltButtonEnabledConditionDelegate enabledCondition)
	{
		this.cooldown = cooldown;
		this.onClickMethod = onClickMethod;
		this.enabledCondition = enabledCondition;
		// Replaces any earlier completion callback on this cooldown, so only the last button set
		// up with it is notified.
		cooldown.onCooldownComplete = OnCoolDownComplete;
		// SetIcon puts both the icon and its background on the cooldown atlas; SetNormalAtlas then
		// moves only the foreground icon back to the normal atlas, so the background keeps the
		// cooldown atlas.
		this.SetIcon(this.Technique.IconName, this.cooldownAtlas);
		this.SetNormalAtlas();
		this.UnlockSelector();
		if (this.cooldown.IsInCooldown())
		{
			this.state = LWBeltActionButton.BeltButtonState.COOLDOWN;
			// Fill is 1 minus the cooldown amount: with Amount 0.75 the icon shows 0.25 filled and
			// grows toward full as Amount falls.
			this.SetIconFill(1f - this.cooldown.Amount);
			this.SetCooldownAtlas();
			this.Disable();
		}
		else
		{
			this.state = LWBeltActionButton.BeltButtonState.IDLE;
			this.Enable(false);
		}
	}

	public override void SetIcon(string iconSpriteName, UIAtlas atlas)
	{
		// Skips all work when neither sprite nor atlas changes.
		if (this.buttonIcon.spriteName == iconSpriteName && this.buttonIcon.atlas == atlas)
		{
			return;
		}
		this.buttonIcon.gameObject.SetActive(false);
		this.buttonIcon.atlas = atlas;
		this.buttonIcon.spriteName = iconSpriteName;
		this.buttonIcon.MakePixelPerfect();
		this.buttonIcon.MarkAsChanged();
		this.buttonIcon.gameObject.SetActive(true);

		this.buttonIconBackground.gameObject.SetActive(false);
		this.buttonIconBackground.atlas = atlas;
		this.buttonIconBackground.spriteName = iconSpriteName;
		this.buttonIconBackground.MakePixelPerfect();
		this.buttonIconBackground.MarkAsChanged();
		this.buttonIconBackground.gameObject.SetActive(true);
	}

	public void LockSelector()
	{
		if (this.lockSprite)
		{
			this._locked = true;
			this.lockSprite.gameObject.SetActive(true);
		}
	}

	public void UnlockSelector()
	{
		if (this.lockSprite)
		{
			this._locked = false;
			this.lockSprite.gameObject.SetActive(false);
		}
    }

	protected void OnClick()
    {
        if (QualityManager.useQualityDebugger)
        {
            // Quality index comes from the last character of the object name: a name ending in '3'
            // gives 3 - 1 = 2.
            int newQuality = name[name.Length - 1] - '1';
            int currentQuality = QualitySettings.GetQualityLevel();
            // Picking a new level switches quality and makes sure the game is paused; picking the
            // current level again just toggles the pause.
            if (newQuality != currentQuality)
            {
                QualitySettings.SetQualityLevel(newQuality, true);
                if (!TimeManager.Instance.IsPaused())
                {
                    TimeManager.Instance.SetPause(true);
                }
            }
            else
            {
                TimeManager.Instance.SetPause(!TimeManager.Instance.IsPaused());
            }
            QualityManager qualityManager = UnityEngine.Object.FindObjectOfType(typeof(QualityManager)) as QualityManager;
            qualityManager.SetQuality(newQuality);
        }
        else if (this.buttonEnabled && !this._locked && this.state == LWBeltActionButton.BeltButtonState.IDLE && LWArenaManager.combatManager.IsCombatUnlocked())
		{
			base.OnClick();
		}
	}

	/// <summary>
	/// Puts the button into COOLDOWN with the current fill and cooldown atlas; Update takes over
	/// the fill from here.
	/// </summary>
	public void StartCooldown()
	{
		this.state = LWBeltActionButton.BeltButtonState.COOLDOWN;
		this.SetIconFill(1f - this.cooldown.Amount);
		this.SetCooldownAtlas();
		this.Disable();
	}

	private void Update()
	{
		switch (this.state)
		{
		case LWBeltActionButton.BeltButtonState.COOLDOWN:
		{
			this.SetIconFill(1f - this.cooldown.Amount);
			break;
        }
		}
	}

	private void OnCoolDownComplete()
	{
		this.state = LWBeltActionButton.BeltButtonState.IDLE;
		this.SetIconFill(1f);
		this.SetNormalAtlas();
		// Re-enabled only when the condition from Setup says so; otherwise the button stays
		// disabled though idle.
		if (this.enabledCondition())
		{
			this.Enable(false);
		}
	}

	private void SetNormalAtlas()
	{
		this.buttonIcon.atlas = this.normalAtlas;
		this.buttonIcon.MarkAsChanged();
    }

	private void SetCooldownAtlas()
	{
		this.buttonIcon.atlas = this.cooldownAtlas;
		this.buttonIcon.MarkAsChanged();
    }

    private void SetIconFill(float fillValue)
    {
        this.buttonIcon.fillAmount = fillValue;
        this.buttonIcon.MarkAsChanged();
    }
}
