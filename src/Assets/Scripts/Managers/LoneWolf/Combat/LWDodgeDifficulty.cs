/// <summary>
/// an enum defining different types of dodge interactions
/// @see LWDodgeChallenge
/// </summary>
public enum LWDodgeDifficulty
{
	IMPOSSIBLE,
	EASY,
	MEDIUM,
	DIFFICULT
}
