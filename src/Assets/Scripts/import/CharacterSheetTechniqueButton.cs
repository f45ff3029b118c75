/*
 * Draws one technique slot on the character sheet and reports clicks on it. The enum value picks a
 * technique, either by index into the list for the equipped main, off-hand, ranged or Sword of the
 * Sun weapon, or from the Kai list. Awake reads the scale factors and OnEnable caches the player
 * state and equipment before drawing the button. Unlocked slots show the technique icon and a
 * filler that swaps sprites while pressed. Locked slots show the configured lock icon, hide the
 * filler and ignore presses and clicks.
 */
using System;
using UnityEngine;

public class CharacterSheetTechniqueButton : MonoBehaviour
{
	public CharacterSheetTechniqueButton.TechniqueType techniqueType;
	public UISprite filler;
	public UIAtlas fillerAtlas;
	public string normalFillerSprite;
	public string pressedFillerSprite;
	public UISprite highlight;
	public UISprite icon;
	public UIAtlas lockedIconAtlas;
	public string lockedIconSprite;
	/// <summary>
	/// Set in OnEnable and read by GetTechnique and IsUnlocked, so those public methods depend on
	/// the component having been enabled at least once.
	/// </summary>
	private PlayerState playerState;
	private LWEquipment equipment;
	private Action<LWItemTechnique> onClickDelegate;
	/// <summary>
	/// Read once in Awake. Each one is multiplied into a transform's localScale right after
	/// MakePixelPerfect resets that sprite to its native size.
	/// </summary>
	private float fillerScaleFactor;
	private float iconScaleFactor;
	private float lockedIconScaleFactor;

	public Action<LWItemTechnique> OnClickDelegate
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

	/// <summary>
	/// Virtual so that subclasses can change how the slot is drawn. It runs on every OnEnable, so
	/// the icon follows changes to equipment or unlocks made while the sheet was hidden.
	/// </summary>
	protected virtual void SetButtonAppearance()
	{
		LWItemTechnique technique = this.GetTechnique();
		if (this.IsUnlocked())
		{
			this.icon.atlas = technique.IconAtlasBook;
			// The unlocked icon always uses the pressed-variant name from the technique's book
			// atlas: an IconName of "x" gives the sprite "x_pressed".
			this.icon.spriteName = string.Format("{0}_pressed", technique.IconName);
			this.filler.gameObject.SetActive(value: true);
			this.filler.atlas = this.fillerAtlas;
			this.filler.spriteName = this.normalFillerSprite;
			// Forces the filler fully opaque, keeping its RGB tint, in case something earlier
			// changed its alpha.
			this.filler.color = new Color(this.filler.color.r, this.filler.color.g, this.filler.color.b, 1f);
			this.filler.MakePixelPerfect();
			this.filler.transform.localScale *= this.fillerScaleFactor;
		}
		else
		{
			this.icon.atlas = this.lockedIconAtlas;
			this.icon.spriteName = this.lockedIconSprite;
			// Hiding the filler also stops OnPress from being able to show a pressed state for a
			// locked slot, since OnPress checks the lock first.
			this.filler.gameObject.SetActive(value: false);
		}
		this.icon.MakePixelPerfect();
		// Locked and unlocked icons come from different atlases, so each gets its own scale
		// factor.
		this.icon.transform.localScale *= (!this.IsUnlocked()) ? this.lockedIconScaleFactor : this.iconScaleFactor;
		// The highlight starts transparent and only becomes visible while OnPress reports the
		// button as held.
		this.highlight.color = new Color(this.highlight.color.r, this.highlight.color.g, this.highlight.color.b, 0f);
		this.highlight.MakePixelPerfect();
		this.highlight.transform.localScale *= this.fillerScaleFactor;
	}

	protected void Awake()
	{
		Registry settings = LWApplication.GetInstance().Settings;
		// Each key is read with 0 as its second argument.
		this.fillerScaleFactor = settings.GetFloat("Book/CharacterSheet/TechniqueButton/FillerScaleFactor", 0f);
		this.iconScaleFactor = settings.GetFloat("Book/CharacterSheet/TechniqueButton/IconScaleFactor", 0f);
		// Kai icons get a further 1.3x on top of the configured factor, so a setting of 0.5
		// becomes 0.65. This happens in Awake and applies only to the normal icon, not the locked
		// one.
		if (this.techniqueType == CharacterSheetTechniqueButton.TechniqueType.Kai1 || this.techniqueType == CharacterSheetTechniqueButton.TechniqueType.Kai2 || this.techniqueType == CharacterSheetTechniqueButton.TechniqueType.Kai3 || this.techniqueType == CharacterSheetTechniqueButton.TechniqueType.Kai4)
		{
			this.iconScaleFactor *= 1.3f;
		}
		this.lockedIconScaleFactor = settings.GetFloat("Book/CharacterSheet/TechniqueButton/LockedIconScaleFactor", 0f);
	}

	protected void OnEnable()
	{
		// Fetched again on each enable rather than in Awake, so the button follows whichever
		// player state is current when the sheet opens.
		this.playerState = LWApplication.GetInstance().CurrentPlayerState;
		this.equipment = this.playerState.Equipment;
		this.SetButtonAppearance();
	}

	protected void OnPress(bool pressed)
	{
		if (this.IsUnlocked())
		{
			// Scaling again after MakePixelPerfect stops the factor from compounding across
			// repeated presses.
			this.filler.spriteName = ((!pressed) ? this.normalFillerSprite : this.pressedFillerSprite);
			this.filler.MakePixelPerfect();
			this.filler.transform.localScale *= this.fillerScaleFactor;
			// The highlight alpha follows the press state: 1 while held and 0 on release.
			float a = (!pressed) ? 0f : 1f;
			this.highlight.color = new Color(this.highlight.color.r, this.highlight.color.g, this.highlight.color.b, a);
		}
	}

	protected void OnClick()
	{
		// The delegate gets the technique object itself, so a listener does not need to know the
		// slot's enum value.
		if (this.IsUnlocked() && this.onClickDelegate != null)
		{
			this.onClickDelegate(this.GetTechnique());
		}
	}

	public LWItemTechnique GetTechnique()
	{
		// Slot numbers 1 to 3 map to list indexes 0 to 2, and Kai1 to Kai4 map to 0 to 3. Off-hand
		// slots use GetOffHandTechniques on the secondary weapon instead of GetTechniques.
		switch (this.techniqueType)
		{
		case CharacterSheetTechniqueButton.TechniqueType.Main1:
			return this.playerState.GetTechniques(this.equipment.MainWeapon)[0];
		case CharacterSheetTechniqueButton.TechniqueType.Main2:
			return this.playerState.GetTechniques(this.equipment.MainWeapon)[1];
		case CharacterSheetTechniqueButton.TechniqueType.Main3:
			return this.playerState.GetTechniques(this.equipment.MainWeapon)[2];
		case CharacterSheetTechniqueButton.TechniqueType.Offhand1:
			return this.playerState.GetOffHandTechniques(this.equipment.SecondaryWeapon)[0];
		case CharacterSheetTechniqueButton.TechniqueType.Offhand2:
			return this.playerState.GetOffHandTechniques(this.equipment.SecondaryWeapon)[1];
		case CharacterSheetTechniqueButton.TechniqueType.Offhand3:
			return this.playerState.GetOffHandTechniques(this.equipment.SecondaryWeapon)[2];
		case CharacterSheetTechniqueButton.TechniqueType.Ranged1:
			return this.playerState.GetTechniques(this.equipment.RangedWeapon)[0];
		case CharacterSheetTechniqueButton.TechniqueType.Ranged2:
			return this.playerState.GetTechniques(this.equipment.RangedWeapon)[1];
		case CharacterSheetTechniqueButton.TechniqueType.Ranged3:
			return this.playerState.GetTechniques(this.equipment.RangedWeapon)[2];
		case CharacterSheetTechniqueButton.TechniqueType.SwordOfTheSun1:
			return this.playerState.GetTechniques(this.equipment.SwordOfTheSun)[0];
		case CharacterSheetTechniqueButton.TechniqueType.SwordOfTheSun2:
			return this.playerState.GetTechniques(this.equipment.SwordOfTheSun)[1];
		case CharacterSheetTechniqueButton.TechniqueType.SwordOfTheSun3:
			return this.playerState.GetTechniques(this.equipment.SwordOfTheSun)[2];
		case CharacterSheetTechniqueButton.TechniqueType.Kai1:
			return this.playerState.KaiTechniques[0];
		case CharacterSheetTechniqueButton.TechniqueType.Kai2:
			return this.playerState.KaiTechniques[1];
		case CharacterSheetTechniqueButton.TechniqueType.Kai3:
			return this.playerState.KaiTechniques[2];
		case CharacterSheetTechniqueButton.TechniqueType.Kai4:
			return this.playerState.KaiTechniques[3];
		default:
			throw new Exception(string.Format("Unsuported technique type: {0}", this.techniqueType.ToString()));
		}
	}

	/// <summary>
	/// Slot n is unlocked when the weapon's unlocked count is greater than n-1. With a count of 2,
	/// Main1 and Main2 are unlocked and Main3 is locked.
	/// </summary>
	public bool IsUnlocked()
	{
		switch (this.techniqueType)
		{
		case CharacterSheetTechniqueButton.TechniqueType.Main1:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.MainWeapon) > 0;
		case CharacterSheetTechniqueButton.TechniqueType.Main2:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.MainWeapon) > 1;
		case CharacterSheetTechniqueButton.TechniqueType.Main3:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.MainWeapon) > 2;
		case CharacterSheetTechniqueButton.TechniqueType.Ranged1:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.RangedWeapon) > 0;
		case CharacterSheetTechniqueButton.TechniqueType.Ranged2:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.RangedWeapon) > 1;
		case CharacterSheetTechniqueButton.TechniqueType.Ranged3:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.RangedWeapon) > 2;
		case CharacterSheetTechniqueButton.TechniqueType.SwordOfTheSun1:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.SwordOfTheSun) > 0;
		case CharacterSheetTechniqueButton.TechniqueType.SwordOfTheSun2:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.SwordOfTheSun) > 1;
		case CharacterSheetTechniqueButton.TechniqueType.SwordOfTheSun3:
			return this.playerState.GetNumUnlockedTechniques(this.equipment.SwordOfTheSun) > 2;
		// Off-hand and Kai slots skip any count check and always report as unlocked.
		case CharacterSheetTechniqueButton.TechniqueType.Offhand1:
		case CharacterSheetTechniqueButton.TechniqueType.Offhand2:
		case CharacterSheetTechniqueButton.TechniqueType.Offhand3:
		case CharacterSheetTechniqueButton.TechniqueType.Kai1:
		case CharacterSheetTechniqueButton.TechniqueType.Kai2:
		case CharacterSheetTechniqueButton.TechniqueType.Kai3:
		case CharacterSheetTechniqueButton.TechniqueType.Kai4:
			return true;
		default:
			throw new Exception(string.Format("Unsuported technique type: {0}", this.techniqueType.ToString()));
		}
	}

	public enum TechniqueType
	{
		Main1,
		Main2,
		Main3,
		Offhand1,
		Offhand2,
		Offhand3,
		Ranged1,
		Ranged2,
		Ranged3,
		SwordOfTheSun1,
		SwordOfTheSun2,
		SwordOfTheSun3,
		Kai1,
		Kai2,
		Kai3,
		Kai4
	}
}
