/*
 * Holds settings for a charge quick-time event: a data class with a duration and charge and
 * uncharge speeds, and a descriptor with a charge increment and a threshold array. Each getter
 * returns the local field when its ovr flag is set or there is no parent. Otherwise it calls the
 * parent's getter, which applies its own flag, so lookup climbs the chain until some level
 * overrides. Setters write only the local field and leave the flag unchanged.
 */
using UnityEngine;

public class LWChargeQTEData : LWQTEData
{
    public bool ovrSeconds;
    public float seconds;

    public bool ovrChargeSpeed;
    public float chargeSpeed;

    public bool ovrUnchargeSpeed;
    public float unchargeSpeed;

    public float Seconds
    {
        get
        {
            CheckOverride(ovrSeconds);
            // Example: with seconds 3 here, ovrSeconds false and a parent whose Seconds is 2, this
            // returns 2; with ovrSeconds true it returns 3.
            return ((Object)parent != null && !ovrSeconds) ? (parent as LWChargeQTEData).Seconds : seconds;
        }

        set { seconds = value; }
    }

    public float ChargeSpeed
    {
        get
        {
            CheckOverride(ovrChargeSpeed);
            return ((Object)parent != null && !ovrChargeSpeed) ? (parent as LWChargeQTEData).ChargeSpeed : chargeSpeed;
        }

        set { chargeSpeed = value; }
    }

    public float UnchargeSpeed
    {
        get
        {
            CheckOverride(ovrUnchargeSpeed);
            return ((Object)parent != null && !ovrUnchargeSpeed) ? (parent as LWChargeQTEData).UnchargeSpeed : unchargeSpeed;
        }

        set { unchargeSpeed = value; }
    }

    public override GameObject GetQtePrefab()
    {
        return Resources.Load("Book/Prefabs/QTE/BookChargeQTE") as GameObject; ;
    }
}

public class LWChargeQTEDescriptor : LWQTEDescriptor
{
    [SerializeField]
    private float chargeIncrement;
    public bool ovrChargeIncrement;
    [SerializeField]
    private float[] thresholds;
    public bool ovrThresholds;

    public float ChargeIncrement
    {
        get
        {
            return ((Object)parent != null && !ovrChargeIncrement) ? (parent as LWChargeQTEDescriptor).ChargeIncrement : chargeIncrement;
        }

        set { chargeIncrement = value; }
    }

    public float[] Thresholds
    {
        get
        {
            // The resolved array itself is returned, so changing its elements changes the
            // thresholds stored on whichever level owns them.
            return ((Object)parent != null && !ovrThresholds) ? (parent as LWChargeQTEDescriptor).Thresholds : thresholds;
        }

        set { thresholds = value; }
    }
}
