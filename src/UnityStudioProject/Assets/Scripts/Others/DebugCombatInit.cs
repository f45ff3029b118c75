/*
 * Debug bootstrap for starting a scene straight into combat. When Awake finds no current game, it
 * creates one and configures combat. It then installs a copy of a combat session, taken from the
 * inspector or loaded from Resources under a name from settings, applies the session's modifiers
 * and fills every belt item to its maximum belt stack. The object destroys itself either way.
 */
using UnityEngine;

public class DebugCombatInit : MonoBehaviour
{
	public LWCombatSession combatSession;
	
	[HideInInspector]
	public GameState.CombatSessionInitiative initiative;
	
	void Awake()
	{
		AwakeCombatMode();
	}
	
	void AwakeCombatMode()
	{
		LWApplication app = LWApplication.GetInstance();
		if (app.CurrentGame == null)
		{
			app.CreateNewGame(-1);
			app.ConfigureCombat();
			
			LWCombatSession enemy = combatSession;
			
			if (enemy == null)
			{
				string enemyResourceName = app.Settings.GetString("Combat/Default/CombatSession", string.Empty);
				enemy = Resources.Load(string.Format("Combat/CombatSessions/{0}", enemyResourceName)) as LWCombatSession;
			}
			
			// A copy is used so that modifiers and combat changes do not alter the asset. The name
			// is taken from the asset because Unity appends "(Clone)" to the copy's name.
			app.CurrentGame.CurrentCombatSession = Object.Instantiate(enemy) as LWCombatSession;
			app.CurrentGame.CurrentCombatSessionName = enemy.name;
			app.CurrentGame.CurrentCombatSessionInitiative = initiative;
			
			app.CurrentGame.CurrentCombatSession.ApplyModifiers(app.CurrentGame);
			
			LWItemContainer belt = app.CurrentPlayerState.Equipment.Belt;
			foreach (LWItem item in belt.Contents)
			{
				// Every belt item starts the fight at a full stack.
				item.StackCounter = item.MaxBeltStack;
			}			
		}
		
		Destroy(gameObject);
	}
}
