/*
 * Plays the attached LWGfx while the arena player is idle or defending, and stops it, or
 * deactivates it if deactivate is set, when either state ends.
 */
using UnityEngine;

public class LoneWolfEnableOnIdleFx : MonoBehaviour
{
	LWPlayer playerOwner;
	private LWGfx gfx;
	public bool deactivate =false;
	
	void OnDestroy()
	{
		if(playerOwner != null)
		{
			playerOwner.OnIdleEnter -= Enable;
			playerOwner.OnIdleExit -= Disable;
			playerOwner.OnDefenseEnter -= Enable;
			playerOwner.OnDefenseExit -= Disable;
		}
		playerOwner = null;	
	}
	
	void Start()
	{
		gfx = GetComponent<LWGfx>();
		playerOwner = LWArenaManager.combatManager.GetPlayer() as LWPlayer;
		playerOwner.OnIdleEnter += Enable;
		playerOwner.OnIdleExit += Disable;
		playerOwner.OnDefenseEnter += Enable;
		playerOwner.OnDefenseExit += Disable;
		
		// The component starts disabled, so both handlers do nothing until something else enables
		// it.
		enabled = false;
	}
	
	void Enable()
	{
		if(enabled == true)
		{
			gfx.Execute();
		}
	}
	
	void Disable()
	{
		if(enabled == true)
		{
			if(deactivate)
			{
				gfx.DeactivateAll();
			}
			else
			{
				gfx.StopAll();
			}
		}

	}
}
