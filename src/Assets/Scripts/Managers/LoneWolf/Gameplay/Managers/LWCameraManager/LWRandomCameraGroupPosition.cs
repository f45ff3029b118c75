/// <summary>
/// Camera group positions; NOT_POSITIONAL is the zero default, followed by LEFT, CENTER and RIGHT.
/// </summary>
public enum LWRandomCameraGroupPosition
{
	NOT_POSITIONAL,
	LEFT,
	CENTER,
	RIGHT
}
