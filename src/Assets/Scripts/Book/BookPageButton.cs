/*
 * Drives a book-page button's look from a small state machine: Awake moves it from Uninitialized
 * to Normal, press messages switch it between Pressed and Normal, and SetEnabled moves it to
 * Disabled or back to Normal. Every state change ends in UpdateButtonAppearance, which swaps the
 * background and foreground atlas and sprite, tints the foreground and toggles the optional
 * highlight. While the button is Normal, Update can pulse the foreground alpha. The foreground's
 * first-seen alpha is remembered so that appearance updates and presses can restore it. Clicks are
 * passed to a caller-set callback together with this button's GameObject.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class BookPageButton : MonoBehaviour
{
	public float blinkingForegroundSpeed = 1f;

	public UISprite backgroundImage;

	public UISprite foregroundImage;

	public UISprite highlightImage;

	public UIAtlas backgroundNormalAtlas;

	public string backgroundNormalSprite;

	public UIAtlas backgroundPressedAtlas;

	public string backgroundPressedSprite;

	public UIAtlas foregroundNormalAtlas;

	public string foregroundNormalSprite;

	public UIAtlas foregroundPressedAtlas;

	public string foregroundPressedSprite;

	public bool blinkingForeground;

	public bool enableHover;

	public bool useUnscaledTime;

	private BookPageButton.BookPageButtonState state;

	private Action<UnityEngine.GameObject> onButtonClicked;

	private ContentAnimation foregroundContentAnimation;

	/// <summary>
	/// Stays null until first read, then holds the foreground alpha seen at that moment.
	/// </summary>
	private float? _foregroundStartingAlpha;

	/// <summary>
	/// Captures the alpha lazily on first access and returns the cached value on later reads. When
	/// Awake runs the first appearance update, the capture happens there, before Update has changed
	/// any blink alpha.
	/// </summary>
	private float ForegroundStartingAlpha
	{
		get
		{
			if (!this._foregroundStartingAlpha.HasValue)
			{
				this._foregroundStartingAlpha = new float?(this.foregroundImage.alpha);
			}
			return this._foregroundStartingAlpha.Value;
		}
	}

	public Action<UnityEngine.GameObject> OnButtonClicked
	{
		get
		{
			return this.onButtonClicked;
		}
		set
		{
			this.onButtonClicked = value;
		}
	}

	/// <summary>
	/// Uninitialized matches no case, so a call in that state changes nothing. Disabled reuses the
	/// normal sprites and only darkens the foreground to half brightness. Each color assignment
	/// also resets any blink alpha to the captured starting alpha.
	/// </summary>
	public void UpdateButtonAppearance()
	{
		switch (this.state)
		{
		case BookPageButton.BookPageButtonState.Normal:
			this.backgroundImage.atlas = this.backgroundNormalAtlas;
			this.backgroundImage.spriteName = this.backgroundNormalSprite;
			this.backgroundImage.MakePixelPerfect();
			this.foregroundImage.atlas = this.foregroundNormalAtlas;
			this.foregroundImage.spriteName = this.foregroundNormalSprite;
			this.foregroundImage.color = new UnityEngine.Color(1f, 1f, 1f, ForegroundStartingAlpha);
			this.foregroundImage.MakePixelPerfect();
			// The highlight is optional, and only the Pressed state shows it.
			if (this.highlightImage != null)
			{
				this.highlightImage.gameObject.SetActive(false);
			}
			break;
		case BookPageButton.BookPageButtonState.Pressed:
			this.backgroundImage.atlas = this.backgroundPressedAtlas;
			this.backgroundImage.spriteName = this.backgroundPressedSprite;
			this.backgroundImage.MakePixelPerfect();
			this.foregroundImage.atlas = this.foregroundPressedAtlas;
			this.foregroundImage.spriteName = this.foregroundPressedSprite;
			this.foregroundImage.color = new UnityEngine.Color(1f, 1f, 1f, ForegroundStartingAlpha);
			this.foregroundImage.MakePixelPerfect();
			if (this.highlightImage != null)
			{
				this.highlightImage.gameObject.SetActive(true);
			}
			break;
		case BookPageButton.BookPageButtonState.Disabled:
			this.backgroundImage.atlas = this.backgroundNormalAtlas;
			this.backgroundImage.spriteName = this.backgroundNormalSprite;
			this.backgroundImage.MakePixelPerfect();
			this.foregroundImage.atlas = this.foregroundNormalAtlas;
			this.foregroundImage.spriteName = this.foregroundNormalSprite;
			this.foregroundImage.color = new UnityEngine.Color(0.5f, 0.5f, 0.5f, ForegroundStartingAlpha);
			this.foregroundImage.MakePixelPerfect();
			if (this.highlightImage != null)
			{
				this.highlightImage.gameObject.SetActive(false);
			}
			break;
		}
	}

	/// <summary>
	/// If a state has already been set, it is left as is and the appearance is not refreshed here.
	/// </summary>
	protected void Awake()
	{
		if (this.state == BookPageButton.BookPageButtonState.Uninitialized)
		{
			this.state = BookPageButton.BookPageButtonState.Normal;
			this.UpdateButtonAppearance();
		}
	}

	private void Update()
	{
		// Blinking runs only in Normal, so a pressed or disabled button keeps the alpha set by
		// UpdateButtonAppearance.
		if (this.blinkingForeground && this.state == BookPageButton.BookPageButtonState.Normal)
		{
			float time;
			// Unscaled mode reads wall-clock seconds since midnight UTC, which keep advancing
			// while Time.timeScale is zero.
			if (this.useUnscaledTime)
			{
				time = (float)DateTime.UtcNow.TimeOfDay.TotalSeconds;
			}
			else
			{
				time = UnityEngine.Time.time;
			}
			// PingPong bounces between 0 and 1. With speed 1, time 0.3 gives 0.3 and time 1.5
			// gives 0.5.
			this.foregroundImage.alpha = UnityEngine.Mathf.PingPong(time * this.blinkingForegroundSpeed, 1f);
		}
	}

	/// <summary>
	/// Receives the UI press message. Releasing always returns the button to Normal, whether or not
	/// the pointer is still over it.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			this.state = BookPageButton.BookPageButtonState.Pressed;
			// Puts the pulsed alpha back so the pressed sprite shows at its starting opacity.
			if (this.blinkingForeground)
			{
				this.foregroundImage.alpha = ForegroundStartingAlpha;
			}
		}
		else
		{
			this.state = BookPageButton.BookPageButtonState.Normal;
		}
		this.UpdateButtonAppearance();
	}

	private void OnClick()
	{
		if (this.onButtonClicked != null)
		{
			this.onButtonClicked(base.gameObject);
		}
	}

	/// <summary>
	/// Turning blinking off makes the foreground fully opaque (1), not the captured starting alpha.
	/// Turning it on takes effect at the next Update while the button is Normal.
	/// </summary>
	public void SetForegroundBlinkingEnabled(bool flag)
	{
		this.blinkingForeground = flag;
		if (!this.blinkingForeground)
		{
			this.foregroundImage.alpha = 1f;
		}
	}

	/// <summary>
	/// Without a pressed sprite, the normal sprite is used for both states, and the change shows
	/// immediately.
	/// </summary>
	public void SetForegroundSprite(string sprite, string pressedSprite = null)
	{
		this.foregroundNormalSprite = sprite;
		this.foregroundPressedSprite = (pressedSprite ?? sprite);
		this.UpdateButtonAppearance();
	}

	/// <summary>
	/// A null pressed atlas falls back to the normal atlas. The other overload then applies the
	/// sprite names and refreshes the appearance.
	/// </summary>
	public void SetForegroundSprite(UIAtlas atlas, string sprite, UIAtlas pressedAtlas = null, string pressedSprite = null)
	{
		this.foregroundNormalAtlas = atlas;
		this.foregroundPressedAtlas = (pressedAtlas ?? atlas);
		this.SetForegroundSprite(sprite, pressedSprite);
	}

	/// <summary>
	/// Disabling also turns off the collider, so the button stops getting press and click messages.
	/// Enabling always lands in Normal, even if the button was Pressed.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		base.collider.enabled = enabled;
		this.state = ((!enabled) ? BookPageButton.BookPageButtonState.Disabled : BookPageButton.BookPageButtonState.Normal);
		this.UpdateButtonAppearance();
	}

	/// <summary>
	/// Uninitialized and Disabled both count as not enabled.
	/// </summary>
	public bool IsEnabled()
	{
		return this.state == BookPageButton.BookPageButtonState.Normal || this.state == BookPageButton.BookPageButtonState.Pressed;
	}

	private enum BookPageButtonState
	{
		Uninitialized,
		Normal,
		Pressed,
		Disabled
	}
}
