/*
 * Holds the player and enemy spawn points, estimates the centre of the fight, and moves each enemy
 * point to a fixed flat distance from the player.
 */
using UnityEngine;
using System.Collections.Generic;

public class LWCombatLineup : MonoBehaviour
{
	public Transform playerSpawnPoint;
	public List<LWEnemySpawnPoint> enemiesSpawnPoints;
	public float enemyDistance = 4.5f;
	
	public Vector3 ApproximateCenter()
	{
		// The player counts for half and the enemy average for the other half; a player at x=0 and
		// two enemies at x=4 give x=2.
		Vector3 center = playerSpawnPoint.position * 0.5f;
		foreach ( LWEnemySpawnPoint spawnPoint in enemiesSpawnPoints )
		{
			center += spawnPoint.transform.position * ( 0.5f / enemiesSpawnPoints.Count );
		}
		return center;
	}

	public void AdjustSpawnPointDistance()
	{
		Vector3 offset = Vector3.zero;
		for( int i = 0 ; i < enemiesSpawnPoints.Count ; ++i )
		{
			offset = enemiesSpawnPoints[i].transform.position - playerSpawnPoint.position;
			// Flattening the offset puts each enemy at the player's height.
			offset.y = 0f;
			offset.Normalize();
			enemiesSpawnPoints[i].transform.position = playerSpawnPoint.position + offset * enemyDistance;
		}
	}
}
