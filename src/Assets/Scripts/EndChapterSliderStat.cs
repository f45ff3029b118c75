/*
 * Shows one player stat (vitality, endurance or Kai power) at chapter end as a bar whose frame
 * width tracks the stat's rounded-up max modifier against a cached cap, with the number printed
 * beside it. OnEnable binds the current player state, caches the cap and snaps the text and frame
 * to the current value with no effects. UpdateStatValue later compares the cached modifier with
 * the player state and, on a change, refreshes the text and starts a coroutine that resizes the
 * frame. The filled sprite and glow take their width from the frame's x scale minus both borders,
 * so the frame must be sized before them.
 */
using System.Collections;

using UnityEngine;

public class EndChapterSliderStat : MonoBehaviour {

	public enum StatType {
		Vitality = 0,
		Endurance,
		KaiPower
	}

	public StatType statType;

	public Transform barTrack;
	public UISprite frameSprite;
	public float frameLeftBorder, frameRightBorder;
	public float minFrameWidth;
	public float saturationScale;

	public UISprite filledSprite;

	public UISprite glow;

	public UniTextBox valueTextBox;
	
	private PlayerState playerState;

	private int capStatValue;
	private int maxModStatValue;

	/// <summary>
	/// Returns true only when the rounded-up modifier differs from the cached one. The cache is
	/// written after both helpers, so a later call with the same value does nothing.
	/// </summary>
	public bool UpdateStatValue(bool visualEffectOnChanged) {
		bool changed = (maxModStatValue != GetMaxModStatValue());
		if (changed) {
			// Update bar value text box
			UpdateValueTextBox(visualEffectOnChanged);

			// Update bar width
			UpdateFrameWidth(visualEffectOnChanged);

			// Internal variable update
			maxModStatValue = GetMaxModStatValue();
		}
		return changed;
	}

	private void Awake() {
		// -1 differs from any modifier that rounds to zero or more, so the first OnEnable
		// refreshes the text and frame.
		maxModStatValue = -1;
	}
	
	private void OnEnable() {
		// Every Get* helper dereferences playerState, so it must be bound here before any of them
		// run, including calls to UpdateStatValue.
		playerState = LWApplication.GetInstance().CurrentPlayerState;
		// The cap is read only on enable, so a cap change shows up only after the component is
		// enabled again.
		capStatValue = GetCapStatValue();
		
		if (maxModStatValue != GetMaxModStatValue()) {
			// Update bar value text box
			UpdateValueTextBox(false);

			// Update bar width
			UpdateFrameWidth(false);
			
			// Internal variable update
			maxModStatValue = GetMaxModStatValue();
		}
		
		// Runs even when the value is unchanged, so the filled sprite always matches the frame's
		// current x scale.
		UpdateFillWidth();
	}

	/// <summary>
	/// CeilToInt rounds up, so a modifier of 2.1 is shown and compared as 3. A stat type outside
	/// the switch yields 0.
	/// </summary>
	private int GetMaxModStatValue() {
		float maxModStatValue = 0;

		switch (statType) {
			case StatType.Vitality:
				maxModStatValue = playerState.MaxHealthMod;
				break;
			case StatType.Endurance:
				maxModStatValue = playerState.MaxEnduranceMod;
				break;
			case StatType.KaiPower:
				maxModStatValue = playerState.MaxKaiMod;
				break;
			default:
				break;
		}

		return Mathf.CeilToInt(maxModStatValue);
	}

	private int GetCapStatValue() {
		float capStatValue = 0;

		switch (statType) {
			case StatType.Vitality:
				capStatValue = playerState.CapHealth;
				break;
			case StatType.Endurance:
				capStatValue = playerState.CapHealth;
				break;
			case StatType.KaiPower:
				capStatValue = playerState.CapHealth;
				break;
			default:
				break;
		}

		return Mathf.CeilToInt(capStatValue);
	}

	float GetCurrentStatAmount() {
		float currentStatAmount = 0;

		switch (statType) {
			case StatType.Vitality:
				currentStatAmount = playerState.Health.Amount;
				break;
			case StatType.Endurance:
				currentStatAmount = playerState.Endurance.Amount;
				break;
			case StatType.KaiPower:
				currentStatAmount = playerState.KaiPower.Amount;
				break;
			default:
				break;
		}

		return currentStatAmount;
	}

	private void UpdateValueTextBox(bool visualEffectOnChanged) {
		int maxModStatValue = GetMaxModStatValue();
		valueTextBox.text = maxModStatValue.ToString("D");
		valueTextBox.FormatText(null, false);

		if (visualEffectOnChanged) {
			EnhanceEffectTextContent textEffect = valueTextBox.GetComponent<EnhanceEffectTextContent>();
			// Requires an EnhanceEffectTextContent component on the text box whenever effects are
			// requested.
			textEffect.PlayAnimation("Enhance", null, 0, 1);
		}
	}

	private void UpdateFrameWidth(bool visualEffectOnChanged) {
		// Calculate frame width
		int maxModStatValue = GetMaxModStatValue();
		// The target is a fraction of the bar track. For example, a modifier of 30 with a cap of
		// 20 and saturationScale 3 gives 30 / 60 = 0.5.
		float targetFillAmount = (float)maxModStatValue / (capStatValue * saturationScale);

		StartCoroutine(ChangedSliderCoroutine(targetFillAmount, visualEffectOnChanged));
	}

	private void UpdateFillWidth() {
		Vector3 newScale = filledSprite.transform.localScale;
		// The fill spans the frame's inner width: a frame scale of 200 with borders 6 and 4 gives
		// 190. fillAmount stays 1, so only the width shows the value.
		newScale.x = frameSprite.transform.localScale.x - frameLeftBorder - frameRightBorder;
		filledSprite.transform.localScale = newScale;
		filledSprite.fillAmount = 1;
	}

	private void UpdateGlowWidth() {
		Vector3 newScale = glow.transform.localScale;
		newScale.x = frameSprite.transform.localScale.x - frameLeftBorder - frameRightBorder;
		glow.transform.localScale = newScale;
	}

	private IEnumerator ChangedSliderCoroutine(float targetFillAmount, bool visualEffectOnChanged) {
		float statFillTime = LWApplication.GetInstance().Settings.GetFloat("Book/EndChapter/StatFillTime");

		if (visualEffectOnChanged) {
			AudioManager.instance.PlaySound("sfx_end_bar");
			float currentVelocity = 0;
			float progress = 0;
			// Starts from the frame's current fraction of the track, so the animation runs from
			// wherever the bar is now.
			float startFillAmount = frameSprite.transform.localScale.x / (barTrack.localScale.x);
			
			while (progress < 0.99f) {
				// Update glow
				float alpha = Mathf.Clamp01(progress < 0.5f ? (4f * progress) : 4f * (1f - progress));
				glow.color = new Color(glow.color.r, glow.color.g, glow.color.b, alpha);
				glow.MarkAsChanged();
				UpdateGlowWidth();

				// Update frame size
				progress = Mathf.SmoothDamp(progress, 1, ref currentVelocity, statFillTime, float.PositiveInfinity);
				Vector3 newScale = frameSprite.transform.localScale;
				// Clamping keeps the frame between minFrameWidth and the full track, so a target
				// above 1 just fills the track.
				newScale.x = Mathf.Clamp(Mathf.Lerp(startFillAmount, targetFillAmount, progress) * barTrack.localScale.x, minFrameWidth, barTrack.localScale.x);
				frameSprite.transform.localScale = newScale;
				
				// Update stat fill bar
				UpdateFillWidth();
				
				yield return null;
			}
		}
		
		Vector3 finalScale = frameSprite.transform.localScale;
		// The exact target is applied at the end. Without effects this is the only step, so the
		// bar jumps straight there.
		finalScale.x = Mathf.Clamp(targetFillAmount * barTrack.localScale.x, minFrameWidth, barTrack.localScale.x);
		frameSprite.transform.localScale = finalScale;
		
		UpdateFillWidth();
		
		if (visualEffectOnChanged) {
			// Reset glow alpha
			glow.color = new Color(glow.color.r, glow.color.g, glow.color.b, 0);
			glow.MarkAsChanged();
		}

		yield return null;
	}
}
