/*
 * Drives one choice icon in the character creation confirmation tree, using NGUI press and click
 * messages. While the button is pressed, it swaps the filler to the pressed sprite and shows the
 * highlight. On click, it reports its choiceIndex to the delegate.
 */
using UnityEngine;

public class CharacterCreationConfirmChoiceButton : MonoBehaviour 
{
    /// <summary>
    /// Position of this button's choice in the list given to the confirmation page; it is also the
    /// value sent on click.
    /// </summary>
    public int choiceIndex;
    public UISprite filler;
    public UIAtlas fillerAtlas;
    public string normalFillerSprite;
    public string pressedFillerSprite;
    public UISprite highlight;
    public UISprite icon;

    private System.Action<int> onClickDelegate;

    public System.Action<int> OnClickDelegate
    {
        get { return onClickDelegate; }
        set { onClickDelegate = value; }
    }

    private void Awake()
    {
    }

    private void OnEnable()
    {
        // On every enable, the normal filler sprite is restored and the highlight is made fully
        // transparent, so a re-enabled button never keeps its pressed look.
        filler.atlas = fillerAtlas;
        filler.spriteName = normalFillerSprite;
        filler.MakePixelPerfect();
        highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, 0.0f);
    }

    private void OnPress(bool pressed)
    {
        // Press visuals are ignored while this component is disabled.
        if ( enabled )
        {
            filler.spriteName = pressed ? pressedFillerSprite : normalFillerSprite;
            filler.MakePixelPerfect();
            // Highlight alpha is 1 while pressed and 0 when released; the RGB values are kept.
            float desiredColor = pressed ? 1.0f : 0.0f;
            highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, desiredColor);
        }
    }
    
    private void OnClick()
    {
        // With no delegate assigned, a click does nothing.
        if ( onClickDelegate != null )
        {
            onClickDelegate(choiceIndex);
        }
    }
}
