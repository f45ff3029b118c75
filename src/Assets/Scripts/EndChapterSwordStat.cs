/*
 * Animates the Sword of the Sun progress bar at chapter end. The fill target is the end of the
 * notch for the last unlocked technique, plus a share of the gap to the next notch equal to
 * progression over step points. OnEnable snaps the bar without effects, while UpdateSwordProgress
 * can animate it. A click routed through PageInputBypass during the animation jumps to the final
 * value. The optional callback runs after the bar is final.
 */
using System;
using System.Collections;

using UnityEngine;

public class EndChapterSwordStat : MonoBehaviour {

	public UISprite filledSprite;

	public UISprite glow;

	public EndChapterSwordTechniqueStat[] techniqueNotches;

	private PlayerState playerState;

	private int statValue;
	private int maxStatValue;

	private bool skipVisualEffects;
	
	public void UpdateSwordProgress(bool visualEffectOnChanged, Action onEndedDelegate = null) {
		StartCoroutine(ChangedSliderCoroutine(visualEffectOnChanged, onEndedDelegate));
	}
	
	private void Awake() {
		// -1 makes the first run compute the fill, since progression is compared against this
		// cached value.
		statValue = -1;
	}
	
	private void OnEnable() {
		LWApplication app = LWApplication.GetInstance();
		playerState = app.CurrentPlayerState;
		maxStatValue = GetMaxStatValue();

		UpdateSwordProgress(false);
	}

	private int GetStatValue() {
		return playerState.Equipment.SwordOfTheSunProgression;
	}

	private int GetMaxStatValue() {
		return LWEquipment.SwordOfTheSunProgressionStepPoints;
	}

	private IEnumerator ChangedSliderCoroutine(bool visualEffectOnChanged, Action onEndedDelegate) {
		// The flag is reset on every run; the click handler can only set it to true.
		skipVisualEffects = !visualEffectOnChanged;

		PageInputBypass.Instance.OnClickEventHandler += OnVisualEffectSkipped;

		int newStatValue = GetStatValue();
		if (statValue != newStatValue) {
			statValue = newStatValue;

			// Zero-based index of the last unlocked technique, so the notch lookup below needs at
			// least one technique unlocked.
			int currentTechnique = playerState.GetNumUnlockedTechniques(playerState.Equipment.SwordOfTheSun) - 1;

			float barWidth = filledSprite.transform.localScale.x;
			float fillBase = techniqueNotches[currentTechnique].GetEndPositionX() - filledSprite.transform.localPosition.x;
			// Example: notch end at 100, next notch start at 160, fill sprite at x 0 and width
			// 400, progression 5 of 10. That gives base 100, delta 60 × 0.5 = 30 and target 130 /
			// 400 = 0.325. On the last notch the delta is 0, so the bar stops at that notch's end.
			float fillDelta = currentTechnique + 1 < techniqueNotches.Length ? techniqueNotches[currentTechnique + 1].GetStartPositionX() - techniqueNotches[currentTechnique].GetEndPositionX() : 0;
			fillDelta *= (float)statValue / maxStatValue;
			float targetFillAmount = (fillBase + fillDelta) / barWidth;

			if (!skipVisualEffects) {
				AudioManager.instance.PlaySound("sfx_end_kaybar");
				float currentVelocity = 0;
				float progress = 0;
				float startFillAmount = filledSprite.fillAmount;
				float swordFillTime = LWApplication.GetInstance().Settings.GetFloat("Book/EndChapter/SwordFillTime");

				while (progress < 0.99f && !skipVisualEffects) {
					float alpha = Mathf.Clamp01(progress < 0.5f ? (8f * progress) : 8f * (1f - progress));
					glow.color = new Color(glow.color.r, glow.color.g, glow.color.b, alpha);
					glow.MarkAsChanged();

					progress = Mathf.SmoothDamp(progress, 1, ref currentVelocity, swordFillTime, float.PositiveInfinity);
					filledSprite.fillAmount = Mathf.Lerp(startFillAmount, targetFillAmount, progress);
					filledSprite.MarkAsChanged();
					yield return null;
				}
			}

			filledSprite.fillAmount = targetFillAmount;
			filledSprite.MarkAsChanged();

			if (glow.color.a != 0f) {
				glow.color = new Color(glow.color.r, glow.color.g, glow.color.b, 0);
				glow.MarkAsChanged();
			}
		}

		// Invoked even when progression has not changed, so callers can chain on it regardless.
		if (onEndedDelegate != null) {
			onEndedDelegate.Invoke();
		}
		
		yield return null;

		PageInputBypass.Instance.OnClickEventHandler -= OnVisualEffectSkipped;
	}

	private void OnVisualEffectSkipped() {
		skipVisualEffects = true;
	}
}
