/*
 * Moves a thumb sprite along a horizontal track and runs a fade state machine on its alpha. FadeIn
 * starts the fade, and Update eases alpha toward 1 with SmoothDamp. Once alpha is within
 * glowThreshold of 1, it snaps to 1 and holds for glowingTime, then eases toward 0 and snaps to 0
 * (Off) once it falls below glowThreshold. All timing comes from TimeManager's unscaled delta
 * time.
 */
using UnityEngine;

public class LWLinearThumb : MonoBehaviour
{
	private enum ThumbState
	{
		Off,
		FadingIn,
		On,
		FadingOut
	}

	public UISprite thumb;
	public float width;

	private ThumbState thumbState;
	private Transform thumbTransform;
	private float value;
	private float fadeTime;
	private float glowThreshold;
	private float glowingTime;
	private float fadeOutCountdown;
	private float currentAlpha;
	private float currentFadeSpeed;

	public void SetValue (float newValue)
	{
		Vector3 newPosition = thumbTransform.localPosition;
		// Mathf.Lerp clamps newValue to 0..1, so with width 200 a value of 0.25 puts the thumb at
		// x 50, and out-of-range values pin it to an end of the track.
		newPosition.x = Mathf.Lerp (0f, width, newValue);
		thumbTransform.localPosition = newPosition;
	}

	public void FadeIn ()
	{
		switch (thumbState)
		{
			case ThumbState.Off:
				currentFadeSpeed = 0f;
				thumbState = ThumbState.FadingIn;
				break;
			case ThumbState.FadingIn:
			case ThumbState.FadingOut:
				// Repeating a fade-in during a fade restarts it from alpha 0 with zero velocity
				// rather than from the current alpha.
				currentFadeSpeed = 0f;
				currentAlpha = 0f;
				thumb.color = ChangeAlpha (thumb.color, currentAlpha);
				thumbState = ThumbState.FadingIn;
				break;
			case ThumbState.On:
				// Already fully visible, so only the hold time is refreshed; alpha stays 1.
				fadeOutCountdown = glowingTime;
				thumbState = ThumbState.FadingIn;
				break;
		}
	}

	private void Awake ()
	{
		thumbTransform = thumb.transform;
		Registry registry = LWApplication.GetInstance().Settings;
		// Each missing setting falls back to 0.
		fadeTime = registry.GetFloat ("Combat/GUI/LinearThumb/FadeTime", 0f);
		glowThreshold = registry.GetFloat ("Combat/GUI/LinearThumb/GlowThreshold", 0f);
		glowingTime = registry.GetFloat ("Combat/GUI/LinearThumb/GlowingTime", 0f);
		thumbState = ThumbState.Off;
		
		currentAlpha = 0f;
		currentFadeSpeed = 0f;
	}

	private void Update ()
	{
		switch (thumbState)
		{
			case ThumbState.FadingIn:
				float deltaTime = (float) TimeManager.Instance.GetUnscaledDeltaTime();
				currentAlpha = Mathf.SmoothDamp (currentAlpha, 1f, ref currentFadeSpeed, fadeTime ,Mathf.Infinity, deltaTime);
				if (1f - currentAlpha < glowThreshold)
				{
					currentAlpha = 1f;
					fadeOutCountdown = glowingTime;
					thumbState = ThumbState.On;
				}
				thumb.color = ChangeAlpha (thumb.color, currentAlpha);
				break;
			case ThumbState.On:
				deltaTime = (float) TimeManager.Instance.GetUnscaledDeltaTime();
				fadeOutCountdown -= deltaTime;
				if (fadeOutCountdown <= 0f)
				{
					currentFadeSpeed = 0f;
					thumbState = ThumbState.FadingOut;
				}
				break;
			case ThumbState.FadingOut:
				deltaTime = (float) TimeManager.Instance.GetUnscaledDeltaTime();
				currentAlpha = Mathf.SmoothDamp (currentAlpha, 0f, ref currentFadeSpeed, fadeTime, Mathf.Infinity, deltaTime);
				if (currentAlpha < glowThreshold)
				{
					currentAlpha = 0f;
					thumbState = ThumbState.Off;
				}
				thumb.color = ChangeAlpha (thumb.color, currentAlpha);
				break;
		}
	}

	private Color ChangeAlpha (Color original, float alpha)
	{
		return new Color (original.r, original.g, original.b, alpha);
	}
}
