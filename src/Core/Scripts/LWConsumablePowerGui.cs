/*
 * Drives a power bar widget: a text or digital value readout, a main fill bar with an optional
 * trailing charge bar, width scaling against the power's cap, a glow and blink effect, and curse
 * and doomflame overlays. Awake reads tuning values from the settings registry and disables the
 * component, and assigning ConsumablePower refreshes the readout, snaps the bars and re-enables
 * it, so Update only runs once a power exists. Each frame, Update compares the current amount with
 * the previous one and chooses animation speeds and delays for the bar updaters. It then advances
 * the glow state machine and writes the resulting colours to the glow sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LWConsumablePowerGui : MonoBehaviour
{
	public bool glowOnChange = true;
	public UISprite glowSprite;
	public UISprite glowAddSprite;
	public Color glowColor;
	public Color blinkColor;
	public AnimationCurve blinkCurve;
	public bool adaptSize = false;
	public float unaffectedScale;
	public List<Transform> objectsToScale;
	/// <summary>
	/// X scales captured in Awake from objectsToScale, in the same order; UpdateBarSize reads entry
	/// 0 and entry i, so it relies on objectsToScale having been set when Awake ran.
	/// </summary>
	private List<float> initialScales = null;
	public float leftSliceMargin;
	public float rightSliceMargin;
	public float referenceScale;
	public float referenceValue;
	public float saturationScale = 1f;
	/// <summary>
	/// Glow state: Normal fades glow out, Glowing holds it while the bar moves, FadingToBlink fades
	/// to zero before Blinking plays blinkCurve.
	/// </summary>
	private BarState barState;
	private float barFillTime;
	private float currentBarFillTime;
	private float currentChargeFillTime;
	private float barGlowSensitivity;
	private float glowSensitivity;
	private float currentGlowSpeed;
	private float blinkRampDuration;
	private float blinkingDuration;
	private float fadeToBlinkSpeed;
	private float blinkingTimer;
	private float glowSaturationTime;
	private Color glowSpriteColor;
	public UIFilledSprite bar;
	public UIFilledSprite chargeBar;
	public UIFilledSprite cursedBar;
	public UIFilledSprite cursedBarHighlight;
	public Transform curseIcon;
	public Transform doomflameIcon;
	private bool barShouldPulse;
	/// <summary>
	/// Normal only starts a glow when this is at or below zero, and leaving Glowing sets it back to
	/// 1 second, so consecutive glows are at least a second apart.
	/// </summary>
	private float glowTimer;
	public UniTextBox valueLabel;
	public DigitalCounter valueDigitalCounter;
	public Transform valueCounterRoot;
	public Transform valueCounterLocator;
	public bool cursed;
	public bool doomflame;
	/// <summary>
	/// Multiplies the displayed amount and divides the displayed maximum; with factor 0.5, an
	/// amount of 0.4 fills 0.8 of the bar and a maximum of 100 reads as 200.
	/// </summary>
	public float curseFactor = 1f;
	private float previousPowerAmount;
	/// <summary>
	/// Set to -1 in Awake so the first Update always sees a change and writes the label.
	/// </summary>
	private float previousPowerValue;
	private float previousPowerMaxValue;
	public LWLinearThumb thumb;
	private LWConsumablePower consumablePower;
	public LWConsumablePower ConsumablePower
	{
		get
		{
			return this.consumablePower;
		}
		set
		{
			this.consumablePower = value;
			if (this.valueLabel != null)
			{
				int powerValue = Mathf.RoundToInt(this.ConsumablePowerValue);
				int maxPowerValue = Mathf.RoundToInt(this.ConsumablePowerMaxValueMod);
				this.valueLabel.text = string.Format("{0}/{1}", powerValue, maxPowerValue);
				this.valueLabel.FormatText(null);
			}
			if (this.valueDigitalCounter != null)
			{
				int counterValue = Mathf.RoundToInt(this.ConsumablePowerValue);
				// Only this setter turns a rounded zero into 1; Update passes zero through.
				if (counterValue == 0)
				{
					counterValue = 1;
				}
				this.valueDigitalCounter.SetValue(counterValue);
				if (this.valueCounterRoot != null && this.valueCounterLocator != null)
				{
					this.valueCounterRoot.position = this.valueCounterLocator.position;
				}
			}
			// Snaps both fills straight to the new amount, and enabling lets Update, which
			// dereferences the power, start running.
			this.UpdateBarSize();
			base.enabled = true;
		}
	}
	/// <summary>
	/// Hide and Show dereference valueCounterRoot unconditionally, so it must be assigned.
	/// </summary>
	public void Hide()
	{
		base.gameObject.SetActive(false);
		this.valueCounterRoot.gameObject.SetActive(false);
	}
	public void Show()
	{
		base.gameObject.SetActive(true);
		this.valueCounterRoot.gameObject.SetActive(true);
	}
	private float ConsumablePowerAmount
	{
		get
		{
			return this.consumablePower.Amount * this.curseFactor;
		}
	}
	private float ConsumablePowerValue
	{
		get
		{
			return this.consumablePower.Value;
		}
	}
	private float ConsumablePowerMaxValueMod
	{
		get
		{
			return this.consumablePower.MaxValueMod / this.curseFactor;
		}
	}
	private float ConsumablePowerCapValue
	{
		get
		{
			return this.consumablePower.GetCapValue();
		}
	}
	public void ActivateCurse(float factor)
	{
		this.cursed = true;
		this.curseFactor = factor;
		if (this.cursedBar != null)
		{
			this.cursedBar.gameObject.SetActive(true);
			// The cursed strip fills the part the curse removes; factor 0.7 gives a fill of 0.3.
			this.cursedBar.fillAmount = 1f - this.curseFactor;
			if (this.cursedBarHighlight != null)
			{
				this.cursedBarHighlight.gameObject.SetActive(true);
				this.cursedBarHighlight.fillAmount = 1f - this.curseFactor;
			}
			if (this.curseIcon != null)
			{
				// The icon is only shown when cursedBar exists, and its parent is toggled because
				// that parent carries the disappear animation.
				this.curseIcon.parent.gameObject.SetActive(true);
			}
		}
	}
	public void DeactivateCurse()
	{
		// Coroutines cannot start on an inactive GameObject, so the animated exit is used only
		// when the object is active in the hierarchy. Otherwise the overlays are hidden at once.
		// The flags are reset right away either way, and the coroutine does not read them.
		if (this.cursed && base.gameObject.activeSelf && base.gameObject.activeInHierarchy)
		{
			base.StartCoroutine(this.PlayEndCurseAnimation());
		}
		else if (this.cursedBar != null)
		{
			this.cursedBar.gameObject.SetActive(false);
			if (this.cursedBarHighlight != null)
			{
				this.cursedBarHighlight.gameObject.SetActive(false);
			}
			if (this.curseIcon != null)
			{
				this.curseIcon.parent.gameObject.SetActive(false);
			}
		}
		this.cursed = false;
		this.curseFactor = 1f;
	}
	/// <summary>
	/// Plays both disappear clips, marks both sprites changed every frame so the UI redraws the
	/// animated widgets, then hides the overlays. It expects Animation components on cursedBar and
	/// on the icon's parent.
	/// </summary>
	private System.Collections.IEnumerator PlayEndCurseAnimation()
	{
		Animation a1 = null, a2 = null;
		if (this.cursedBar != null && this.curseIcon != null)
		{
			a1 = this.cursedBar.animation;
			a1.Play("CurseBarDisappearAnimation");
			a2 = this.curseIcon.parent.animation;
			a2.Play("CurseIconDisappearAnimation");
			while (a1.isPlaying || a2.isPlaying)
			{
				curseIcon.GetComponent<UISprite>().MarkAsChanged();
				cursedBar.GetComponent<UISprite>().MarkAsChanged();
				yield return null;
			}
			this.cursedBar.gameObject.SetActive(false);
			if (this.cursedBarHighlight != null)
			{
				this.cursedBarHighlight.gameObject.SetActive(false);
			}
			this.curseIcon.parent.gameObject.SetActive(false);
		}
		yield return null;
	}
	public void ActivateDoomFlame()
	{
		doomflame = true;
		if (this.cursedBar != null && this.doomflameIcon != null)
		{
			this.doomflameIcon.parent.gameObject.SetActive(true);
		}
	}
	public void DeactivateDoomFlame()
	{
		if (doomflame && base.gameObject.activeSelf && base.gameObject.activeInHierarchy)
		{
			base.StartCoroutine(this.PlayEndDoomFlameAnimation());
		}
		else if (this.cursedBar != null && this.doomflameIcon != null)
		{
			this.doomflameIcon.parent.gameObject.SetActive(false);
		}
		doomflame = false;
	}
	/// <summary>
	/// Same pattern as the curse exit, using the curse icon's clip on the doomflame icon's parent.
	/// </summary>
	private System.Collections.IEnumerator PlayEndDoomFlameAnimation()
	{
		Animation a2 = null;
		if (this.cursedBar != null && this.doomflameIcon != null)
		{
			a2 = this.doomflameIcon.parent.animation;
			a2.Play("CurseIconDisappearAnimation");
			while (a2.isPlaying)
			{
				doomflameIcon.GetComponent<UISprite>().MarkAsChanged();
				yield return null;
			}
			this.doomflameIcon.parent.gameObject.SetActive(false);
		}
		yield return null;
	}
	/// <summary>
	/// Snaps both fills to the amount, then, when adaptSize is on, shrinks objectsToScale in x so a
	/// smaller maximum gives a shorter bar. Without referenceValue, the ratio is max / (cap *
	/// saturationScale); a maximum of 50 with a cap of 100 gives 0.5, clamped to [unaffectedScale,
	/// 1].
	/// </summary>
	public void UpdateBarSize()
	{
		this.previousPowerAmount = this.ConsumablePowerAmount;
		if (this.bar != null)
		{
			this.bar.fillAmount = this.ConsumablePowerAmount;
		}
		if (this.chargeBar != null)
		{
			this.chargeBar.fillAmount = this.ConsumablePowerAmount;
		}
		if (this.adaptSize)
		{
			float scale = this.ConsumablePowerMaxValueMod / (this.ConsumablePowerCapValue * this.saturationScale);
			if (this.referenceValue > 0f)
			{
				// With referenceValue 20, cap 100 and maximum 60: sqrt(40/80) ≈ 0.707. Lerping a
				// referenceScale of 100 toward an initial width of 200 gives about 170.7, which is
				// a ratio of about 0.854. Mathf.Lerp clamps t, so maxima above the cap give the
				// full width.
				float saturation = Mathf.Sqrt(Mathf.Max((this.ConsumablePowerMaxValueMod - this.referenceValue) / (this.ConsumablePowerCapValue - this.referenceValue), 0f));
				float lerpedScale = Mathf.Lerp(this.referenceScale, this.initialScales[0], saturation);
				scale = lerpedScale / this.initialScales[0];
			}
			float maxScale = 1f;
			if (this.objectsToScale != null && this.objectsToScale.Count > 0)
			{
				float clampedScale = Mathf.Clamp(scale, this.unaffectedScale, maxScale);
				float slicedScale = clampedScale;
				Transform firstObject = this.objectsToScale[0];
				UISprite firstSprite = firstObject.GetComponent<UISprite>();
				// The first object's x scale is taken as its width, and its slice margins do not
				// stretch. Initial 200, margins 20+20 and ratio 0.5 give a width of 100 and an
				// inner ratio of (100-40)/(200-40) = 0.375. Sliced objects get 0.5 and the other
				// objects get 0.375.
				if (firstSprite != null && firstSprite.type == UISprite.Type.Sliced)
				{
					float sliceMargins = this.leftSliceMargin + this.rightSliceMargin;
					float initialScale = this.initialScales[0];
					float scaledWidth = initialScale * slicedScale;
					clampedScale = Mathf.Clamp((scaledWidth - sliceMargins) / (initialScale - sliceMargins), 0f, maxScale);
				}
				for (int i = 0; i < this.objectsToScale.Count; i++)
				{
					Transform objectToScale = this.objectsToScale[i];
					Vector3 localScale = objectToScale.localScale;
					UISprite objectSprite = objectToScale.GetComponent<UISprite>();
					if (objectSprite != null && objectSprite.type == UISprite.Type.Sliced)
					{
						localScale.x = this.initialScales[i] * slicedScale;
					}
					else
					{
						localScale.x = this.initialScales[i] * clampedScale;
					}
					objectToScale.localScale = localScale;
				}
				if (this.curseIcon != null)
				{
					// The icon is reset to its pixel size, then its x is divided by the
					// grandparent's x scale so the bar's shrinking does not squash it.
					this.curseIcon.GetComponent<UISprite>().MakePixelPerfect();
					Vector3 curseIconScale = this.curseIcon.localScale;
					curseIconScale.x /= this.curseIcon.parent.parent.localScale.x;
					this.curseIcon.localScale = curseIconScale;
				}
				if (this.doomflameIcon != null)
				{
					this.doomflameIcon.GetComponent<UISprite>().MakePixelPerfect();
					Vector3 doomflameIconScale = this.doomflameIcon.localScale;
					doomflameIconScale.x /= this.doomflameIcon.parent.parent.localScale.x;
					this.doomflameIcon.localScale = doomflameIconScale;
				}
			}
		}
	}
	private LWConsumablePowerGui.BarUpdater normalBarUpdater;
	private LWConsumablePowerGui.BarUpdater chargeBarUpdater;
	/// <summary>
	/// While pulsing, the charge bar is frozen; unpausing restarts it at speed 3 with no delay.
	/// </summary>
	public void SetPulseState(bool value)
	{
		this.barShouldPulse = value;
		if (this.chargeBarUpdater != null)
		{
			this.chargeBarUpdater.Paused = value;
		}
	}
	/// <summary>
	/// While pulsing, alpha swings between 0 and the current glow alpha at 10 radians per second, a
	/// period of about 0.63 s. It uses real time, so the time scale does not affect it. The
	/// additive sprite copies that colour while pulsing and is transparent otherwise.
	/// </summary>
	public void UpdateGlowSprite()
	{
		if (this.glowSprite != null)
		{
			Color color = this.glowSpriteColor;
			Color addColor = new Color(0f, 0f, 0f, 0f);
			if (this.barShouldPulse)
			{
				float time = Time.realtimeSinceStartup;
				float pulseFrequency = 10f;
				color.a *= 0.5f * (Mathf.Sin(pulseFrequency * time) + 1f);
				addColor = color;
			}
			this.glowSprite.color = color;
			if (this.glowAddSprite != null)
			{
				this.glowAddSprite.color = addColor;
			}
		}
	}
	/// <summary>
	/// Returns 0 when no power has been assigned.
	/// </summary>
	public float GetMaxValueMod()
	{
		float result = 0f;
		if (this.consumablePower != null)
		{
			result = this.ConsumablePowerMaxValueMod;
		}
		return result;
	}
	/// <summary>
	/// Normal switches straight to blinking, and Glowing fades out first. FadingToBlink and
	/// Blinking are left alone, and nothing happens without glowSprite.
	/// </summary>
	public void Blink()
	{
		if (this.glowSprite != null)
		{
			if (this.barState == BarState.Normal)
			{
				this.GotoBlinking();
			}
			else if (this.barState == BarState.Glowing)
			{
				this.barState = BarState.FadingToBlink;
			}
		}
	}
	/// <summary>
	/// Speed 1000 with a delta of 1 makes the step min(1000, 1) = 1, so each fill lands on the
	/// target this call; a paused charge updater is skipped.
	/// </summary>
	public void UpdateImmediately()
	{
		this.UpdateBarSize();
		this.normalBarUpdater.Adapt(1000f, 0f);
		if (this.chargeBarUpdater != null)
		{
			this.chargeBarUpdater.Adapt(1000f, 0f);
		}
		this.normalBarUpdater.Update(this.ConsumablePowerAmount, 1f);
		if (this.chargeBarUpdater != null)
		{
			this.chargeBarUpdater.Update(this.ConsumablePowerAmount, 1f);
		}
		this.previousPowerAmount = this.ConsumablePowerAmount;
	}
	private void Awake()
	{
		this.previousPowerValue = -1f;
		this.previousPowerMaxValue = -1f;
		this.cursed = false;
		this.curseFactor = 1f;
		this.SetPulseState(false);
		Registry settings = LWApplication.GetInstance().Settings;
		// Missing settings default to 0. The glow smoothing time is 40% of the fill time, and
		// blinking lasts four ramp durations.
		this.barFillTime = settings.GetFloat("Combat/GUI/PowerBar/FillTime", 0f);
		this.barGlowSensitivity = settings.GetFloat("Combat/GUI/PowerBar/GlowSensitivity", 0f);
		this.glowSensitivity = this.barGlowSensitivity;
		this.glowSaturationTime = this.barFillTime * 0.4f;
		this.fadeToBlinkSpeed = settings.GetFloat("Combat/GUI/PowerBar/FadeToBlinkSpeed", 0f);
		this.blinkRampDuration = settings.GetFloat("Combat/GUI/PowerBar/BlinkRampDuration", 0f);
		this.blinkingDuration = this.blinkRampDuration * 4f;
		this.barState = BarState.Normal;
		if (this.bar == null)
		{
			this.bar = base.GetComponentInChildren<UIFilledSprite>();
		}
		// Curse parts are looked up under fixed child paths. The cursed bars are always taken from
		// these paths when present, and the icons only when they are unassigned.
		Transform cursedForeground = base.transform.FindChild("ScaleRoot/CursedForeground");
		if (cursedForeground != null)
		{
			this.cursedBar = cursedForeground.GetComponent<UIFilledSprite>();
		}
		Transform cursedForegroundHighlight = base.transform.FindChild("ScaleRoot/CursedForegroundHighlight");
		if (cursedForegroundHighlight != null)
		{
			this.cursedBarHighlight = cursedForegroundHighlight.GetComponent<UIFilledSprite>();
		}
		if (this.curseIcon == null)
		{
			this.curseIcon = base.transform.FindChild("CurseIconRoot/AnimationRoot/CurseIcon");
		}
		if (this.doomflameIcon == null)
		{
			this.doomflameIcon = base.transform.FindChild("DoomFlameIconRoot/AnimationRoot/CurseIcon");
		}
		// Stays disabled until ConsumablePower is assigned, because Update reads the power
		// unconditionally.
		base.enabled = false;
		this.currentGlowSpeed = 0f;
		this.normalBarUpdater = new LWConsumablePowerGui.BarUpdater(this.bar);
		if (this.chargeBar != null)
		{
			this.chargeBarUpdater = new LWConsumablePowerGui.BarUpdater(this.chargeBar);
		}
		if (this.objectsToScale != null)
		{
			this.initialScales = new List<float>();
			foreach (Transform current in this.objectsToScale)
			{
				this.initialScales.Add(current.localScale.x);
			}
		}
		this.blinkCurve.ToString();
		this.thumb = base.GetComponentInChildren<LWLinearThumb>();
	}
	/// <summary>
	/// The flags are cleared before deactivating, so both calls take the immediate-hide branch
	/// instead of animating.
	/// </summary>
	private void Start()
	{
		this.cursed = false;
		this.DeactivateCurse();
		this.doomflame = false;
		this.DeactivateDoomFlame();
	}
	private void Update()
	{
		float deltaTime = TimeManager.Instance.GetUnscaledDeltaTime();
		// A floor of 1 ms keeps the glow threshold glowSensitivity * deltaTime and the smoothing
		// steps from being zero.
		if (deltaTime < 0.001f)
		{
			deltaTime = 0.001f;
		}
		bool powerValueChanged = this.previousPowerValue != this.ConsumablePowerValue || this.previousPowerMaxValue != this.ConsumablePowerMaxValueMod;
		if (this.valueLabel != null && powerValueChanged)
		{
			int powerValue = Mathf.RoundToInt(this.ConsumablePowerValue);
			int maxPowerValue = Mathf.RoundToInt(this.ConsumablePowerMaxValueMod);
			this.valueLabel.text = string.Format("{0}/{1}", powerValue, maxPowerValue);
			this.valueLabel.FormatText(null);
			this.previousPowerValue = this.ConsumablePowerValue;
			this.previousPowerMaxValue = this.ConsumablePowerMaxValueMod;
		}
		if (this.valueDigitalCounter != null && powerValueChanged)
		{
			int counterValue = Mathf.RoundToInt(this.ConsumablePowerValue);
			this.valueDigitalCounter.SetValue(counterValue);
			if (this.valueCounterRoot != null && this.valueCounterLocator != null)
			{
				this.valueCounterRoot.position = this.valueCounterLocator.position;
			}
		}
		// A jump of more than 0.05 picks how the two bars move. On a drop, the main bar snaps down
		// and the charge bar trails after a 1 s delay at speed 3. On a rise, the charge bar snaps
		// up and the main bar follows after the delay. Without a charge bar, the main bar eases at
		// speed 3 immediately. Smaller changes keep each updater's current state.
		if (this.previousPowerAmount > this.ConsumablePowerAmount + 0.05f)
		{
			if (this.chargeBarUpdater != null)
			{
				this.normalBarUpdater.Adapt(1000f, 0f);
				this.chargeBarUpdater.Adapt(3f, 1f);
			}
			else
			{
				this.normalBarUpdater.Adapt(3f, 0f);
			}
		}
		else if (this.previousPowerAmount < this.ConsumablePowerAmount - 0.05f)
		{
			if (this.chargeBarUpdater != null)
			{
				this.normalBarUpdater.Adapt(3f, 1f);
				this.chargeBarUpdater.Adapt(1000f, 0f);
			}
			else
			{
				this.normalBarUpdater.Adapt(3f, 0f);
			}
		}
		this.previousPowerAmount = this.ConsumablePowerAmount;
		// Measured before the updaters advance, so it reflects how far the bars still lag the
		// amount this frame; it drives the glow.
		float fillDifference = Mathf.Abs(this.bar.fillAmount - this.ConsumablePowerAmount);
		if (this.chargeBar != null)
		{
			fillDifference = Mathf.Max(fillDifference, Mathf.Abs(this.chargeBar.fillAmount - this.ConsumablePowerAmount));
		}
		this.normalBarUpdater.Update(this.ConsumablePowerAmount, deltaTime);
		if (this.chargeBarUpdater != null)
		{
			this.chargeBarUpdater.Update(this.ConsumablePowerAmount, deltaTime);
		}
		float glowAlpha = 0f;
		switch (this.barState)
		{
		case BarState.Normal:
			glowAlpha = this.glowSpriteColor.a;
			glowAlpha = Mathf.SmoothDamp(glowAlpha, 0f, ref this.currentGlowSpeed, this.glowSaturationTime, float.PositiveInfinity, deltaTime);
			this.glowSpriteColor = this.ChangeAlpha(this.glowSpriteColor, glowAlpha);
			if (this.glowOnChange && fillDifference > this.glowSensitivity * deltaTime && this.barState == BarState.Normal && this.glowSprite != null && this.glowTimer <= 0f)
			{
				this.glowSpriteColor = this.glowColor;
				this.currentGlowSpeed = 0f;
				this.barState = BarState.Glowing;
				this.glowTimer = 1f;
			}
			else
			{
				this.glowTimer -= deltaTime;
			}
			break;
		case BarState.Glowing:
			glowAlpha = this.glowSpriteColor.a;
			// The glow is held while a bar is still moving faster than the threshold, or until the
			// 1 s timer runs out.
			if (fillDifference > this.glowSensitivity * deltaTime || this.glowTimer > 0f)
			{
				float glowLevel = 1f;
				// Lerp(0, 1, 1) is 1, so the glow eases toward full alpha.
				float target = Mathf.Lerp(0f, 1f, glowLevel);
				glowAlpha = Mathf.SmoothDamp(glowAlpha, target, ref this.currentGlowSpeed, this.glowSaturationTime, float.PositiveInfinity, deltaTime);
				this.glowTimer -= deltaTime;
			}
			else
			{
				glowAlpha = Mathf.SmoothDamp(glowAlpha, 0f, ref this.currentGlowSpeed, this.glowSaturationTime, float.PositiveInfinity, deltaTime);
				this.barState = BarState.Normal;
				this.glowTimer = 1f;
			}
			this.glowSpriteColor = this.ChangeAlpha(this.glowSpriteColor, glowAlpha);
			break;
		case BarState.FadingToBlink:
			glowAlpha = this.glowSpriteColor.a;
			// MoveTowards lands exactly on 0, so the equality check below does end the fade.
			glowAlpha = Mathf.MoveTowards(glowAlpha, 0f, this.fadeToBlinkSpeed * deltaTime);
			this.glowSpriteColor = this.ChangeAlpha(this.glowSpriteColor, glowAlpha);
			if (glowAlpha == 0f)
			{
				this.GotoBlinking();
			}
			break;
		case BarState.Blinking:
			// Time is normalised by the ramp duration, so over blinkingDuration the curve is
			// sampled from 0 to 4. The curve's wrap mode decides what happens past its last key.
			this.glowSpriteColor = this.ChangeAlpha(this.glowSpriteColor, this.blinkCurve.Evaluate(this.blinkingTimer / this.blinkRampDuration));
			this.blinkingTimer += deltaTime;
			if (this.blinkingTimer >= this.blinkingDuration)
			{
				// Back to Normal with the full glow colour, which Normal then smooths down to
				// zero.
				this.glowSpriteColor = this.glowColor;
				this.barState = BarState.Normal;
			}
			break;
		}
		this.UpdateGlowSprite();
		// The curse sprites are marked changed every frame while cursed, so the UI keeps redrawing
		// them.
		if (this.cursed)
		{
			if (this.curseIcon != null)
			{
				this.curseIcon.GetComponent<UISprite>().MarkAsChanged();
			}
			if (this.cursedBar != null)
			{
				this.cursedBar.GetComponent<UISprite>().MarkAsChanged();
			}
			if (this.cursedBarHighlight != null)
			{
				this.cursedBarHighlight.GetComponent<UISprite>().MarkAsChanged();
			}
		}
		if (this.doomflame && this.doomflameIcon != null)
		{
			// Places the doomflame icon at the fill's leading edge. With a parent x of 10, parent
			// scale 1, bar scale 200 and amount 0.5, its x is 10 + 200 * 0.5 = 110.
			Vector3 localPosition = this.bar.transform.parent.localPosition;
			Vector3 localScale = this.bar.transform.parent.localScale;
			Vector3 localScale2 = this.bar.transform.localScale;
			Vector3 localPosition2 = localPosition;
			localPosition2.x += localScale.x * localScale2.x * this.ConsumablePowerAmount;
			this.doomflameIcon.transform.parent.parent.localPosition = localPosition2;
			this.doomflameIcon.GetComponent<UISprite>().MarkAsChanged();
		}
	}
	private Color ChangeAlpha(Color original, float alpha)
	{
		return new Color(original.r, original.g, original.b, alpha);
	}
	private void GotoBlinking()
	{
		this.blinkingTimer = 0f;
		this.glowSpriteColor = this.blinkColor;
		this.barState = BarState.Blinking;
	}
	private enum BarState
	{
		Normal,
		Glowing,
		FadingToBlink,
		Blinking
	}
	/// <summary>
	/// Animates one filled sprite toward a target. IDLE copies the target each frame, TIMEOUT
	/// waits, and ADAPT closes a fraction of the gap. Nothing here returns to IDLE, and paused
	/// updaters do nothing.
	/// </summary>
	private class BarUpdater
	{
		public enum State
		{
			IDLE,
			TIMEOUT,
			ADAPT
		}
		public BarUpdater.State state;
		private UIFilledSprite sprite;
		private float speed;
		private float timer;
		private float timeOut;
		private bool paused;
		public BarUpdater(UIFilledSprite sprite)
		{
			this.sprite = sprite;
			this.state = BarUpdater.State.IDLE;
			this.speed = 0f;
			this.paused = false;
		}
		public void Update(float target, float deltaTime)
		{
			if (this.paused)
			{
				return;
			}
			BarUpdater.State state = this.state;
			switch (state)
			{
			case BarUpdater.State.IDLE:
			{
				float difference = target - this.sprite.fillAmount;
				this.sprite.fillAmount += difference;
				break;
			}
			case BarUpdater.State.TIMEOUT:
				this.timer += deltaTime;
				if (this.timer >= this.timeOut)
				{
					this.state = BarUpdater.State.ADAPT;
				}
				break;
			case BarUpdater.State.ADAPT:
			{
				float difference = target - this.sprite.fillAmount;
				// With speed 3 and a 0.02 s frame, each frame covers 6% of the remaining gap; the
				// cap at 1 stops large speeds from overshooting.
				float step = Mathf.Min(deltaTime * this.speed, 1f);
				this.sprite.fillAmount += step * difference;
				// The exponential approach never reaches the target exactly, so it is snapped once
				// the gap is tiny.
				if (Mathf.Abs(difference) < 0.00001f)
				{
					this.sprite.fillAmount = target;
				}
				break;
			}
			}
		}
		/// <summary>
		/// A timeOut of zero adapts at once; any other value restarts the wait timer first.
		/// </summary>
		public void Adapt(float speed, float timeOut = 0f)
		{
			this.speed = speed;
			if (timeOut == 0f)
			{
				this.state = BarUpdater.State.ADAPT;
			}
			else
			{
				this.timeOut = timeOut;
				this.timer = 0f;
				this.state = BarUpdater.State.TIMEOUT;
			}
		}
		public bool Paused
		{
			set
			{
				this.paused = value;
				// Unpausing resumes at speed 3 toward whatever the target is by then.
				if (!this.paused)
				{
					this.Adapt(3f, 0f);
				}
			}
		}
	}
}
