/// <summary>
/// Event callback that receives a single LWFighter enemy.
/// </summary>
public delegate void EnemyEvent(LWFighter enemy);
