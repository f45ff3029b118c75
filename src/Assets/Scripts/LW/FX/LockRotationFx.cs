/*
 * Holds this object's rotation relative to the world, the arena's combat locator or the owning
 * fighter, reapplying its starting local rotation on top each LateUpdate.
 */
using UnityEngine;

public class LockRotationFx : MonoBehaviour 
{
	public ParentType parentType = ParentType.ARENA;
	
	Quaternion initialRotation;
	Transform parentTransform;
	
	void Awake()
	{
	}
	
	void Start()
	{
		// The owning fighter is looked up as an LWPlayer ancestor first, then as an LWEnemy.
		LWFighter fighter = gameObject.GetComponentInAncestors< LWPlayer >();
		
		if (fighter == null)
		{
			fighter = gameObject.GetComponentInAncestors< LWEnemy >();
		}
		
		parentTransform = fighter.transform;
		initialRotation = transform.localRotation;
	}
	
	void LateUpdate()
	{
		switch(parentType)
		{
		case ParentType.WORLD:
			transform.rotation = Quaternion.identity * initialRotation;
			break;
		case ParentType.ARENA:
			transform.rotation = LWArenaManager.combatManager.CombatLocator.rotation * initialRotation;
			break;
		case ParentType.FIGHTER:
			transform.rotation = parentTransform.rotation * initialRotation; 
			break;
		}
	}
}
