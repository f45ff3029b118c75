/// <summary>
/// a public enum defining the different types of LWAttack targets
/// @see LWAttack, LWTechnique
/// </summary>
public enum LWAttackTargetType
{
	TARGET,
	ALL,
	ALL_ALLIES,
	ALL_ENEMIES
}
