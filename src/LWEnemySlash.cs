/*
 * Flashes a slash seam across the player when this enemy's requested hit lands as damage.
 * ShowSlashOnDamage records a start point from the main weapon, or from the head when there is no
 * main weapon, and arms a flag. The enemy's damage event then takes the current point as the end
 * and flashes the offhand or main seam, depending on the player's attack technique. The flag is
 * cleared after every damage event, whether or not a seam was shown.
 */
using UnityEngine;

public class LWEnemySlash : MonoBehaviour
{
	private Transform weaponTransform;
	private SlashSeam slashSeamPrefab;
	private SlashSeam offhandSlashPrefab;
	private Vector3 slashStartPos;
	private bool slashRequested = false;
	
	private LWEnemy enemy;
	private LWPlayer player;
	
	public void Start()
	{
		Init();
	}
	
	public void Init()
	{
		enemy = gameObject.GetComponent<LWEnemy>();
		
		//Find the slash seam to instantiate:
		if(enemy.mainWeapon != null)
		{
			slashSeamPrefab = enemy.mainWeapon.GetComponent<LWEnemyWeapon>().slashSeam;
			weaponTransform = enemy.mainWeapon;
		}
		else
		{
			// With no main weapon, the seam comes from a weapon component on the enemy itself, and
			// weaponTransform stays null, so the head is used for both endpoints.
			slashSeamPrefab = gameObject.GetComponent<LWEnemyWeapon>().slashSeam;
		}
		
		//clone the prefab so each enemy can show the SlashSeam even if it shares a prefab with other enemies:
		slashSeamPrefab = GameObject.Instantiate(slashSeamPrefab) as SlashSeam;
		
		if(enemy.secondaryWeapon != null)
		{
			offhandSlashPrefab = enemy.secondaryWeapon.GetComponent<LWEnemyWeapon>().slashSeam;
			if(offhandSlashPrefab != null)
			{
				offhandSlashPrefab = GameObject.Instantiate(offhandSlashPrefab) as SlashSeam;
			}
		}
		
		slashRequested = false;
		player = LWArenaManager.combatManager.GetPlayer() as LWPlayer;
		
		enemy.OnDamagePlayer += OnLonewolfDamage;
	}
	
	public void ShowSlashOnDamage()
	{
		if(weaponTransform != null)
		{
			slashStartPos = weaponTransform.position;
		}
		else
		{
			slashStartPos = enemy.headTransform.position;
		}
		slashRequested = true;
	}
	
	void OnLonewolfDamage()
	{
		if(slashRequested==true && player.skirmishData.defenseData.responseType == AttackResponseType.DAMAGE)
		{
			//Get end point of SlashSeam: weapon position if null - head position
			Vector3 slashEndPos;
			if(weaponTransform != null)
			{
				slashEndPos = weaponTransform.position;
			}
			else
			{
				slashEndPos = enemy.headTransform.position;
			}
			
			if( player.skirmishData.attackData.attackTechnique.HasTag( LWItemTechniqueTags.Offhand_Attack ) )
			{
				offhandSlashPrefab.Flash(player.bodyTransform.position, slashStartPos, slashEndPos);
			}
			else
			{
				slashSeamPrefab.Flash(player.bodyTransform.position, slashStartPos, slashEndPos);
			}
		}
		slashRequested = false;
	}
}
