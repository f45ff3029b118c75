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
		long ticks2 = TimeSpan.FromSeconds((double)base.animation[base.animation.clip.name].length).Ticks;
		long num = ticks % ticks2;
		float time = (float)TimeSpan.FromTicks(num).TotalSeconds;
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
