/*
 * Same combat bootstrap as DebugCombatInit, except combatSession must be set in the inspector,
 * since there is no fallback load from settings. When a game already exists, nothing is set up and
 * the object simply destroys itself.
 */
using UnityEngine;

public class DebugCombatInitDeluxe : MonoBehaviour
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

			// Uses a copy so the asset itself is left unchanged, and takes the name from the asset
			// rather than from the copy.
			app.CurrentGame.CurrentCombatSession = Object.Instantiate(combatSession) as LWCombatSession;
			app.CurrentGame.CurrentCombatSessionName = combatSession.name;
			app.CurrentGame.CurrentCombatSessionInitiative = initiative;
			
			app.CurrentGame.CurrentCombatSession.ApplyModifiers(app.CurrentGame);
			
			LWItemContainer belt = app.CurrentPlayerState.Equipment.Belt;
			foreach (LWItem item in belt.Contents)
			{
				item.StackCounter = item.MaxBeltStack;
			}			
		}
		
		Destroy(gameObject);
	}
}
