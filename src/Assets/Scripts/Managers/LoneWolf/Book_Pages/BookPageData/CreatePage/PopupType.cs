/// <summary>
/// an enum specifying the different PopupTypes
/// @see PopupController 
/// </summary>
public enum PopupType
{
	/// <summary>
	/// No member has an explicit value, so declaration order sets each number: InfoPopup is 0,
	/// ConfirmPopup 1, and so on.
	/// </summary>
	InfoPopup,
	ConfirmPopup,
	ConfirmPopupMap,
	ConfirmPopupMapTwo,
	MeditatePopup,
	YesNoPopup,
	ItemInfoPopup,
	SimpleItemInfoPopup,
	HintsPopup,
	RestPopup,
	BuyItemPopup,
	SellItemPopup,
	BuyBackItemPopup,
	UpgradeRepairItemPopup,
	MiniBookshelfPopup,
	ItemTechniqueInfoPopup,
	KaiTechniqueInfoPopup,
	WeaponBuffInfoPopup,
	UpgradeAppPopup,
	FacebookPopup,
	ChangeDifficultyPopup,
	ChangeLanguagePopup,
	ChangeFontPopup,
	DebugSavegamesPopup,
	SommersackPopup,
	CloudPopup,
	CountdownPopup,
	StatsInfoPopup,
	/// <summary>
	/// The trailing comma after the last member is legal C# and adds no member.
	/// </summary>
	OptionsControlsPopup,
}
