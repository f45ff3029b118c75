/*
 * Counters and flags for achievement progress, all starting at false or zero and hidden from the
 * inspector.
 */
using UnityEngine;

public class AchievementsInfo {

	[HideInInspector]
	public bool cureAction = false;
	[HideInInspector]
	public int numEnemiesKilledInATurn = 0;
	[HideInInspector]
	public int numFinishingMoves = 0;
	[HideInInspector]
	public int numEnemiesKilledWithSwordOfTheSun = 0;
	[HideInInspector]
	public int numKaiTechniquesDone = 0;
	[HideInInspector]
	public bool kaiTacticianStarted = false;
}
