/// <summary>
/// Tooltip kinds; SimpleTooltip is the only member, valued 0.
/// </summary>
public enum LWTooltipType
{
	SimpleTooltip
}
