/// <summary>
/// an enum listing the possible states of LWTacticalCooldown
/// @see LWTacticalCooldown
/// </summary>
public enum LWTacticalCooldownState
{
	COOLDOWN,
	PAUSED,
	FREEZED
}
