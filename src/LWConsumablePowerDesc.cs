using System;
using Object = UnityEngine.Object;
using UnityEngine;

[Serializable]
public class LWConsumablePowerDesc
{
    public float refillPoints;
    [HideInInspector]
    public float refillRate = 1f;
    /// <summary>
    /// The malus on Value to properly refill the Power.
    /// </summary>
    [HideInInspector]
    public float startValueMalus;

    /// <param name="source">To copy from.</param>
    public void CopyFrom(LWConsumablePowerDesc source)
    {
		refillRate = source.refillRate;
		refillPoints = source.refillPoints;
		startValueMalus = source.startValueMalus;
	}
}
