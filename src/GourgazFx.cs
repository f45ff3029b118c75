/*
 * Ties an enemy's effects to its state: saliva runs while the enemy is idle, and the handlers
 * below place and activate the claw and tail-impact effects.
 */
using UnityEngine;

public class GourgazFx : MonoBehaviour
{
	private LWEnemy enemy;
	
	void Awake()
	{
		enemy = GetComponent<LWEnemy>();
		enemy.OnIdleEnter += ActivateSaliva;
		enemy.OnIdleExit += DeactivateSaliva;
	}

	private void ActivateClawFx(int clawDir)
	{
		SkirmishData skirmishData = enemy.Target.skirmishData;	
		// The claw effect appears only when the target's defense resulted in damage, and it is
		// oriented by clawDir.
		if (skirmishData.defenseData.responseType == AttackResponseType.DAMAGE)
		{
			enemy.GetGfx("Claw_FX").GetComponent<ClawFx>().Show(clawDir);
			enemy.ActivateGfx("Claw_FX");
		}
	}
	
	private void ActivateTailImpactFx(string gfxId)
	{
		LWGfx tailImpactGfx = enemy.GetGfx(gfxId);
		// The effect is moved to the tail bone locator before activation so that it appears there.
		tailImpactGfx.transform.position = enemy.GetGfxLocator("Gourgaz_SKELE_tail_6_CT").position;
		enemy.ActivateGfx(gfxId);
	}
	
	private void ActivateSaliva()
	{
		enemy.ActivateGfx("Gourgaz_Saliva_Fx");
	}
	
	private void DeactivateSaliva()
	{
		enemy.DeactivateAllGfx("Gourgaz_Saliva_Fx");
	}
	
	void OnDestroy()
	{
		enemy.OnIdleEnter -= ActivateSaliva;
		enemy.OnIdleExit -= DeactivateSaliva;
		enemy = null;
	}

}
