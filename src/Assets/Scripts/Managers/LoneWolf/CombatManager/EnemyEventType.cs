/// <summary>
/// Enemy event kinds: DEATH is 0 and SPAWN is 1.
/// </summary>
public enum EnemyEventType
{
	DEATH,
	SPAWN
}
