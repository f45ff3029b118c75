/*
 * A selectable option in a circular menu. A click plays a sound, reports the option to the menu
 * root, then calls the optional OnSelect delegate. OnActivate swaps the icon between the selected
 * and unselected sprite names given to SetSprites, and leaves the icon alone when the matching
 * name is empty. The preferred position becomes an angle in degrees.
 */
using UnityEngine;

public class CircularMenuOption : MonoBehaviour
{
    public UISprite icon;
    private string unselectedSprite;
    private string selectedSprite;

    private CircularMenuRoot _menuRoot;
    public StorySchema.IconKey _optionType;
    private CircularMenuOptionSelected _onSelectDelegate;
    private CircularMenuOptionConfiguration.PreferredPosition _preferredPosition;

    public CircularMenuRoot MenuRoot
    {
        set { _menuRoot = value; }
    }
    public StorySchema.IconKey OptionType
    {
        get { return _optionType; }
        set { _optionType = value; }
    }
    public CircularMenuOptionSelected OnSelect
    {
        get { return _onSelectDelegate; }
        set { _onSelectDelegate = value; }
    }
    public CircularMenuOptionConfiguration.PreferredPosition PreferredPosition
    {
        get { return _preferredPosition; }
        set { _preferredPosition = value; }
    }

    /// <summary>
    /// Up gives 90, Left 180 and Down 270; Right and None both give 0.
    /// </summary>
    public float GetPreferredAngle(){
        switch(_preferredPosition){
	 	case CircularMenuOptionConfiguration.PreferredPosition.Down:
	 	    return 270.0f;
	 	case CircularMenuOptionConfiguration.PreferredPosition.Left:
	 	    return 180.0f;
	 	case CircularMenuOptionConfiguration.PreferredPosition.Up:
	 	    return 90.0f;
	 	default:
            break;
	 }
	 return 0.0f;
    }

    /// <summary>
    /// The checkmark is hidden by setting its alpha to 0 rather than deactivating it; the option
    /// needs a child named "Checkmark".
    /// </summary>
    public void ForceDeselect()
    {
        // hide the checkmark
        UISprite checkmark = transform.FindChild("Checkmark").GetComponent<UISprite>();
        Color iconAlpha = checkmark.color;
        iconAlpha.a = 0.0f;
        checkmark.color = iconAlpha;
        checkmark.MarkAsChanged();
    }

    private void OnClick()
    {
        AudioManager.instance.PlaySound("sfx_multi_switch");
        _menuRoot.OptionSelected(_optionType);
        if (OnSelect != null)
        {
            OnSelect(_optionType);
        }
    }

    /// <summary>
    /// True shows the selected sprite and false the unselected one; MakePixelPerfect resizes the
    /// widget to fit the new sprite.
    /// </summary>
    void OnActivate(bool active)
    {
        if (active)
        {
            if (!string.IsNullOrEmpty(selectedSprite))
            {
                icon.spriteName = selectedSprite;
                icon.MakePixelPerfect();
                icon.MarkAsChanged();
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(unselectedSprite))
            {
                icon.spriteName = unselectedSprite;
                icon.MakePixelPerfect();
                icon.MarkAsChanged();
            }
        }
    }

    public void SetSprites(string optionSprite, string optionSpriteSelected)
    {
        unselectedSprite = optionSprite;
        selectedSprite = optionSpriteSelected;
    }

    /// <summary>
    /// The icon keeps its current alpha: passing opaque red to an icon at alpha 0.5 gives red at
    /// alpha 0.5.
    /// </summary>
    public void SetSpriteColorNoAlpha(Color colorToSet)
    {
        colorToSet.a = icon.color.a;
        icon.color = colorToSet;
    }
}
