using System;
using UnityEngine;

/// <summary>
/// Counts down a time while running; calls onTimeOver once it is over.
/// Paused and restarted with the combat; a frozen timer stays paused until unfrozen.
/// </summary>
public class LWTimer : MonoBehaviour
{
	[HideInInspector]
	public float time;

	[HideInInspector]
	public EventHandler onTimeOver;

	private float elapsedTime;

	private bool freezed;

	protected virtual void Awake()
	{
		elapsedTime = 0f;
		enabled = false;
	}

	public float Time
	{
		get { return time; }
		set { time = value; }
	}

	public float RemainingTime
	{
		get { return Mathf.Max(time - elapsedTime, 0f); }
	}

	public void Restart()
	{
		if (!freezed)
			enabled = true;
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

	/// <summary>
	/// Starts counting the whole time again, keeping the running state.
	/// </summary>
	public void Reset()
	{
		elapsedTime = 0f;
	}

	/// <summary>
	/// The time counted up to the last frame being over, the timer tells so: an owner that removed it meanwhile (the Kai
	/// cooldown ending the buff of its power, in the frame the buff's time runs out) is not told again.
	/// </summary>
	protected virtual void Update()
	{
		if (elapsedTime >= time)
		{
			// Once over, a timer restarted counts its whole time again (a poison's ticks).
			elapsedTime = 0f;
			enabled = false;
			if (onTimeOver != null)
				onTimeOver(this, EventArgs.Empty);
			return;
		}
		elapsedTime += UnityEngine.Time.deltaTime;
	}

	public override string ToString()
	{
		return string.Format("{0:0.0}/{1:0.0}s{2}", elapsedTime, time, enabled ? string.Empty : " (paused)");
	}
}
