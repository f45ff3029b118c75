/*
 * Serializable settings for one menu option: its atlas, sprite names for the normal, selected,
 * confirm and outcome states, a preferred position, and a selection color.
 */
using System;
using UnityEngine;

[Serializable]
public class CircularMenuOptionConfiguration
{
    /// <summary>
    /// None is 0, so an unset field means no preference; CircularMenuOption turns the other values
    /// into angles.
    /// </summary>
    public enum PreferredPosition
    {
        None = 0,
        Up,
        Left,
        Right,
        Down
    };

    public UIAtlas atlas;
    public string optionSprite;
    public string optionSpriteSelected;
    public string confirmSprite;
    public string confirmSpriteSelected;
    public string choiceMadeSpriteSuccess;
    public string choiceMadeSpriteFail;
    public PreferredPosition preferredPosition;
    public Color selectionColor = Color.white;
}
