/*
 * Marks an enemy spawn location and holds the fighter placed there, cleared on destroy.
 */
using UnityEngine;

public class LWEnemySpawnPoint : MonoBehaviour
{

    [HideInInspector]
    public LWFighter enemy;

    void OnDestroy()
    {
        enemy = null;
    }

}
