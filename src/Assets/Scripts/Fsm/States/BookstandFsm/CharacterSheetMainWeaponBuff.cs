/*
 * Drives a character-sheet button that shows the buff technique of the player's main weapon. On
 * enable, it reads the current player state, loads the buff prototype chosen by the weapon's tags,
 * and picks either the plain icon or the "_locked" icon depending on whether the weapon is
 * upgraded. Presses swap the background sprite, and clicks call OnClickDelegate, which
 * CharacterSheetPage assigns.
 */
using UnityEngine;

/// <summary>
/// This button representes a buff to be loaded.
/// </summary>
public class CharacterSheetMainWeaponBuff : MonoBehaviour {

    public UISprite         background;
    public UIAtlas          backgroundAtlas;
    public string           pressedBkgSprite;
    public string           unpressedBkgSprite;
    public UISprite         icon;

    /// <summary>
    /// Cached in OnEnable; IsUnlocked and GetBuffTechnique read through it, so they depend on
    /// OnEnable having run.
    /// </summary>
    PlayerState             playerState;
    /// <summary>
    /// When null, clicks do nothing.
    /// </summary>
    System.Action           onClickDelegate;

    /// <summary>
    /// Action to perform after the button is clicked.
    /// </summary>
    public System.Action OnClickDelegate { get { return onClickDelegate; } set { onClickDelegate = value; } }

    #region Unity events.

    void OnEnable()
    {
        playerState = LWApplication.GetInstance().CurrentPlayerState;
        SetAppearance();
    }

    void OnPress(bool pressed)
    {
        // Update button's background.
        background.spriteName = (pressed ? pressedBkgSprite : unpressedBkgSprite);
        // Resizes the sprite to fit the newly assigned image.
        background.MakePixelPerfect();
    }

    void OnClick()
    {
        // Call action delegate.
        if( onClickDelegate != null ) {
            onClickDelegate();
        }
    }

    #endregion

    #region Utilities

    private bool IsUnlocked()
    {
        return playerState.Upgraded(playerState.Equipment.MainWeapon);
    }

    private LWItemTechniquePrototype GetBuffTechnique()
    {
        // Tags are tested in the order Axe, Mace, Sword, and the first match wins; an Axe weapon
        // yields "Combat/ItemTechniques/Axe/Buff". If no tag matches, the name stays empty.
        // CharacterSheetPage.OnMainWeaponBuffClicked repeats this rule.
        string techniqueName = string.Empty;
        if (playerState.Equipment.MainWeapon.HasTag(ItemTag.Axe)) {
            techniqueName = "Axe";
        } else if (playerState.Equipment.MainWeapon.HasTag(ItemTag.Mace)) {
            techniqueName = "Mace";
        } else if (playerState.Equipment.MainWeapon.HasTag(ItemTag.Sword)) {
            techniqueName = "Sword";
        }

        string buffTechnique = string.Format("Combat/ItemTechniques/{0}/Buff", techniqueName);
        // The as-cast yields null if the asset is missing or is of another type.
        return Resources.Load(buffTechnique, typeof(LWItemTechniquePrototype)) as LWItemTechniquePrototype;
    }

    /// <summary>
    /// Setup the button's visible appearance.
    /// </summary>
    private void SetAppearance()
    {
        background.atlas = backgroundAtlas;
        background.spriteName = unpressedBkgSprite;

        LWItemTechniquePrototype technique = GetBuffTechnique();
        string iconSprite;
        // An upgraded main weapon shows the plain icon; otherwise the same name with "_locked"
        // appended is used from the technique's book atlas.
        if (IsUnlocked()) {
            iconSprite = technique.iconName;
        } else {
            iconSprite = string.Format("{0}_locked", technique.iconName);
        }
        icon.atlas = technique.IconAtlasBook;
        icon.spriteName = iconSprite;
        icon.MakePixelPerfect();
        
        background.MakePixelPerfect();
    }

    #endregion
    
}
