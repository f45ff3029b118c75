/*
 * Plain data holders internal to the assembly: a per-type counter that starts at zero, a prefab
 * paired with its id string, and an enemy prototype queued with its wave index and
 * positionIndependent flag.
 */
using UnityEngine;

internal class EnemyCounter
{
    public EnemyType enemyType;
    public int counter;

    public EnemyCounter(EnemyType type)
    {
        enemyType = type;
        counter = 0;
    }
}

internal class EnemyPrefab
{
    public string prefabId;
    public GameObject prefab;

    public EnemyPrefab(string prefabId, GameObject prefab)
    {
        this.prefabId = prefabId;
        this.prefab = prefab;
    }
}

internal class QueuedEnemy
{
    public EnemyStatePrototype enemy;
    public int waveIndex;
    public bool positionIndependent;

    public QueuedEnemy(EnemyStatePrototype enemy, int waveIndex, bool positionIndependent)
    {
        this.enemy = enemy;
        this.waveIndex = waveIndex;
        this.positionIndependent = positionIndependent;
    }
}
