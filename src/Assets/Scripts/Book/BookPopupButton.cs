/*
 * Gives a popup button press feedback. Pressing swaps the frame to its pressed sprite and eases
 * the frame root up to 110% of its original scale, and releasing eases it back to 100%. Update
 * drives the easing with SmoothDamp and restores the normal sprite once a shrink finishes.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class BookPopupButton : MonoBehaviour
{
	public Transform frameScaleRoot;

	public UISprite frameSprite;

	public UIAtlas frameSpriteNormalAtlas;

	public string frameSpriteNormalName;

	public UIAtlas frameSpritePressedAtlas;

	public string frameSpritePressedName;

	private BookPopupButton.ButtonState buttonState;

	private Vector3 unpressedScale;

	private float scaleTarget;

	private float currentScale;

	private float currentScaleVelocity;

	private void Awake()
	{
		this.frameSprite.atlas = this.frameSpriteNormalAtlas;
		this.frameSprite.spriteName = this.frameSpriteNormalName;
		this.frameSprite.MakePixelPerfect();
		this.buttonState = BookPopupButton.ButtonState.Idle;
		// The scale factors below multiply this captured scale, so (2, 2, 1) peaks at (2.2, 2.2,
		// 1.1).
		this.unpressedScale = this.frameScaleRoot.localScale;
		this.currentScale = 1f;
	}

	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			this.frameSprite.atlas = this.frameSpritePressedAtlas;
			this.frameSprite.spriteName = this.frameSpritePressedName;
			this.frameSprite.MakePixelPerfect();
			this.buttonState = BookPopupButton.ButtonState.Growing;
			this.scaleTarget = 1.1f;
		}
		else
		{
			this.buttonState = BookPopupButton.ButtonState.Shrinking;
			this.scaleTarget = 1f;
		}
		// Velocity restarts at zero, so a reversal in mid-animation starts from rest.
		this.currentScaleVelocity = 0f;
	}

	private void Update()
	{
		if (this.buttonState != BookPopupButton.ButtonState.Idle)
		{
			this.currentScale = UnityEngine.Mathf.SmoothDamp(this.currentScale, this.scaleTarget, ref this.currentScaleVelocity, 0.1f);
			// Within 0.01 of the target the scale snaps to it and the state goes Idle, after which
			// Update stops touching the transform.
			if (UnityEngine.Mathf.Abs(this.currentScale - this.scaleTarget) < 0.01f)
			{
				this.currentScale = this.scaleTarget;
				if (this.buttonState == BookPopupButton.ButtonState.Shrinking)
				{
					this.frameSprite.atlas = this.frameSpriteNormalAtlas;
					this.frameSprite.spriteName = this.frameSpriteNormalName;
					this.frameSprite.MakePixelPerfect();
				}
				this.buttonState = BookPopupButton.ButtonState.Idle;
			}
			this.frameScaleRoot.localScale = this.unpressedScale * this.currentScale;
		}
	}

	private enum ButtonState
	{
		Idle,
		Growing,
		Shrinking
	}
}
