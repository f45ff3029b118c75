/*
 * Refills an assigned consumable power every frame while the component is enabled. It starts
 * disabled with no power; Restart enables it unless Freeze has been called, Pause disables it, and
 * UnFreeze clears the freeze and restarts.
 */
using UnityEngine;

public class LWConsumablePowerUpdater : MonoBehaviour
{
    [HideInInspector]
    public LWConsumablePower consumablePower;

    private bool freezed;

    private void Awake()
    {
        consumablePower = null;
        enabled = false;
    }

    private void Start()
    {
    }

    public LWConsumablePower ConsumablePower
    {
        set { consumablePower = value; }
    }


    public void Restart()
    {
        if (!freezed)
        {
            enabled = true;
        }
    }

    public void Pause()
    {
        enabled = false;
    }

    public void Freeze()
    {
        freezed = true;
        Pause();
    }

    public void UnFreeze()
    {
        freezed = false;
        Restart();
    }

    public void Update()
    {
        if (consumablePower != null)
        {
            var reffillPointsMod = consumablePower.RefillPointsMod;
            if (reffillPointsMod != 0f)
            {
                // Treats the modifier as a per-second rate: a value of 2 over a 0.5-second frame
                // adds 1.
                reffillPointsMod *= Time.deltaTime;
                consumablePower.Increase(reffillPointsMod);
            }
        }
    }
}
