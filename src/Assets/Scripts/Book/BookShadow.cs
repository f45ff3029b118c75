/*
 * Starts the shadow animation at a phase taken from the UTC clock, so instances stay in phase
 * however late they start, and marks the sprite changed every frame.
 */
using System;
using UnityEngine;

public class BookShadow : MonoBehaviour
{
	private UISprite sprite;

	private void Start()
	{
		this.sprite = base.GetComponent<UISprite>();
		base.animation.Stop();
		base.animation.Play();
		long ticks = DateTime.UtcNow.Ticks;
		long clipTicks = TimeSpan.FromSeconds((double)base.animation[base.animation.clip.name].length).Ticks;
		// Clock ticks modulo the clip length give the offset into the loop; for example, for a 2 s
		// clip, a clock 7.5 s past a multiple of 2 s starts it at 1.5 s.
		long elapsedTicks = ticks % clipTicks;
		float time = (float)TimeSpan.FromTicks(elapsedTicks).TotalSeconds;
		base.animation[base.animation.clip.name].time = time;
		base.animation.Sample();
	}

	private void Update()
	{
		if (this.sprite != null)
		{
			this.sprite.MarkAsChanged();
		}
	}
}
