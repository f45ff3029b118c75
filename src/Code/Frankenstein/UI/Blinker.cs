/*
 * Cycles animations through a timed warning loop: a short initial wait, then "WarningLoop" on each
 * animation that has it, then a quiet pause, then back to blinking, repeating. Each phase is a
 * coroutine that starts the next one. A shared counter cancels stale phases: each phase takes a
 * new id, and any phase whose id is no longer current stops at its next frame check. Stop bumps
 * the id to end the running phase, and Resume restarts at the quiet pause.
 */
using System.Collections;
using UnityEngine;

public class Blinker : MonoBehaviour
{
    public float initialTimeout = 0.5f;
    public float blinkingTimeout = 10f;
    public float notBlinkingTimeout = 30f;
    public ContentAnimation[] animations;

	private enum BlinkerState
	{
		Initial,
		Blinking,
		NotBlinking,
		Stopped
	}
	
	private BlinkerState state;

	/// <summary>
	/// Id of the only phase allowed to continue; bumping it cancels whichever phase is running.
	/// </summary>
	private ulong currentCoroutineId;
	
	public void Stop ()
	{
		this.currentCoroutineId++;
	}
	
	/// <summary>
	/// Starts at the quiet phase, so blinking resumes only after notBlinkingTimeout.
	/// </summary>
	public void Resume ()
	{
		this.StartCoroutine(this.NotBlinkingTimeout());
	}
	
	private void Awake ()
	{
		if (this.state == BlinkerState.Initial)
		{
			this.StartCoroutine(this.InitialTimeout());
		}
	}
	
	private IEnumerator InitialTimeout ()
	{
		// Wraps to 0 after ulong.MaxValue instead of overflowing.
		this.currentCoroutineId = (this.currentCoroutineId < ulong.MaxValue) ? (this.currentCoroutineId+1) : 0;
		ulong myCoroutineId = this.currentCoroutineId;

		float timeout = this.initialTimeout;
		while (timeout > 0f)
		{
			timeout -= Time.deltaTime;
			yield return null;
			// Checked after each yield, so a Stop or a newer phase ends this one within one frame.
			if (this.currentCoroutineId != myCoroutineId) break;
		}
		
		if (this.currentCoroutineId == myCoroutineId)
		{
			this.state = BlinkerState.Blinking;
			this.StartCoroutine(this.BlinkingTimeout());
		}
	}
	
	private IEnumerator BlinkingTimeout ()
	{
		this.currentCoroutineId = (this.currentCoroutineId < ulong.MaxValue) ? (this.currentCoroutineId+1) : 0;
		ulong myCoroutineId = this.currentCoroutineId;
		float timeout = this.blinkingTimeout;
		foreach(ContentAnimation c in this.animations)
		{
			if(c.HasAnimation("WarningLoop")) c.PlayAnimation("WarningLoop", null, 0f, 1f);
		}
		while (timeout > 0f)
		{
			timeout -= Time.deltaTime;
			yield return null;
			if (this.currentCoroutineId != myCoroutineId) break;
		}
		
		// Outside the id check, so the loop is stopped even when this phase was cancelled.
		foreach(ContentAnimation c in this.animations)
		{
			c.StopAnimation("WarningLoop", 0f);
		}
		
		if (this.currentCoroutineId == myCoroutineId)
		{
			this.state = BlinkerState.NotBlinking;
			this.StartCoroutine(this.NotBlinkingTimeout());
		}
	}
	
	private IEnumerator NotBlinkingTimeout ()
	{
		this.currentCoroutineId = (this.currentCoroutineId < ulong.MaxValue) ? (this.currentCoroutineId+1) : 0;
		ulong myCoroutineId = this.currentCoroutineId;

		float timeout = this.notBlinkingTimeout;
		while (timeout > 0f)
		{
			timeout -= Time.deltaTime;
			yield return null;
			if (this.currentCoroutineId != myCoroutineId) break;
		}
		
		if (this.currentCoroutineId == myCoroutineId)
		{
			this.state = BlinkerState.NotBlinking;
			this.StartCoroutine(this.BlinkingTimeout());
		}
	}
}
