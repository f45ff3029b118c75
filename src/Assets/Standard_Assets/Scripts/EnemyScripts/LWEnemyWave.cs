/*
 * Holds one wave of enemy prototypes with a flag list and a delay, and adjusts the wave before
 * combat. Each adjusting method first calls MakeWriteable, which swaps the prototype references
 * for instantiated copies, so edits from SetInitiative or ApplyModifier land on those copies
 * rather than on the referenced assets. An enemy whose accumulated health malus reaches 100 has
 * its slot set to null, which later loops skip, and IsEmpty reports whether any enemy remains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LWEnemyWave
{
	public List<EnemyStatePrototype> enemies;
	public List<bool> positionIndependent;
	public float delay;

    /// <summary>
    /// A private field starts false, so the first adjusting call clones the prototypes and later
    /// calls reuse the copies.
    /// </summary>
    private bool writeable = false;

    public void MakeWriteable(bool forceClone = false)
    {
        // forceClone instantiates the current entries again, even when this wave already holds
        // copies.
        if (!writeable || forceClone)
        {
            List<EnemyStatePrototype> protos = new List<EnemyStatePrototype>();

            foreach (EnemyStatePrototype proto in enemies)
                if (proto != null)
                    protos.Add(UnityEngine.Object.Instantiate(proto) as EnemyStatePrototype);
                else protos.Add(null);

            enemies = protos;
            writeable = true;
        }
    }

    public void SetInitiative(GameState.CombatSessionInitiative initiative)
    {
        MakeWriteable();

        switch (initiative)
        {
            case GameState.CombatSessionInitiative.Enemies:
            case GameState.CombatSessionInitiative.EnemiesInCombat:
            case GameState.CombatSessionInitiative.EnemiesFinalBattle:
            case GameState.CombatSessionInitiative.MapAmbush:
            case GameState.CombatSessionInitiative.MeditationAmbush:
            // default shares this branch, so any initiative not listed gives the enemies a
            // COUNTDOWN start.
            default:
                foreach(EnemyStatePrototype enemy in enemies)
                    if (enemy != null)
                        enemy.tacticalTimeStartState = LWTacticalState.COUNTDOWN;
                break;

            case GameState.CombatSessionInitiative.LoneWolfCalm:
            case GameState.CombatSessionInitiative.LoneWolfRage:
            case GameState.CombatSessionInitiative.LoneWolfInCombat:
            case GameState.CombatSessionInitiative.LoneWolfAmbush:
            case GameState.CombatSessionInitiative.LoneWolfFinalBattle:
                foreach (EnemyStatePrototype enemy in enemies)
                    if (enemy != null)
                    {
                        // ForceCountdown overrides the cooldown start; only LoneWolfAmbush sets
                        // ambushIntro, and the other Lone Wolf cases clear it.
                        enemy.tacticalTimeStartState = enemy.ForceCountdown ? LWTacticalState.COUNTDOWN : LWTacticalState.COOLDOWN;
                        enemy.ambushIntro = initiative == GameState.CombatSessionInitiative.LoneWolfAmbush;
                    }
                break;            
        }
    }

    /// <summary>
    /// Returns true only when Leader or Minion scope hit one enemy; the All scope may set applied
    /// but returns false. applied is only ever set to true, so a caller can gather it over several
    /// calls.
    /// </summary>
    public bool ApplyModifier(StorySchema.CombatSessionModifier mod, ref bool applied, int minionBase)
    {
        MakeWriteable();

        switch (mod.scope)
        {
            case StorySchema.CombatSessionModifierScope.All:
                for (int i = 0; i < enemies.Count; ++i)
                    if (enemies[i] != null)
                    {
                        ApplyModifierToEnemy(i, mod);
                        applied = true;
                    }
                break;

            case StorySchema.CombatSessionModifierScope.Leader:
                if (enemies[0] != null)
                {
                    ApplyModifierToEnemy(0, mod);
                    applied = true;
                    return true; // Leader is always the first enemy
                }
                break;

            case StorySchema.CombatSessionModifierScope.Minion:
                // A minion qualifies only with a zero health malus and no initial buffs, so
                // repeated calls move on to the next untouched minion after minionBase.
                for (int i = minionBase; i < enemies.Count; ++i)
                    if (enemies[i] != null && enemies[i].health.startValueMalus == 0.0f)
                        if (enemies[i].initialBuffs == null || enemies[i].initialBuffs.Count == 0)
                        {
                            ApplyModifierToEnemy(i, mod);
                            applied = true;
                            return true; // Only one minion
                        }
                break;
        }

        return false;
    }

    void ApplyModifierToEnemy(int i, StorySchema.CombatSessionModifier mod)
    {
        // Damage adds to the existing malus: for example, 70 plus 40 gives 110, which reaches 100,
        // so the slot becomes null and the enemy leaves the wave.
        float health = enemies[i].Health.startValueMalus + mod.damage;

        if (health >= 100.0f)
        {
            enemies[i] = null;
            return;
        }

        enemies[i].MakeHealthWritable();
        enemies[i].Health.startValueMalus = health;

        BuffId buff = mod.Buff();

        if (buff != BuffId.NONE)
        {
            // The buff list is created on first use, so prototypes without buffs can keep a null
            // list.
            if (enemies[i].initialBuffs == null)
                enemies[i].initialBuffs = new List<BuffId>();

            enemies[i].initialBuffs.Add(buff);
        }
    }

    public bool IsEmpty()
    {
        foreach (EnemyStatePrototype enemy in enemies)
            if (enemy != null && enemy.health.startValueMalus < 100.0f)
                return false;

        return true;
    }
}
