/// <summary>
/// Two tactical states, COUNTDOWN (0) and COOLDOWN (1).
/// </summary>
public enum LWTacticalState
{
	COUNTDOWN,
	COOLDOWN
}
