/*
 * Ties the acid-tears particle system to the enemy whose main weapon is this object's parent. The
 * effect plays while that enemy's idle animation runs and stops when it ends, and every child
 * particle system is stopped once that enemy dies.
 */
using UnityEngine;

public class AcidTearsFx : MonoBehaviour {

	#region members
	LWEnemy enemyOwner;
	#endregion

	#region unity hooks
	void OnDestroy()
	{
		this.enemyOwner = null;
		LWEnemy.OnEnemyDeathEvent -= this.DisablePoisonFx;
	}

	void Start()
	{
		LWEnemy[] enemies = FindObjectsOfType<LWEnemy>(); 

		foreach(LWEnemy enemy in enemies) {
		
			// The owner is found only by matching the weapon against this object's parent
			// transform; if no enemy matches, no handlers are attached and nothing ever plays.
			if (enemy.mainWeapon == this.transform.parent )	{
			
				this.enemyOwner = enemy;

				this.enemyOwner.OnIdleAnimationStart+= EnableAcidTears;
				this.enemyOwner.OnIdleAnimationEnd+= DisableAcidTears;

				LWEnemy.OnEnemyDeathEvent += this.DisablePoisonFx;				
			}
		}
	}
	#endregion
	
	#region public interface
	void DisableAcidTears()
	{
		this.acidTears.Stop();
	}

	void EnableAcidTears()
	{
		this.acidTears.Play();
	}


	#endregion
	
	#region private implementation
	void DisablePoisonFx(LWFighter enemy, bool isFinishingDeath)
	{
		// The death event is static and fires for every fighter, so only the owner's death stops
		// the effects and detaches all three handlers.
		if (enemy == this.enemyOwner) {
		
			ParticleSystem[] particleSystems = this.GetComponentsInChildren<ParticleSystem>();

			foreach(ParticleSystem particleSystem in particleSystems){ 
			
				particleSystem.Stop();
			}
			
			this.enemyOwner.OnIdleAnimationStart-= EnableAcidTears;
			this.enemyOwner.OnIdleAnimationEnd-= DisableAcidTears;

			LWEnemy.OnEnemyDeathEvent -= this.DisablePoisonFx;
		}
	}
	#endregion
	
	#region properties
	public ParticleSystem acidTears; 	
	#endregion
}
