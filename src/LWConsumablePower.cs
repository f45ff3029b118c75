using System;
using UnityEngine;

/// <summary>
/// A power that is consumed and refilled: health, endurance, kai.
/// Its maximum, cap and refill values come from the owner through the getter delegates.
/// </summary>
[Serializable]
[DoNotSerializePublic]
public class LWConsumablePower
{
	[SerializeThis]
	private LWConsumablePowerDesc desc;

	[SerializeThis]
	private float value;

	public AttributeGetterDelegate GetMaxValue;
	public AttributeGetterDelegate GetMaxValueMod;
	public AttributeGetterDelegate GetRefillPointsMod;
	public AttributeGetterDelegate GetRefillRateMod;
	public AttributeGetterDelegate GetCapValue;

	/// <summary>
	/// Called when the value drops to zero.
	/// </summary>
	public Action OnFinished;

	/// <summary>
	/// Called when the value reaches its maximum.
	/// </summary>
	public Action OnRefill;

	private LWConsumablePower linked;
	private float linkedVariation;
	private float linkedMinValue;

	public LWConsumablePower(LWConsumablePowerDesc powerDesc)
	{
		desc = new LWConsumablePowerDesc();
		desc.CopyFrom(powerDesc);
	}

	public float Value
	{
		get { return value; }
		// The setter only clamps; it never raises OnFinished or OnRefill, unlike Increase.
		set { this.value = Mathf.Clamp(value, 0f, MaxValueMod); }
	}

	/// <summary>
	/// What is missing to the maximum.
	/// </summary>
	public float InvValue
	{
		get { return MaxValueMod - value; }
	}

	/// <summary>
	/// The value as a fraction of the maximum (0..1).
	/// </summary>
	public float Amount
	{
		get
		{
			float max = MaxValueMod;
			// A maximum of zero or less reads as empty, which avoids dividing by zero.
			return max > 0f ? value / max : 0f;
		}
	}

	public float MaxValue
	{
		get { return GetMaxValue(); }
	}

	public float MaxValueMod
	{
		get { return GetMaxValueMod(); }
	}

	public float RefillPoints
	{
		get { return desc.refillPoints; }
	}

	public float RefillRate
	{
		get { return desc.refillRate; }
	}

	public float RefillPointsMod
	{
		get { return GetRefillPointsMod(); }
	}

	public float RefillRateMod
	{
		get { return GetRefillRateMod(); }
	}

	/// <summary>
	/// Adds (or, negative, removes) points; a linked power follows by its variation.
	/// </summary>
	public void Increase(float points)
	{
		ChangeValue(points, 0f);
		// The linked power is changed through ChangeValue directly, so it does not pass the change
		// on to its own link. For example, with a variation of 0.5, Increase(-10) takes 5 from the
		// linked power, but not below linkedMinValue.
		if (linked != null && points != 0f)
			linked.ChangeValue(points * linkedVariation, linkedMinValue);
	}

	/// <summary>
	/// Links this power to another: whatever this one gains or loses, the other does by the variation,
	/// without going below minValue.
	/// </summary>
	public void SetLinked(LWConsumablePower power, float variation, float minValue)
	{
		linked = power;
		linkedVariation = variation;
		linkedMinValue = minValue;
	}

	public bool IsLinked()
	{
		return linked != null;
	}

	public LWConsumablePower Linked
	{
		get { return linked; }
	}

	/// <summary>
	/// Fits the value to the current maximum, after the stats or the equipment changed.
	/// </summary>
	/// <param name="refill">Fills the power up to its maximum.</param>
	public void Refresh(bool refill = false)
	{
		// The maximum is read live from the getters, so value can sit above a lowered maximum
		// until this runs. Neither branch raises callbacks.
		if (refill)
			value = MaxValueMod;
		else
			value = Mathf.Clamp(value, 0f, MaxValueMod);
	}

	private void ChangeValue(float points, float minValue)
	{
		float previous = value;
		float max = MaxValueMod;
		// The floor is the lower of minValue and the previous value, so a value already under
		// minValue is not raised. For example, previous 3, minValue 5 and points -2 give a floor
		// of 3, and the value stays 3.
		value = Mathf.Clamp(value + points, Mathf.Min(minValue, previous), max);

		// Each callback fires only when its threshold is crossed, not on every call made at zero
		// or at the maximum.
		if (previous > 0f && value <= 0f && OnFinished != null)
			OnFinished();
		if (previous < max && value >= max && OnRefill != null)
			OnRefill();
	}
}
