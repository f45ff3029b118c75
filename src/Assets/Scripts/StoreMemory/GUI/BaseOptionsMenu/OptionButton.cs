using System;
using UnityEngine;

/// <summary>
/// A component representing a toggle button with different states.
/// It has normal, selected, and pressed sub-icons, that switch the visual state of the button.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class OptionButton : MonoBehaviour
{
    public GameObject groupParent;
    // The following arrays are of the same size and give information about the sub-icons
    public UISprite[] icon;
    public UIAtlas[] iconAtlas;
    public string[] normalSprite;
    public string[] selectedSprite;
    public string[] pressedSprite;
    public Color[] normalColor;
    public Color[] selectedColor;
    public Color[] pressedColor;
    public ButtonAudio buttonAudio;
    public bool enableHover;
    public bool toggleHoverOnClick;
    public bool hoverOnSelected;

    public enum ButtonAudio
    {
        Paper,
        MetalSelect,
        MetalSwitch,
        None
    }

    private enum ButtonState
    {
        Unknown,
        Normal,
        Pressed,
        Selected
    };
    private ButtonState state;
    private ButtonState previousState;
    
    // Input delegates
    private Action<GameObject> onClickDelegate;
    public Action<GameObject> OnClickDelegate
    {
        get { return onClickDelegate; }
        set { onClickDelegate = value; }
    }
    
    private Action<GameObject> onClickSelectedDelegate;
    public Action<GameObject> OnClickSelectedDelegate
    {
        get { return onClickSelectedDelegate; }
        set { onClickSelectedDelegate = value; }
    }
    
    private Action<GameObject> onDoubleClickDelegate;
    public Action<GameObject> OnDoubleClickDelegate
    {
        get { return onDoubleClickDelegate; }
        set { onDoubleClickDelegate = value; }
    }

    public bool IsSelected()
    {
        return state == ButtonState.Selected;
    }

    // Sets the selected state of the button without invoking the action callbacks
    // or the daughter button states
    public void ForceSelected(bool selected)
    {
        if (selected && state != ButtonState.Selected)
        {
            SetSelected();
        }
        else if (!selected && state == ButtonState.Selected)
        {
            state = ButtonState.Normal;
            UpdateButtonAppearance();
        }
    }

    void Awake()
    {
        if (state == ButtonState.Unknown)
        {
            state = ButtonState.Normal;
        }

        UpdateButtonAppearance();
    }
    
    /// <summary>
    /// Updates the appearance of the sub-icons based on the button state.
    /// </summary>
    private void UpdateButtonAppearance()
    {
        switch (state)
	    {
	        case ButtonState.Normal:
    	        for (var i = 0; i < icon.Length; ++i)
                {
                    icon[i].atlas = iconAtlas[i];
                    icon[i].spriteName = normalSprite[i];
                    icon[i].color = normalColor[i];
                    icon[i].MakePixelPerfect();
                    icon[i].MarkAsChanged();
                }
	            break;
            case ButtonState.Pressed:
                for (var i = 0; i < icon.Length; ++i)
                {
                    icon[i].atlas = iconAtlas[i];
                    icon[i].spriteName = pressedSprite[i];
                    icon[i].color = pressedColor[i];
                    icon[i].MakePixelPerfect();
                    icon[i].MarkAsChanged();
                }
	            break;
            case ButtonState.Selected:
                for (var i = 0; i < icon.Length; ++i)
                {
                    icon[i].atlas = iconAtlas[i];
                    icon[i].spriteName = selectedSprite[i];
                    icon[i].color = selectedColor[i];
                    icon[i].MakePixelPerfect();
                    icon[i].MarkAsChanged();
                }
	            break;
	        default:
	            throw new Exception(string.Format("Unknown state: {0}", state.ToString()));
	    }
    }

    /// <summary>
    /// Callback in case of press events by the NGUI library
    /// </summary>
    /// <param name="isDown"></param>
    private void OnPress(bool isDown)
    {
        if (isDown)
        {
            if (state != ButtonState.Pressed)
            {
                previousState = state;
                state = ButtonState.Pressed;
                UpdateButtonAppearance();
            }
        }
        else
        {
            if (state == ButtonState.Pressed)
            {
                state = previousState;
                UpdateButtonAppearance();
            }
        }
    }

    /// <summary>
    /// Callback in case of click events by the NGUI library.
    /// It also invokes any callback action defined by the outside world.
    /// </summary>
    private void OnClick()
    {
        if (state == ButtonState.Selected)
        {
            if (onClickSelectedDelegate != null)
            {
                onClickSelectedDelegate(gameObject);
            }
            if (hoverOnSelected)
            {
                switch (buttonAudio)
                {
                    case ButtonAudio.Paper:
                        AudioManager.instance.PlaySound("sfx_paper_switch");
                        break;
                    case ButtonAudio.MetalSelect:
                        AudioManager.instance.PlaySound("sfx_button_select");
                        break;
                    case ButtonAudio.MetalSwitch:
                        AudioManager.instance.PlaySound("sfx_button_switch");
                        break;
                    case ButtonAudio.None:
                    default:
                        break;
                }
            }
        }
        else
        {
            switch (buttonAudio)
            {
                case ButtonAudio.Paper:
                    AudioManager.instance.PlaySound("sfx_paper_switch");
                    break;
                case ButtonAudio.MetalSelect:
                    AudioManager.instance.PlaySound("sfx_button_select");
                    break;
                case ButtonAudio.MetalSwitch:
                    AudioManager.instance.PlaySound("sfx_button_switch");
                    break;
                case ButtonAudio.None:
                default:
                    break;
            }
            SetSelected();
        }
    }
    
    private void OnDoubleClick()
    {
        if (onDoubleClickDelegate != null)
        {
            onDoubleClickDelegate(gameObject);
        }
    }

    /// <summary>
    /// Sets the button in the selected state and makes sure ohter buttons in the same group are deselected.
    /// </summary>
    private void SetSelected()
    {
        state = ButtonState.Selected;
        UpdateButtonAppearance();

        OptionButton[] buttons = groupParent.GetComponentsInChildren<OptionButton>();
        foreach (var b in buttons)
        {
            if (b != this)
            {
                b.ForceSelected(false);
            }
        }

        if (onClickDelegate != null)
        {
            onClickDelegate(gameObject);
        }
    }
}
