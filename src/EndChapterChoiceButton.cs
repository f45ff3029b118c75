/*
 * Switches the icon on an end-of-chapter choice button between a start icon, a per-choice icon and
 * an end symbol, with optional fades and a glow. Each of the three public setters wraps its target
 * in a ChapterChoiceSymbol and starts the same coroutine. The coroutine can fade the icon out,
 * then stores the symbol and swaps the atlas and sprite by symbol type. It can then fade the icon
 * back in with a capped glow pulse. For the end symbol it hands over to a separate end sprite.
 * Each call starts its own coroutine, and none stops an earlier one, so the optional callback
 * marks the end of that call's sequence.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EndChapterChoiceButton :
		MonoBehaviour
	{
		public void SetInitialChoiceSymbol(bool visualEffectOnChange, bool iconGlow, Action onEndDelegate)
		{
			ChapterChoiceSymbol symbol = new ChapterChoiceSymbol(ChapterChoiceSymbol.Type.Start, StorySchema.Icon.Generic);
			StartCoroutine(ChoiceTransitionCoroutine(symbol, visualEffectOnChange, iconGlow, onEndDelegate));
		}
		
		public void SetFinalChoiceSymbol(bool visualEffectOnChange, bool iconGlow, Action onEndDelegate)
		{
			ChapterChoiceSymbol symbol = new ChapterChoiceSymbol(ChapterChoiceSymbol.Type.End, StorySchema.Icon.Generic);
			StartCoroutine(ChoiceTransitionCoroutine(symbol, visualEffectOnChange, iconGlow, onEndDelegate));
		}
		
		public void SetChoice(StorySchema.Icon choiceIcon, bool visualEffectOnChange, bool iconGlow, Action onEndDelegate)
		{
			ChapterChoiceSymbol symbol = new ChapterChoiceSymbol(choiceIcon);
			StartCoroutine(ChoiceTransitionCoroutine(symbol, visualEffectOnChange, iconGlow, onEndDelegate));
		}
		
		/// <summary>
		/// Pairs a symbol kind with an icon. The icon only matters for the Choices kind, where it
		/// selects an entry in choiceConfiguration.
		/// </summary>
		private struct ChapterChoiceSymbol
		{
			public enum Type
			{
				Start,
				Choices,
				End
			}
			
			public Type type;
			public StorySchema.Icon icon;
			
			/// <summary>
			/// Start and End symbols are built here with the Generic icon.
			/// </summary>
			public ChapterChoiceSymbol(Type t, StorySchema.Icon i = StorySchema.Icon.Generic)
			{
				type = t;
				icon = i;
			}
			
			/// <summary>
			/// A bare icon always means a Choices symbol.
			/// </summary>
			public ChapterChoiceSymbol(StorySchema.Icon i)
			{
				type = Type.Choices;
				icon = i;
			}
		}
		
		#region UNITY_SETUP
		public UISprite choiceIconSprite;
		public CircularMenuConfiguration choiceConfiguration;
		public UISprite glowSprite;
		public UIAtlas startIconAtlas;
		public string startIconName;
		public UIAtlas endBurnIconAtlas;
		public string endBurnIconName;
		public UISprite endSprite;
		#endregion
		
		/// <summary>
		/// Starts as the Start symbol. The coroutine overwrites it only after any fade-out has
		/// finished, so the image is swapped while it is invisible.
		/// </summary>
		private ChapterChoiceSymbol currentChoice;
		
		#region MONO_BEHAVIOUR
		private void Awake()
		{
			currentChoice = new ChapterChoiceSymbol(ChapterChoiceSymbol.Type.Start, StorySchema.Icon.Generic);
		}
		#endregion
		
		#region COROUTINE
		/// <summary>
		/// Fade time and glow cap are read from settings on every call, so a changed setting takes
		/// effect on the next transition.
		/// </summary>
		private IEnumerator ChoiceTransitionCoroutine(ChapterChoiceSymbol choiceSymbol, bool visualEffectOnChange, bool iconGlow, Action onEndDelegate)
		{
			float choiceFadeTime = LWApplication.GetInstance().Settings.GetFloat("Book/EndChapter/ChoiceFadeTime", 0f);
            float glowMaxAlpha = LWApplication.GetInstance().Settings.GetFloat("Book/EndChapter/GlowMaxAlpha", 0f);

            // SmoothDamp only approaches 0 and never reaches it, so the loop stops below 0.01 and
            // the value is then snapped. currentVelocity carries the damping state between frames
            // and is reset for every fade.
            if (visualEffectOnChange)
            {
                Color iconColor = choiceIconSprite.color;
                float currentVelocity = 0.0f;
                while (iconColor.a > 0.01f)
                {
                    iconColor.a = Mathf.SmoothDamp(iconColor.a, 0, ref currentVelocity, choiceFadeTime);
                    choiceIconSprite.color = iconColor;
                    choiceIconSprite.MarkAsChanged();
                    yield return null;
                }

                iconColor.a = 0;
                choiceIconSprite.color = iconColor;
                choiceIconSprite.MarkAsChanged();
                yield return null;
            }

            currentChoice = choiceSymbol;

            // For a choice, the atlas and the selected-state sprite come from the circular menu
            // configuration entry for the icon.
            if (currentChoice.type == ChapterChoiceSymbol.Type.Choices)
            {
                CircularMenuOptionConfiguration conf = choiceConfiguration.GetConfiguration(currentChoice.icon);
				choiceIconSprite.atlas = conf.atlas;
				choiceIconSprite.spriteName = conf.optionSpriteSelected;
			}
			else if (currentChoice.type == ChapterChoiceSymbol.Type.Start)
			{
                // Hides the end sprite and re-activates the icon, which undoes an earlier End
                // transition that deactivated it.
                endSprite.gameObject.SetActive(false);
                choiceIconSprite.gameObject.SetActive(true);
				choiceIconSprite.atlas = startIconAtlas;
				choiceIconSprite.spriteName = startIconName;
			}
			else
			{
				// With effects, the icon first shows the burn image and the end sprite appears
				// only after the glow. Without effects, the icon is hidden and the end sprite is
				// shown at full alpha at once.
				if (visualEffectOnChange)
				{
                    endSprite.gameObject.SetActive(false);
                    choiceIconSprite.atlas = endBurnIconAtlas;
					choiceIconSprite.spriteName = endBurnIconName;
				}
				else
				{
                    choiceIconSprite.gameObject.SetActive(false);
                    endSprite.color = new Color(endSprite.color.r, endSprite.color.g, endSprite.color.b, 1);
                    endSprite.gameObject.SetActive(true);
                }
			}
			// Resizes the sprite to its native size, because the atlas or sprite name may have
			// just changed.
			choiceIconSprite.MakePixelPerfect();

            if (visualEffectOnChange)
            {
                // The blink sound plays only for choice icons, not for the start or end symbols.
                if (choiceSymbol.type == ChapterChoiceSymbol.Type.Choices)
                    AudioManager.instance.PlaySound("sfx_end_blink");

                Color iconColor = choiceIconSprite.color;
                Color glowColor = glowSprite.color;

                float currentVelocity = 0.0f;
                while (iconColor.a < 0.99f)
                {
                    iconColor.a = Mathf.SmoothDamp(iconColor.a, 1, ref currentVelocity, choiceFadeTime);
                    choiceIconSprite.color = iconColor;
                    choiceIconSprite.MarkAsChanged();

                    if (iconGlow)
                    {
                        // The glow follows the icon's alpha but never goes above glowMaxAlpha.
                        // With a cap of 0.6 and an icon alpha of 0.8, the glow is 0.6.
                        glowColor.a = Mathf.Clamp(iconColor.a, 0, glowMaxAlpha);
                        glowSprite.color = glowColor;
                        glowSprite.MarkAsChanged();
                    }

                    yield return null;
                }

                iconColor.a = 1;
                choiceIconSprite.color = iconColor;
                choiceIconSprite.MarkAsChanged();

                if (iconGlow)
                {
                    glowColor.a = glowMaxAlpha;
                    glowSprite.color = glowColor;
                    glowSprite.MarkAsChanged();
                }

                yield return null;

                if (iconGlow)
                {
                    // The glow curve restarts from 1 while the shown glow is clamped to the cap.
                    // With a cap of 0.5, the glow holds at 0.5 until the curve drops below 0.5 and
                    // then follows it down to 0.
                    float glowAlpha = 1.0f;
                    currentVelocity = 0.0f;
                    while (glowAlpha > 0.01f)
                    {
                        glowAlpha = Mathf.SmoothDamp(glowAlpha, 0, ref currentVelocity, choiceFadeTime);
                        glowColor.a = Mathf.Clamp(glowAlpha, 0, glowMaxAlpha);
                        glowSprite.color = glowColor;
                        glowSprite.MarkAsChanged();
                        yield return null;
                    }

                    glowColor.a = 0;
                    glowSprite.color = glowColor;
                    glowSprite.MarkAsChanged();
                    yield return null;
                }

                // The end sprite is shown at full alpha first, then the burn icon fades out and is
                // deactivated, leaving only the end sprite visible.
                if (choiceSymbol.type == ChapterChoiceSymbol.Type.End)
                {
                    endSprite.color = new Color(endSprite.color.r, endSprite.color.g, endSprite.color.b, 1);
                    endSprite.gameObject.SetActive(true);

                    iconColor = choiceIconSprite.color;
                    currentVelocity = 0.0f;
                    while (iconColor.a > 0.01f)
                    {
                        iconColor.a = Mathf.SmoothDamp(iconColor.a, 0, ref currentVelocity, choiceFadeTime);
                        choiceIconSprite.color = iconColor;
                        choiceIconSprite.MarkAsChanged();
                        yield return null;
                    }

                    iconColor.a = 0;
                    choiceIconSprite.color = iconColor;
                    choiceIconSprite.MarkAsChanged();
                    choiceIconSprite.gameObject.SetActive(false);
                    yield return null;
                }
            }

            // A null callback is allowed. It runs only after every fade above has completed.
            if (onEndDelegate != null)
                onEndDelegate.Invoke();

            yield return null;
		}
		#endregion
	}
