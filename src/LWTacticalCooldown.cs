/*
 * One-shot cooldown timer. Play sets the percentage to 100, and Update drains it toward 0 while
 * the state is COOLDOWN. Reaching 0 parks the timer in PAUSED and fires onCooldownComplete. Pause
 * remembers the running state for Restart, while Freeze and UnFreeze stop and resume
 * unconditionally. Reset clears the timer to a paused zero.
 */
using System;
using UnityEngine;

[Serializable]
public class LWTacticalCooldown : MonoBehaviour
{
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

	public LWTacticalCooldownState CurrentState
	{
		get
		{
			return this._currentState;
		}
	}

	private void Awake()
	{
		this._currentState = LWTacticalCooldownState.PAUSED;
		this._percentage = 0f;
	}

	private void Update()
	{
		switch (this._currentState)
		{
		case LWTacticalCooldownState.COOLDOWN:
			this.UpdateCooldown();
			break;
		case LWTacticalCooldownState.PAUSED:
		case LWTacticalCooldownState.FREEZED:
			break;
		}
	}

	public void Pause()
	{
		// Pausing an already paused or frozen timer is ignored, so _previousState keeps the state
		// that Restart returns to.
		if (this._currentState != LWTacticalCooldownState.PAUSED && this._currentState != LWTacticalCooldownState.FREEZED)
		{
			this._previousState = this._currentState;
			this._currentState = LWTacticalCooldownState.PAUSED;
		}
	}

	public void Freeze()
	{
		this._currentState = LWTacticalCooldownState.FREEZED;
	}

	public void UnFreeze()
	{
		this._currentState = LWTacticalCooldownState.COOLDOWN;
	}

	public void Restart()
	{
		this._currentState = this._previousState;
	}

	public void Play(bool startPaused = false)
	{
		this._currentState = ((!startPaused) ? LWTacticalCooldownState.COOLDOWN : LWTacticalCooldownState.PAUSED);
		this._percentage = 100f;
	}

	public void Reset()
	{
		LWTacticalCooldownState previousState = LWTacticalCooldownState.PAUSED;
		this._previousState = previousState;
		this._currentState = previousState;
		this._percentage = 0f;
	}

	private void UpdateCooldown()
	{
		// The duration in seconds comes from the technique when one is attached, otherwise from
		// cooldownTime. Each second removes 100 / duration points, so a 5 s duration drains 20
		// points per second.
		float duration = (!(this.technique != null)) ? this.cooldownTime : this.technique.CooldownTimeMod;
		this._percentage = Mathf.Max(0f, this._percentage - 100f / duration * Time.deltaTime);
		if (this._percentage == 0f)
		{
			this._currentState = LWTacticalCooldownState.PAUSED;
			if (this.onCooldownComplete != null)
			{
				this.onCooldownComplete();
			}
		}
	}

	public bool IsInCooldown()
	{
		// Judged by the remaining percentage, not by the state, so a paused timer with time left
		// still counts.
		return this._percentage > 0f;
	}

	[HideInInspector]
	public LWItemTechnique technique;

	[HideInInspector]
	public float cooldownTime;

	private LWTacticalCooldownState _currentState;

	private LWTacticalCooldownState _previousState;

	private float _percentage;
}
