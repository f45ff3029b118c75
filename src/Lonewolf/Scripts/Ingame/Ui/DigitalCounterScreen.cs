/*
 * Shows a floating label over a world target and fades and deactivates it once everything
 * finishes. The label can show a number that counts up to its total, a miss marker, and queued
 * icons for buffs starting and ending. Callers set the target with SetTargetTransform, feed it
 * through ShowNumericValue, ShowApplyBuffIcon or ShowRemoveBuffIcon, and arm the fade with
 * FadeOutAfter. Each LateUpdate projects the tracked world point into UI space, advances the fade,
 * starts at most one queued icon, steps the number toward targetValue and then checks for
 * completion. Deactivation resets the counter, raises OnDeactivateAction and disables the
 * GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DigitalCounterScreen : DigitalCounter
{
	#region fields

	/// <summary>
	/// Shared by every instance: the seconds alpha takes to fall from 1 to 0 after the fade delay
	/// has passed.
	/// </summary>
	public static float fadeOutDuration = 0.5f;

	// Buff

	class ShowBuffInfo
    {
		public BuffId buffId;
		public bool isRemoving;
		public bool isImmune;

        public ShowBuffInfo(BuffId buffId, bool isRemoving, bool isImmune)
        {
            this.buffId = buffId;
            this.isRemoving = isRemoving;
            this.isImmune = isImmune;
        }
    };
	/// <summary>
	/// First-in, first-out queue of icon requests; UpdateBuffAnimations takes index 0 one at a
	/// time, so icons appear in the order of the Show calls.
	/// </summary>
	List<ShowBuffInfo> buffToShow;

	/// <summary>
	/// When true, each frame re-reads the target's X/Z and also resets Y to fixedWorldY, which
	/// cancels any rise set by LiftAnimation.
	/// </summary>
	public bool followTarget = false;

	public EventHandler OnDeactivateAction = null;

	private Transform targetTransform;
	private float fixedWorldY;
	private UICamera uiCamera;
	/// <summary>
	/// World point the label tracks: X/Z trail the target through SmoothlyFollowTarget, and Y
	/// starts at fixedWorldY and rises by liftSpeed.
	/// </summary>
	private Vector3 worldTarget;

	private Transform buffIconRoot;
	private UISprite buffIconSprite;
	private UISprite buffIconGlowSprite;
	private UISprite buffImmuneSprite;

	private Transform buffEndIconRoot;
	private UISprite buffEndIconUpperSprite;
	private UISprite buffEndIconLowerSprite;

	private Transform missRoot;
	private UISprite missSprite;
	private UISprite immuneSprite;

	/// <summary>
	/// Original local offsets of the two icon roots, captured in Awake so ResetBuffIconsPosition
	/// can scale from them.
	/// </summary>
	private Vector3 buffPosition;
	private Vector3 buffEndPosition;

	// Counter

	public static float digitSumAnimationFactor = 0.15f;

	private DigitalCounterOverwriteMode currentOverwriteMode;
	private int targetValue;
	/// <summary>
	/// Delay before fading. Zero or less keeps the fade update idle, and CheckDeactivation sets it
	/// to -1 when it finishes.
	/// </summary>
	private float fadeOutTime;
	private float fadeOutTimer;
	/// <summary>
	/// Busy flag for icons: it is set while an icon animation plays and cleared by that animation's
	/// completion callback.
	/// </summary>
	private UnscaledAnimationPlayer currentBuffAnimation;

	private float liftSpeed;

	#endregion

	#region public API

	public void ShowApplyBuffIcon(BuffId type, bool immune = false)
	{
		buffToShow.Add(new ShowBuffInfo(type, false, immune));
	}

	public void ShowRemoveBuffIcon(BuffId type)
	{
		buffToShow.Add(new ShowBuffInfo(type, true, false));
	}

	#endregion

	#region private methods

	private void UpdatePosition()
	{
		if (targetTransform != null)
		{
			// locked target
			if (followTarget)
			{
				UpdateTarget();
			}

			SmoothlyFollowTarget();

			// The world point is projected through the gameplay camera to screen pixels, then back
			// through the UI camera into that camera's local space, so the label sits over the
			// target inside the UI.
			Camera camera = LWArenaManager.cameraManager.CurrentCamera;
			Camera uiCamera = LWArenaManager.guiManager.GetUICamera().camera;

			Vector3 screenPoint = camera.WorldToScreenPoint(worldTarget);
			Vector3 viewportTarget = uiCamera.ScreenToWorldPoint(screenPoint);
			viewportTarget = uiCamera.transform.InverseTransformPoint(viewportTarget);
			viewportTarget.z = 0;

			float moveDist = Vector3.Distance(transform.localPosition, screenPoint);

			// Small moves ease 30% of the way each frame; larger jumps snap straight to the
			// target.
			if (moveDist <= 100.0f)
			{
				transform.localPosition = Vector3.Lerp(transform.localPosition, viewportTarget, 0.3f);
			}
			else
			{
				transform.localPosition = viewportTarget;
			}

			Vector3 pos = transform.localPosition;
			// Keeps the label within ±900 by ±500 local units.
			pos.x = Mathf.Clamp(pos.x, -900, 900);
			pos.y = Mathf.Clamp(pos.y, -500, 500);
			transform.localPosition = pos;

			// The rise is applied after placement, so it shows in the next frame's projection.
			worldTarget.y += liftSpeed * TimeManager.Instance.GetUnscaledDeltaTime();
		}
	}

	private void UpdateCounterFadeOut()
	{
		// Alpha stays 1 until the delay passes, then Mathf.Lerp (which clamps t) takes it to 0
		// over fadeOutDuration. Delay 2 and timer 2.25 give t = 0.5, so alpha is 0.5.
		if (fadeOutTime > 0)
		{
			fadeOutTimer += TimeManager.Instance.GetUnscaledDeltaTime();

			float alpha = 1;
			if (fadeOutTimer >= fadeOutTime)
			{
				alpha = Mathf.Lerp(1, 0, (fadeOutTimer - fadeOutTime) / fadeOutDuration);
			}

			foreach (UISprite sprite in DigitSprites)
			{
				sprite.alpha = alpha;
				sprite.MarkAsChanged();
			}

			// The miss and immune sprites exist only when Awake found MissRoot.
			if (missRoot != null)
			{
				missSprite.alpha = alpha;
				missSprite.MarkAsChanged();

				immuneSprite.alpha = alpha;
				immuneSprite.MarkAsChanged();
			}
		}
	}

	private void UpdateCounterValue()
	{
		if (targetTransform != null && IsCounterActive())
		{
			// Each frame adds 15% of the remaining gap, at least 1, and nothing when the target is
			// at or below the shown value. From 0 toward 100: +15 gives 15, then 85 × 0.15 = 12.75
			// gives 27.75, rounded to 28. A gap of 3 gives 0.45, which is raised to 1.
			float partialSum = 0;
			int diff = targetValue - value;
			if (diff > 0)
			{
				partialSum = Mathf.Max(1, digitSumAnimationFactor * diff);
			}

			float newValue = value + partialSum;
			SetValue(Mathf.RoundToInt(newValue));
		}
	}

	private void UpdateBuffAnimations()
	{
		// Only one icon plays at a time; the next request starts on the first frame after
		// currentBuffAnimation is cleared.
		if (currentBuffAnimation == null)
		{
			// no animation playing
			if (buffToShow.Count > 0)
			{
				// extract the next action
				ShowBuffInfo info = buffToShow[0];
				buffToShow.RemoveAt(0);

				// set the sprite
				if (!info.isRemoving)
				{
					SetBuffIconActive(true);
					SetBuffEndIconActive(false);
					ResetBuffIconsPosition();

					// buff start
					if (buffIconSprite.atlas.GetSprite(string.Format("bufficon_{0}", info.buffId.ToString().ToLower())) == null || info.buffId == BuffId.DEFENSIVE_STANCE)
					{
						// With no atlas sprite named bufficon_ plus the lowercased BuffId, or for
						// DEFENSIVE_STANCE, the icon is hidden and the method returns without
						// setting currentBuffAnimation, so the next request is taken on the next
						// frame.
						buffIconSprite.enabled = false;

						if (buffIconGlowSprite != null)
							buffIconGlowSprite.enabled = false;

						if (buffImmuneSprite != null)
							buffImmuneSprite.enabled = false;

						return;
					}

					buffIconSprite.spriteName = string.Format("bufficon_{0}", info.buffId.ToString().ToLower());
					buffIconSprite.enabled = true;
					buffIconSprite.MakePixelPerfect();
					buffIconSprite.MarkAsChanged();

					if (buffIconGlowSprite != null)
					{
						buffIconGlowSprite.enabled = true;
						buffIconGlowSprite.MakePixelPerfect();
						buffIconGlowSprite.MarkAsChanged();
					}

					if (buffImmuneSprite != null)
					{
						// The immune overlay shows only for apply requests made with immune true.
						buffImmuneSprite.enabled = info.isImmune;
						buffImmuneSprite.MakePixelPerfect();
						buffImmuneSprite.MarkAsChanged();
					}

					// trigger the animation
					UnscaledAnimationPlayer currentPlayer = buffIconRoot.GetComponent<UnscaledAnimationPlayer>();
					if (currentPlayer != null)
					{
						currentPlayer.PlayUnscaledAnimation("BuffIconAppear", false, p =>
						{
							currentBuffAnimation = null;
						});
					}

					// If the root has no UnscaledAnimationPlayer this stays null, so the icon is
					// shown but the queue keeps moving.
					currentBuffAnimation = currentPlayer;
				}
				else
				{
					// Removal requests are dropped when BuffIconEndRoot does not exist.
					if (buffEndIconRoot == null)
						return;

					// buff end
					SetBuffEndIconActive(true);
					SetBuffIconActive(false);
					ResetBuffIconsPosition();

					// Both halves of the end icon use the same sprite name; a missing sprite hides
					// both and frees the queue, as above.
					if (buffEndIconUpperSprite.atlas.GetSprite(string.Format("bufficon_{0}", info.buffId.ToString().ToLower())) == null)
					{
						buffEndIconUpperSprite.enabled = false;
						buffEndIconLowerSprite.enabled = false;

						return;
					}

					buffEndIconUpperSprite.spriteName = string.Format("bufficon_{0}", info.buffId.ToString().ToLower());
					buffEndIconUpperSprite.enabled = true;
					buffEndIconUpperSprite.MakePixelPerfect();
					buffEndIconUpperSprite.MarkAsChanged();

					buffEndIconLowerSprite.spriteName = string.Format("bufficon_{0}", info.buffId.ToString().ToLower());
					buffEndIconLowerSprite.enabled = true;
					buffEndIconLowerSprite.MakePixelPerfect();
					buffEndIconLowerSprite.MarkAsChanged();

					UnscaledAnimationPlayer currentPlayer = buffEndIconRoot.GetComponent<UnscaledAnimationPlayer>();
					if (currentPlayer != null)
					{
						currentPlayer.PlayUnscaledAnimation("BuffIconEndAppear", false, p =>
						{
							currentBuffAnimation = null;
						});
					}

					currentBuffAnimation = currentPlayer;
				}
			}
		}
	}

	private void CheckDeactivation()
	{
		// It never deactivates while an icon is queued or playing, so a finished fade still waits
		// for icons.
		if (currentBuffAnimation != null || buffToShow.Count > 0)
			return;

		// no animations playing
		if (fadeOutTimer >= (fadeOutTime + fadeOutDuration))
		{
			// Deactivation needs the delay plus fadeOutDuration to have passed; delay 1 and
			// duration 0.5 make 1.5 s of unscaled time. A fadeOutTime of -1 stops
			// UpdateCounterFadeOut from advancing the timer.
			fadeOutTimer = 0;
			fadeOutTime = -1;
			value = 0;
			targetValue = 0;
			SetBuffIconActive(false);
			SetBuffEndIconActive(false);
			DeactivateCounter();
		}
	}

	#endregion

	#region overrides

	public override void Awake()
	{
		base.Awake();

		buffToShow = new List<ShowBuffInfo>();

		// Children are found by name. Each root is optional, but when a root exists its named
		// sprite children are assumed present.
		buffIconRoot = transform.FindChild("BuffIconRoot");
		if (buffIconRoot != null)
		{
			buffPosition = buffIconRoot.localPosition;
			buffIconSprite = buffIconRoot.FindChild("BuffSprite").GetComponent<UISprite>();

			Transform glowRoot = buffIconRoot.FindChild("GlowRoot");
			if (glowRoot != null)
			{
				buffIconGlowSprite = glowRoot.FindChild("GlowIcon").GetComponent<UISprite>();
			}

			Transform immuneRoot = buffIconRoot.FindChild("ImmuneRoot");
			if (immuneRoot != null)
			{
				buffImmuneSprite = immuneRoot.FindChild("ImmuneIcon").GetComponent<UISprite>();
			}
		}
		// Hiding the icon roots also hides the miss marker and keeps already-hidden digits hidden.
		SetBuffIconActive(false);

		buffEndIconRoot = transform.FindChild("BuffIconEndRoot");
		if (buffEndIconRoot != null)
		{
			buffEndIconUpperSprite = buffEndIconRoot.FindChild("Upper").GetComponent<UISprite>();
			buffEndIconLowerSprite = buffEndIconRoot.FindChild("Lower").GetComponent<UISprite>();
			buffEndPosition = buffEndIconRoot.localPosition;
		}
		SetBuffEndIconActive(false);

		missRoot = transform.FindChild("MissRoot");
		if (missRoot != null)
		{
			missSprite = missRoot.FindChild("MissSprite").GetComponent<UISprite>();
			immuneSprite = missRoot.FindChild("ImmuneSprite").GetComponent<UISprite>();
		}
		// When MissRoot exists this also makes the digits visible, because SetMissActive shows the
		// counter whenever the miss marker is hidden.
		SetMissActive(false);
	}

	#endregion

	public void SetTargetTransform(Transform t, float fixedWorldY)
	{
		
		targetTransform = t;
		this.fixedWorldY = fixedWorldY;

		// Places the label at once instead of waiting for the next LateUpdate.
		UpdateTarget();
		UpdatePosition();
	}

	public void PopAnimation()
	{
		UnscaledAnimationPlayer currentPlayer = GetComponent<UnscaledAnimationPlayer>();
		if (currentPlayer != null)
		{
			currentPlayer.PlayUnscaledAnimation("CounterAnimation", false, null);
		}
	}

	public void LiftAnimation(float speed)
	{
		liftSpeed = speed;
	}

	public void FadeOutAfter(float timeout)
	{
		// Restarts the fade clock; a timeout of 0 or less leaves the fade and its timer idle.
		fadeOutTime = timeout;
		fadeOutTimer = 0;
	}

	private void SetBuffIconActive(bool activeValue)
	{
		if (buffIconRoot)
		{
			buffIconRoot.gameObject.SetActive(activeValue);

			// SetMissActive(false) turns the digits on when MissRoot exists, so
			// SetCounterActive(false) must follow it to keep hidden digits hidden.
			if (!IsCounterActive())
			{
				SetMissActive(false);
				SetCounterActive(false);
			}
			else
				SetMissActive(false);
		}
	}

	private void SetBuffEndIconActive(bool activeValue)
	{
		if (buffEndIconRoot)
		{
			buffEndIconRoot.gameObject.SetActive(activeValue);

			if (!IsCounterActive())
			{
				SetMissActive(false);
				SetCounterActive(false);
			}
			else
				SetMissActive(false);
		}
	}

	public void SetMissActive(bool activeValue)
	{
		if (missRoot)
		{
			// The miss marker and the digits are mutually exclusive; the immune sprite is always
			// switched off here.
			missRoot.gameObject.SetActive(activeValue);
			missSprite.enabled = activeValue;
			immuneSprite.enabled = false;

			SetCounterActive(!activeValue);
		}
	}

	public bool IsMissActive()
	{
		if (missRoot)
		{
			return missRoot.gameObject.activeSelf;
		}

		return false;
	}

	public void SetImmuneActive(bool activeValue)
	{
	}

	private void ResetBuffIconsPosition()
	{
		// With neither the digits nor the miss marker shown, the icons move to 40% of their
		// original offset, e.g. (0, 100) becomes (0, 40).
		bool shouldUseOriginalSpot = IsCounterActive() || IsMissActive();

		if (buffIconRoot != null)
			buffIconRoot.localPosition = shouldUseOriginalSpot ? buffPosition : (buffPosition * 0.4f);
		if (buffEndIconRoot != null)
			buffEndIconRoot.localPosition = shouldUseOriginalSpot ? buffEndPosition : (buffEndPosition * 0.4f);
	}

	public void SetCounterActive(bool activeValue)
	{
		digitRootTransform.gameObject.SetActive(activeValue);
		ResetBuffIconsPosition();
	}

	private bool IsCounterActive()
	{
		return digitRootTransform.gameObject.activeSelf;
	}

	public void ShowNumericValue(int newValue, DigitalCounterOverwriteMode overwriteMode)
	{
		switch (overwriteMode)
		{
			// SUBSTITUTE shows the new value at once, with no counting.
			case DigitalCounterOverwriteMode.SUBSTITUTE:
				currentOverwriteMode = overwriteMode;
				SetValue(newValue);
				targetValue = newValue;
				break;

			// SUM adds to targetValue. Entering SUM resets the shown value to 0 but keeps
			// targetValue, and while the shown value is 0 the total appears at once; later hits
			// only raise the target, and UpdateCounterValue counts up to it. After SUBSTITUTE 50,
			// SUM 20 shows 70 at once.
			case DigitalCounterOverwriteMode.SUM:
				if (currentOverwriteMode != DigitalCounterOverwriteMode.SUM)
				{
					currentOverwriteMode = overwriteMode;

					value = 0;
				}

				targetValue = newValue + targetValue;

				if (value == 0)
				{
					SetValue(targetValue);
				}
				break;

			case DigitalCounterOverwriteMode.SPAWN_NEW:
				// SPAWN_NEW throws before any change to what is shown.
				throw new Exception("Unsupported overwrite mode!");
		}

		// Hiding the miss marker also makes the digits visible and moves the icons again.
		SetCounterActive(true);
		SetMissActive(false);
	}

	private void UpdateTarget(bool resetY = true)
	{
		if (targetTransform != null)
		{
			// Only X/Z follow the target; Y stays at fixedWorldY, so the target's own height does
			// not move the label.
			worldTarget.x = targetTransform.position.x;
			worldTarget.z = targetTransform.position.z;

			if (resetY)
				worldTarget.y = fixedWorldY;
		}
	}
	private void SmoothlyFollowTarget()
	{
		Vector2 viewportTarget = new Vector2(worldTarget.x, worldTarget.z);
		Vector2 transformPos = new Vector2(targetTransform.position.x, targetTransform.position.z);

		float dist = Mathf.Abs(Vector2.Distance(transformPos, viewportTarget));
		// Keeps the tracked point within about 1 world unit of the target on the XZ plane by
		// moving it halfway toward the point at distance 1. Target at the origin and point at (3,
		// 0): the point in range is (1, 0) and the delta is -1, giving (2, 0), then (1.5, 0). The
		// >= test also keeps Normalize away from a zero vector.
		float maxDist = 1;

		if (dist >= maxDist)
		{
			Vector2 direction = viewportTarget - transformPos;
			direction.Normalize();

			Vector2 targetInRange = transformPos + maxDist * direction;
			Vector2 moveDelta = 0.5f * (targetInRange - viewportTarget);

			viewportTarget = viewportTarget + moveDelta;

			worldTarget.x = viewportTarget.x;
			worldTarget.z = viewportTarget.y;
		}
	}

	private void DeactivateCounter()
	{
		// Clearing the target first makes UpdatePosition and UpdateCounterValue do nothing. The
		// event is raised before the GameObject is disabled, which also stops LateUpdate.
		targetTransform = null;
		if (OnDeactivateAction != null)
		{
			OnDeactivateAction(this, null);
		}
		gameObject.SetActive(false);
	}

	private void DeactivateIfInvisible()
	{
	}

    private void LateUpdate()
    {
        // The deactivation check runs last, so it sees this frame's timer and the queue after this
        // frame's dequeue.
        UpdatePosition();
		UpdateCounterFadeOut();
		UpdateBuffAnimations();
		UpdateCounterValue();

		CheckDeactivation();
    }
}
