using UnityEngine;

/// <summary>
/// This widget represents the amount of time remaining as tactical time
/// </summary>
public class LWTacticalTimeSlider : MonoBehaviour
{
    [HideInInspector]
    public LWTacticalTime tacticalTime;

    // BAR
    private UIFilledSprite bar;

    public LWTacticalTime TacticalTime
    {
        set
        {
            tacticalTime = value;
            // Start updates
            this.enabled = true;
        }
    }

    private void Awake()
    {
        bar = GetComponentInChildren<UIFilledSprite>();
        this.enabled = false;
    }

    // BAR ****************************************************************************
    private void Update()
    {
        bar.fillAmount = tacticalTime.Amount;
    }

}
