/// <summary>
/// Seven kinds of page button, from story branches and combat to the map.
/// </summary>
public enum ButtonTypeEnum
{
	BranchButton,
	CombatButton,
	LootButton,
	LockpickingButton,
	ShantiCubeButton,
	StoryEndButton,
	MapButton
}
