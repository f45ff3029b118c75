using UnityEngine;

public class EnableOnIdleFx : MonoBehaviour {
	
	LWEnemy enemyOwner;
	LWGfx gfx;
	
	public bool deactivate = false;
	
	void OnDestroy () {
		this.enemyOwner = null;
	}
	
	void Start()
	{
		gfx = GetComponent<LWGfx>();
		
		// Requires an LWEnemy ancestor. Idle and defense both drive the same gfx.
		this.enemyOwner = ExtensionMethods.GetComponentInAncestors<LWEnemy>(gameObject);
		this.enemyOwner.OnIdleAnimationStart+= Enable;
		this.enemyOwner.OnIdleAnimationEnd+= Disable;
		this.enemyOwner.OnDefenseEnter += Enable;
		this.enemyOwner.OnDefenseExit += Disable;
	}

	void Enable()
	{
		// Disabling this component mutes the effect without unsubscribing.
		if (enabled) {
			gfx.Execute();
		}
	}
	
	void Disable()
	{
		if (enabled) {
			//when you deactivate, you don't get the onDestroy on your char
			if (deactivate) {
				gfx.DeactivateAll();
			} else {
				//when changing weapons, all fx are destroyed because the character is destroyed (bad)
				gfx.StopLooping();
			}
		}
	}
}
