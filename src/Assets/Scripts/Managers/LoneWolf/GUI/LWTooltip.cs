/// <summary>
/// an enum defining the possible alignments of an LWTooltip
/// </summary>
public enum LWTooltipAlignment
{
	TopLeft,
	TopRight,
	BottomRight,
	BottomLeft
}
