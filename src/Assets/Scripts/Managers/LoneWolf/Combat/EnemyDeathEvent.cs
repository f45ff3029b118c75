/// <summary>
/// Event callback for an enemy's death, with a flag for a finishing death.
/// </summary>
public delegate void EnemyDeathEvent(LWFighter enemy, bool finishingDeath);
