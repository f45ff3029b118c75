using System;
using UnityEngine;

/// <summary>
/// Button of the combat GUI. It calls onClickMethod when it is clicked while enabled.
/// It can be enabled (normal or warning), disabled, shown and hidden.
/// </summary>
public class LWGameButton : MonoBehaviour
{
    public UISprite buttonIcon;

    [HideInInspector]
    public bool buttonEnabled;

    public Action<LWGameButton> onClickMethod;

    private GameObject glow;

    protected void Awake()
    {
        buttonEnabled = true;

        Transform glowTransform = transform.FindChild("Glow");
        if (glowTransform != null)
        {
            glow = glowTransform.gameObject;
        }
    }

    public virtual void SetIcon(string iconSpriteName, UIAtlas atlas)
    {
        if (buttonIcon.spriteName == iconSpriteName && buttonIcon.atlas == atlas)
        {
            return;
        }
        buttonIcon.atlas = atlas;
        buttonIcon.spriteName = iconSpriteName;
        buttonIcon.MakePixelPerfect();
        buttonIcon.MarkAsChanged();
    }

    public void SetIconColor(Color color)
    {
        buttonIcon.color = color;
    }

    /// <summary>
    /// Enables the button. A warning button can be pressed but shows no glow.
    /// </summary>
    public virtual void Enable(bool isWarning)
    {
        buttonEnabled = true;
        if (glow != null)
        {
            glow.SetActive(!isWarning);
        }
    }

    public virtual void Disable()
    {
        buttonEnabled = false;
        if (glow != null)
        {
            glow.SetActive(false);
        }
    }

    /// <summary>
    /// Makes the button visible and touchable.
    /// </summary>
    public void Show()
    {
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
        {
            widget.enabled = true;
        }
        if (collider != null)
        {
            collider.enabled = true;
        }
    }

    /// <summary>
    /// Makes the button invisible and not touchable.
    /// </summary>
    public void Hide()
    {
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
        {
            widget.enabled = false;
        }
        if (collider != null)
        {
            collider.enabled = false;
        }
    }

    protected virtual void OnClick()
    {
        if (buttonEnabled && onClickMethod != null)
        {
            onClickMethod(this);
        }
    }

    /// <summary>
    /// In Hard difficulty the combat buttons only work while the combat is unlocked.
    /// </summary>
    protected bool DifficultyBaseCondition()
    {
        GameState.DifficultyLevel difficulty = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;
        return difficulty != GameState.DifficultyLevel.Hard || LWArenaManager.combatManager.IsCombatUnlocked();
    }
}
