/*
 * Draws one equipped-weapon button on the character sheet and passes the chosen weapon to a click
 * listener. The enum value selects the main, secondary or ranged weapon from the equipment cached
 * in OnEnable. Awake reads the scale factors first. OnEnable then stores the weapon's normal and
 * pressed icon atlases and sprite names, which OnPress switches between while the button is held.
 */
using System;
using UnityEngine;

public class CharacterSheetWeaponButton : MonoBehaviour
{
	public CharacterSheetWeaponButton.WeaponType weaponType;
	public UISprite filler;
	public UIAtlas fillerAtlas;
	public string normalFillerSprite;
	public string pressedFillerSprite;
	public UISprite highlight;
	public UISprite icon;
	private LWEquipment equipment;
	private Action<LWWeapon> onClickDelegate;
	/// <summary>
	/// Filled in by SetButtonAppearance from the current weapon. OnPress reads these instead of
	/// querying the weapon again.
	/// </summary>
	private UIAtlas normalIconAtlas;
	private UIAtlas pressedIconAtlas;
	private string normalIconSprite;
	private string pressedIconSprite;
	private float fillerScaleFactor;
	private float iconScaleFactor;

	public Action<LWWeapon> OnClickDelegate
	{
		get
		{
			return this.onClickDelegate;
		}
		set
		{
			this.onClickDelegate = value;
		}
	}

	private void Awake()
	{
		Registry settings = LWApplication.GetInstance().Settings;
		this.fillerScaleFactor = settings.GetFloat("Book/CharacterSheet/WeaponButton/FillerScaleFactor", 0f);
		this.iconScaleFactor = settings.GetFloat("Book/CharacterSheet/WeaponButton/IconScaleFactor", 0f);
	}

	private void OnEnable()
	{
		this.equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		this.SetButtonAppearance();
	}

	private void OnPress(bool pressed)
	{
		// A disabled component ignores presses, so its visuals stay as they were last drawn.
		if (!base.enabled)
		{
			return;
		}
		this.filler.spriteName = ((!pressed) ? this.normalFillerSprite : this.pressedFillerSprite);
		this.filler.MakePixelPerfect();
		// MakePixelPerfect resets the size first, so each press applies the scale factor once
		// instead of compounding it.
		this.filler.transform.localScale *= this.fillerScaleFactor;
		this.icon.spriteName = ((!pressed) ? this.normalIconSprite : this.pressedIconSprite);
		// Pressed and normal icons share a sprite name and differ only by atlas, so only the atlas
		// swap changes the picture.
		this.icon.atlas = ((!pressed) ? this.normalIconAtlas : this.pressedIconAtlas);
		this.icon.MakePixelPerfect();
		this.icon.transform.localScale *= this.iconScaleFactor;
		float a = (!pressed) ? 0f : 1f;
		this.highlight.color = new Color(this.highlight.color.r, this.highlight.color.g, this.highlight.color.b, a);
	}

	private void OnClick()
	{
		if (this.onClickDelegate != null)
		{
			this.onClickDelegate(this.GetWeapon());
		}
	}

	private void SetButtonAppearance()
	{
		LWWeapon weapon = this.GetWeapon();
		this.normalIconAtlas = weapon.IconAtlas;
		this.pressedIconAtlas = weapon.IconAtlasPressed;
		this.normalIconSprite = weapon.IconName;
		// Same name as the normal sprite. The pressed look comes from IconAtlasPressed.
		this.pressedIconSprite = weapon.IconName;
		this.icon.atlas = weapon.IconAtlas;
		this.icon.spriteName = this.normalIconSprite;
		this.icon.MakePixelPerfect();
		this.icon.transform.localScale *= this.iconScaleFactor;
		this.filler.atlas = this.fillerAtlas;
		this.filler.spriteName = this.normalFillerSprite;
		this.filler.MakePixelPerfect();
		this.filler.transform.localScale *= this.fillerScaleFactor;
		this.highlight.color = new Color(this.highlight.color.r, this.highlight.color.g, this.highlight.color.b, 0f);
		this.highlight.MakePixelPerfect();
		this.highlight.transform.localScale *= this.fillerScaleFactor;
	}

	/// <summary>
	/// Reads from equipment cached in OnEnable, so calling it before the first enable has no
	/// equipment to read.
	/// </summary>
	public LWWeapon GetWeapon()
	{
		switch (this.weaponType)
		{
		case CharacterSheetWeaponButton.WeaponType.MainWeapon:
			return this.equipment.MainWeapon;
		case CharacterSheetWeaponButton.WeaponType.SecondaryWeapon:
			return this.equipment.SecondaryWeapon;
		case CharacterSheetWeaponButton.WeaponType.RangedWeapon:
			return this.equipment.RangedWeapon;
		default:
			throw new Exception(string.Format("Unsuported weapon type: {0}", this.weaponType.ToString()));
		}
	}

	public enum WeaponType
	{
		MainWeapon,
		SecondaryWeapon,
		RangedWeapon
	}
}
