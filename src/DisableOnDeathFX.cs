/*
 * Collects the particle systems on this object and its children, finds the nearest ancestor enemy,
 * and stops those systems when that enemy dies.
 */
using UnityEngine;
using System.Collections.Generic;

public class DisableOnDeathFX : MonoBehaviour {
	
	#region members
	LWEnemy enemyOwner;
	
	List<ParticleSystem> particleSystems;
	
	#endregion
	
	void Start () {
	
		particleSystems = new List<ParticleSystem>();
		
		particleSystems.AddRange(GetComponents<ParticleSystem>());
		particleSystems.AddRange(GetComponentsInChildren<ParticleSystem>());
		
		enemyOwner = ExtensionMethods.GetComponentInAncestors<LWEnemy>(gameObject);
		
		LWEnemy.OnEnemyDeathEvent += DisableOnDeath;
	}

	void DisableOnDeath(LWFighter enemy, bool isFinishingDeath) {
	
		// The static event fires for any fighter's death, but only the owner's death stops the
		// particles. The handler then unsubscribes, so it acts at most once.
		if (enemy == enemyOwner) {
			
			foreach(ParticleSystem particle in particleSystems){
				particle.Stop();
			}

			LWEnemy.OnEnemyDeathEvent -= DisableOnDeath;
		}
	}

	void OnDestory() {

		enemyOwner = null;
	}
}
