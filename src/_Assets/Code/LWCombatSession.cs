using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Combat session holder
/// </summary>
public class LWCombatSession : ScriptableObject {
	/// <summary>
	/// Name of the combat arena scene to load
	/// </summary>
    public string sceneName = string.Empty;
    /// <summary>
    /// Name of the object that contains reward item(s)
    /// </summary>
    public string lootObject = string.Empty;
    /// <summary>
    /// Drop loot on easy mode flag
    /// </summary>
    public bool dropLootOnEasyMode = false;
    /// <summary>
    /// Don't ever drop loot flag
    /// </summary>
    public bool dontDropLoot = false;
    /// <summary>
    /// Lineup prefab definition object
    /// </summary>
    public LWCombatLineup lineupPrefab = null;
    /// <summary>
    /// Collection of combat waves. May contain multiple enemy combat lineups
    /// </summary>
    public List<LWEnemyWave> enemyWaves = null;
    /// <summary>
    /// Combat intros (transitions) between player and each of the enemies
    /// </summary>
    public float[] enemiesIntroDelays = null;
	/// <summary>
	/// BossIntro GUI-related flag
	/// </summary>
    public bool bossIntro = false;
	/// <summary>
	/// Intro music (played once):
	/// </summary>
	public AudioClip combatMusicIntro = null;
	/// <summary>
	/// Main combat music (looping)
	/// </summary>
	public AudioClip combatMusic = null;
	
	/// <summary>
	/// Applies combat session modifiers
	/// </summary>
	public void ApplyModifiers(GameState gameState) {
		
		enemyWaves[0].SetInitiative(gameState.CurrentCombatSessionInitiative);
		
		if(gameState.CurrentCombatSessionArenaOverride != null)
		{
			this.sceneName = gameState.CurrentCombatSessionArenaOverride;
		}
		
		PlayerState playerState = gameState.CurrentSave.PlayerState;
		playerState.InitialBuffs.Clear();
		
		if(gameState.CurrentCombatSessionModifiers == null)
			return;
		
		foreach(StorySchema.CombatSessionModifier mod in gameState.CurrentCombatSessionModifiers)
		{
			bool evalCondition = ScriptEvaluator.GetInstance().EvaluateCondition(mod.condition);

			if (evalCondition)
			{
				if (mod.depth == StorySchema.CombatSessionModifierDepth.LoneWolf)
				{
					playerState.InitialBuffs.Add(mod.Buff());
				}
				else
				{
					ApplyModifierToWaves(mod);
				}
			}
		}
	}

	/// <summary>
	/// Applies a single modifier to combat waves:
	/// </summary>
	private void ApplyModifierToWaves(StorySchema.CombatSessionModifier mod) {
		Log.LogInfo("Applying modifier {0}", mod);
		
		IEnumerable<LWEnemyWave> waves = null;
		if(mod.depth == StorySchema.CombatSessionModifierDepth.AllWaves)
		{
			waves = enemyWaves;
		} else 
		{
			// get row of waves that is ready to be unleashed at the same time:
			waves = enemyWaves.TakeWhile(w => w.delay == 0f);
		}
		
		bool applied = false;
		int minIndex = 1;
		foreach(LWEnemyWave wave in waves)
		{
			if(wave.ApplyModifier(mod, ref applied, minIndex)) 
			{
				break;
			}
			minIndex = 0;
		}
		
		if(applied)
		{

			// remove all empty waves, stitching delays appropriately:
			for(int i = 0;i < enemyWaves.Count;i++)
			{
				if(enemyWaves[i].IsEmpty())
				{
					if(i + 1 < enemyWaves.Count)
					{
						enemyWaves[i+1].delay = 0;
					}
					enemyWaves.RemoveAt(i--);
				}
			}
			if(enemyWaves.Count > 0) {
				enemyWaves[0].delay = 0;
			}
		}
		else
		{
			Log.LogWarning("Modifier was not applied due to a lack of a valid target");
		}
	}
}
