/*
 * Two-phase timer that alternates between its phases. In countdown the percentage drains from 100
 * to 0 over CountdownTimeMod seconds. It then switches to cooldown and refills to 100 over
 * CooldownTimeMod seconds, and so on, firing onCountdownComplete or onCooldownComplete at each
 * switch. The public state field records the phase, while _currentState also carries PAUSED and
 * FREEZED. Restart and UnFreeze read state to choose which phase to resume. The duration delegates
 * must be assigned before the timer runs or its duration properties are read.
 */
using System;
using UnityEngine;

[Serializable]
public class LWTacticalTime : MonoBehaviour
{
	[HideInInspector]
	public Action onCountdownComplete;

	[HideInInspector]
	public Action onCooldownComplete;

	public float CurrentPercentage
	{
		get
		{
			return this._percentage;
		}
		set
		{
			this._percentage = Mathf.Clamp(value, 0f, 100f);
		}
	}

	public float Amount
	{
		get
		{
			return this._percentage / 100f;
		}
	}

	private void Awake()
	{
	}

	private void Start()
	{
		// Starts paused, and nothing advances until Restart or UnFreeze picks a phase.
		this._currentState = LWTacticalTime.LWTacticalTimeState.PAUSED;
	}

	public float CooldownTime
	{
		get
		{
			return this.GetCooldownTime();
		}
	}

	public float CooldownTimeMod
	{
		get
		{
			return this.GetCooldownTimeMod();
		}
	}

	public float CountdownTime
	{
		get
		{
			return this.GetCountdownTime();
		}
	}

	public float CountdownTimeMod
	{
		get
		{
			return this.GetCountdownTimeMod();
		}
	}

	private void Update()
	{
		switch (this._currentState)
		{
		case LWTacticalTime.LWTacticalTimeState.COUNTDOWN:
			this.UpdateCountdown();
			break;
		case LWTacticalTime.LWTacticalTimeState.COOLDOWN:
			this.UpdateCooldown();
			break;
		case LWTacticalTime.LWTacticalTimeState.PAUSED:
		case LWTacticalTime.LWTacticalTimeState.FREEZED:
			break;
		}
	}

	public void Pause()
	{
		if (this._currentState != LWTacticalTime.LWTacticalTimeState.PAUSED && this._currentState != LWTacticalTime.LWTacticalTimeState.FREEZED)
		{
			this._currentState = LWTacticalTime.LWTacticalTimeState.PAUSED;
		}
	}

	public void Freeze()
	{
		this._currentState = LWTacticalTime.LWTacticalTimeState.FREEZED;
	}

	public void UnFreeze()
	{
		if (this._currentState == LWTacticalTime.LWTacticalTimeState.FREEZED)
		{
			if (this.state == LWTacticalState.COUNTDOWN)
			{
				this._currentState = LWTacticalTime.LWTacticalTimeState.COUNTDOWN;
			}
			else
			{
				this._currentState = LWTacticalTime.LWTacticalTimeState.COOLDOWN;
			}
		}
	}

	public void Restart()
	{
		if (this._currentState == LWTacticalTime.LWTacticalTimeState.PAUSED)
		{
			if (this.state == LWTacticalState.COUNTDOWN)
			{
				this._currentState = LWTacticalTime.LWTacticalTimeState.COUNTDOWN;
			}
			else
			{
				this._currentState = LWTacticalTime.LWTacticalTimeState.COOLDOWN;
			}
		}
	}

	public void Init()
	{
		// Sets only the percentage for the current phase, full for countdown and empty for
		// cooldown. The running state is left as it is.
		if (this.state == LWTacticalState.COOLDOWN)
		{
			this._percentage = 0f;
		}
		else
		{
			this._percentage = 100f;
		}
	}

	public void Increase(float percentage)
	{
		this._percentage = Mathf.Min(100f, this._percentage + percentage);
	}

	public void Decrease(float percentage)
	{
		this._percentage = Mathf.Max(0f, this._percentage - percentage);
	}

	public bool IsInCooldown()
	{
		return this.state == LWTacticalState.COOLDOWN;
	}

	public void ResetCooldown(bool executeHandler = true)
	{
		// The handler fires only when leaving the countdown phase with executeHandler true. This
		// method does not touch _currentState.
		if (executeHandler && this.state == LWTacticalState.COUNTDOWN && this.onCountdownComplete != null)
		{
			this.onCountdownComplete();
		}
		this.state = LWTacticalState.COOLDOWN;
		this._percentage = 0f;
	}

	public void ResetCountdown()
	{
		if (this.state == LWTacticalState.COOLDOWN && this.onCooldownComplete != null)
		{
			this.onCooldownComplete();
		}
		this.state = LWTacticalState.COUNTDOWN;
		this._percentage = 100f;
	}

	private void GoToCooldown()
	{
		this.state = LWTacticalState.COOLDOWN;
		this._currentState = LWTacticalTime.LWTacticalTimeState.COOLDOWN;
		// The handler runs after the phase changes, so it sees the new phase.
		if (this.onCountdownComplete != null)
		{
			this.onCountdownComplete();
		}
		this._percentage = 0f;
	}

	private void GoToCountdown()
	{
		this.state = LWTacticalState.COUNTDOWN;
		this._currentState = LWTacticalTime.LWTacticalTimeState.COUNTDOWN;
		if (this.onCooldownComplete != null)
		{
			this.onCooldownComplete();
		}
		this._percentage = 100f;
	}

	private void UpdateCountdown()
	{
		// Each second removes 100 / CountdownTimeMod points. With 4 s that is 25 points per
		// second, switching to cooldown at 0.
		this._percentage = Mathf.Max(0f, this._percentage - 100f / this.CountdownTimeMod * Time.deltaTime);
		if (this._percentage <= 0f)
		{
			this.GoToCooldown();
		}
	}

	private void UpdateCooldown()
	{
		this._percentage = Mathf.Min(100f, this._percentage + 100f / this.CooldownTimeMod * Time.deltaTime);
		if (this._percentage >= 100f)
		{
			this.GoToCountdown();
		}
	}

	public float GetRemainingCooldownSeconds()
	{
		// Meant for the cooldown phase, where the percentage fills upward: 40 percent filled with
		// CooldownTimeMod 10 leaves 0.6 * 10 = 6 seconds.
		return (1f - this.Amount) * this.CooldownTimeMod;
	}

	[HideInInspector]
	public LWTacticalState state;

	[HideInInspector]
	public AttributeGetterDelegate GetCountdownTime;

	[HideInInspector]
	public AttributeGetterDelegate GetCountdownTimeMod;

	[HideInInspector]
	public AttributeGetterDelegate GetCooldownTime;

	[HideInInspector]
	public AttributeGetterDelegate GetCooldownTimeMod;

	private LWTacticalTime.LWTacticalTimeState _currentState;

	private float _percentage;

	public static class State
	{
		public const LWTacticalState COUNTDOWN = LWTacticalState.COUNTDOWN;
		public const LWTacticalState INACTIVE = LWTacticalState.COUNTDOWN; // the others wait: the fighter's turn to act
	}

	/// <summary>
	/// PAUSED and FREEZED both halt Update but are left by different calls. Restart resumes only
	/// from PAUSED, UnFreeze only from FREEZED, and Pause leaves a frozen timer frozen.
	/// </summary>
	private enum LWTacticalTimeState
	{
		COUNTDOWN,
		COOLDOWN,
		PAUSED,
		FREEZED
	}
}
