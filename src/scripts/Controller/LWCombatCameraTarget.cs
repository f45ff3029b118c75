/*
 * Each LateUpdate, moves this object to the combat manager's camera target, when a combat manager
 * exists.
 */
using UnityEngine;

public class LWCombatCameraTarget : MonoBehaviour
{
	void LateUpdate()
	{
		if (LWArenaManager.combatManager != null)
		{
			transform.position = LWArenaManager.combatManager.GetCombatCameraTarget();
		}
	}
}
