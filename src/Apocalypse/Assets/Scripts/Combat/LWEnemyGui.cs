/*
 * Keeps a selection marker floating over one enemy and sends that enemy's floating combat text to
 * the shared player GUI. Awake finds the SelectorRoot child and the optional CooldownRoot and
 * WarningRoot children under it, clears every flag and leaves the marker hidden. The selection and
 * sixth-sense setters each re-run UpdateSelector, which picks which of the four sprites draw. Each
 * frame, Update eases the marker toward the enemy and sets both fill sprites from the tactical
 * time or consumable power source that has been assigned. The Show methods all anchor their text
 * at the enemy transform, at height initialHeadY plus headYOffset.
 */
using UnityEngine;

public class LWEnemyGui : MonoBehaviour 
{
    public Transform enemyTransform;
    private float initialHeadY = 0f;
    private float headYOffset = 0f;
    private GameObject selectorRoot;
    public Vector3 selectorOffset;
    public float selectorAdaptionSpeed;
    public UISprite selectedBackground;
    public UISprite selectedFill;
    public UISprite unselectedBackground;
    public UISprite unselectedFill;

	private bool isSixthSenseActive = false;
	private bool isSelected = false;
    
    private LWTacticalTime tacticalTime;
    private LWConsumablePower endurance;

    private GameObject cooldownRoot;
    private bool showCooldown;

    private GameObject warningRoot;
    private bool showWarning;
    
	void Awake () 
    {
        headYOffset = 0f;
        // SelectorRoot is required, because Show, Hide and Update use it without a null check,
        // while the cooldown and warning roots may be absent.
        selectorRoot = Radical.FindChildIncludingDeactivated(transform, "SelectorRoot").gameObject;

        var cooldownTransform = Radical.FindChildIncludingDeactivated(selectorRoot.transform, "CooldownRoot");
        cooldownRoot = cooldownTransform != null ? cooldownTransform.gameObject : null;
        if(cooldownRoot != null)
        {
            cooldownRoot.SetActive(false);
        }
        showCooldown = false;
        // Running the show path and then the hide path leaves the root deactivated with its
        // animation stopped and showCooldown false.
        ShowCooldownAnimation();
        HideCooldownAnimation();

        var warningTransform = Radical.FindChildIncludingDeactivated(selectorRoot.transform, "WarningRoot");
        warningRoot = warningTransform != null ? warningTransform.gameObject : null;
        if (warningRoot != null)
        {
            warningRoot.SetActive(false);
        }
        showWarning = false;
        ShowWarningAnimation();
        HideWarningAnimation();
        
        isSixthSenseActive = false;
		isSelected = false;
        tacticalTime = null;
        endurance = null;

        // With both flags false, this turns all four sprites off before the marker is hidden.
        UpdateSelector();
        Hide();
	}

    public Transform EnemyTransform 
    {
        set
        {
            enemyTransform = value;
            // The height is captured once, when the transform is assigned, so later vertical
            // movement of the enemy does not change where combat text appears; only headYOffset is
            // added to it.
            initialHeadY = enemyTransform.position.y;
        }
    }

    public float HeadYOffset 
    {
        set
        {
            headYOffset = value;
        }
    }

	public bool IsEnemySelected
	{
		set
		{
			isSelected = value;
            // Re-evaluating here means the sprites switch immediately rather than on the next
            // frame.
            UpdateSelector();
		}
	}
    
	public bool IsSixthSenseActive
	{
		set
		{
			isSixthSenseActive = value;
			UpdateSelector();
		}
	}
    
    public LWTacticalTime TacticalTime
    {
        set { tacticalTime = value; }
    }

    public LWConsumablePower ConsumablePower
    {
        set { endurance = value; }
    }

    public void Enable()
    {
    }

    public void Disable()
    {
    }

    public void Show()
    {
        selectorRoot.SetActive(true);
        // Replays the stored cooldown and warning flags, so an animation requested while the
        // marker was hidden starts once it becomes visible.
        UpdateCooldownAnimation();
        UpdateWarningAnimation();
    }

    /// <summary>
    /// Selected with sixth sense shows the selected background and fill; selected alone shows only
    /// the selected background; sixth sense alone shows the unselected background and fill; neither
    /// hides all four.
    /// </summary>
    protected void UpdateSelector()
    {
        if (isSelected && isSixthSenseActive)
        {
            selectedBackground.enabled = true;
            selectedFill.enabled = true;
            unselectedBackground.enabled = false;
            unselectedFill.enabled = false;
        }
        else if (isSelected && !isSixthSenseActive)
        {
            selectedBackground.enabled = true;
            selectedFill.enabled = false;
            unselectedBackground.enabled = false;
            unselectedFill.enabled = false;
        }
        else if (!isSelected && isSixthSenseActive)
        {
            selectedBackground.enabled = false;
            selectedFill.enabled = false;
            unselectedBackground.enabled = true;
            unselectedFill.enabled = true;
        }
        else
        {
            selectedBackground.enabled = false;
            selectedFill.enabled = false;
            unselectedBackground.enabled = false;
            unselectedFill.enabled = false;
        }

        // MarkAsChanged is called on all four sprites in every case, so each one is redrawn
        // whichever branch ran.
        selectedBackground.MarkAsChanged();
        selectedFill.MarkAsChanged();
        unselectedBackground.MarkAsChanged();
        unselectedFill.MarkAsChanged();
    }

    public void Hide()
    {
        selectorRoot.SetActive(false);
    }

    public void ToggleDebug(bool debugOn)
    {
    }

	public void ShowDamagePoints(int damage,bool isCritic)
	{
        // Every text helper below passes the same anchor, so damage, buffs, misses and immunities
        // stack at one point above the enemy.
        LWArenaManager.guiManager.playerGui.ShowEnemyDamagePoints(enemyTransform, initialHeadY + headYOffset, damage, isCritic);
    }

    public void ShowDebuffDamagePoints(int damage)
    {
        LWArenaManager.guiManager.playerGui.ShowEnemyDebuffDamagePoints(enemyTransform, initialHeadY + headYOffset, damage);
    }

    public void ShowBuff(BuffId type, bool immune = false)
    {
        LWArenaManager.guiManager.playerGui.ShowEnemyBuff(enemyTransform, initialHeadY + headYOffset, type, immune);
    }

    public void ShowBuffRemoval(BuffId type)
    {
        LWArenaManager.guiManager.playerGui.ShowEnemyBuffRemoval(enemyTransform, initialHeadY + headYOffset, type);
    }

    public void ShowMiss()
	{
        LWArenaManager.guiManager.playerGui.ShowEnemyMiss(enemyTransform, initialHeadY + headYOffset);
    }

    public void ShowImmune()
    {
        LWArenaManager.guiManager.playerGui.ShowEnemyImmune(enemyTransform, initialHeadY + headYOffset);
	}

	public void UpdateHiddenBars()
	{
		if(gameObject.activeSelf)
		{

		}
	}
    
    public void ShowCooldownAnimation()
    {
        showCooldown = true;
        UpdateCooldownAnimation();
    }

    /// <summary>
    /// Both branches expect an UnscaledAnimationPlayer on the root; the null check covers only a
    /// missing root.
    /// </summary>
    private void UpdateCooldownAnimation()
    {
        if (cooldownRoot != null)
        {
            if (showCooldown)
            {
                cooldownRoot.SetActive(true);
                UnscaledAnimationPlayer p = cooldownRoot.GetComponent<UnscaledAnimationPlayer>();
                // The animation restarts on each call, including the replay from Show.
                p.PlayUnscaledAnimation("EnemyCooldown", false, null, 1f);
            }
            else
            {
                cooldownRoot.GetComponent<UnscaledAnimationPlayer>().StopAnimation();
                cooldownRoot.SetActive(false);
            }
        }
    }
    
    public void HideCooldownAnimation()
    {
        showCooldown = false;
        UpdateCooldownAnimation();
    }

    public void ShowWarningAnimation()
    {
        showWarning = true;
        UpdateWarningAnimation();
    }

    private void UpdateWarningAnimation()
    {
        // Mirrors UpdateCooldownAnimation, using WarningRoot and its own clip.
        if (warningRoot != null)
        {
            if (showWarning)
            {
                warningRoot.SetActive(true);
                UnscaledAnimationPlayer p = warningRoot.GetComponent<UnscaledAnimationPlayer>();
                p.PlayUnscaledAnimation("EnemyWarning", false, null, 1f);
            }
            else
            {

                warningRoot.GetComponent<UnscaledAnimationPlayer>().StopAnimation();
                warningRoot.SetActive(false);
            }
        }
    }

    public void HideWarningAnimation()
    {
        showWarning = false;
        UpdateWarningAnimation();
    }

    void Update()
    {
        Vector3 newPos = selectorRoot.transform.position;
        // enemyTransform is read every frame, so it must be assigned before this component
        // updates.
        Vector3 targetPos = enemyTransform.position;
        targetPos += selectorOffset;
        // The marker moves a fixed fraction of the remaining gap each frame, not scaled by time.
        // For example, with speed 0.2 and a gap of 10 units, it moves 2 units, then 1.6. A speed
        // of 1 snaps it to the target, and a speed of 0 never moves it.
        newPos = newPos + selectorAdaptionSpeed * (targetPos - newPos);
        selectorRoot.transform.position = newPos;

        if (tacticalTime != null)
        {
            // The percentage is scaled by 0.01 into the sprite's 0–1 fill range, so 75 gives 0.75.
            selectedFill.fillAmount = tacticalTime.CurrentPercentage * 0.01f;
            unselectedFill.fillAmount = tacticalTime.CurrentPercentage * 0.01f;
        }

        if (endurance != null)
        {
            // Amount is used unscaled, and because it is written after the tactical time value, it
            // wins whenever both sources are set.
            selectedFill.fillAmount = endurance.Amount;
            unselectedFill.fillAmount = endurance.Amount;
        }
    }
}
