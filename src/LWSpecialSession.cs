/*
 * Deals combat sessions from specialCombatSessions like a shuffled deck. GetCombatSession picks a
 * random remaining entry and removes it, and the pool refills once it is empty, so each entry
 * comes out once per round.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LWSpecialSession : MonoBehaviour
{
	public void Awake()
	{
		this.selectableSpecialCombatSessions = new List<LWCombatSession>();
		this.FillSelectableCombatSessions();
	}

	public LWCombatSession GetCombatSession()
	{
		int index = UnityEngine.Random.Range(0, this.selectableSpecialCombatSessions.Count);
		LWCombatSession result = this.selectableSpecialCombatSessions[index];
		this.selectableSpecialCombatSessions.RemoveAt(index);
		// If specialCombatSessions is empty, the pool stays empty and the next lookup by index
		// throws.
		if (this.selectableSpecialCombatSessions.Count == 0)
		{
			this.FillSelectableCombatSessions();
		}
		return result;
	}

	private void FillSelectableCombatSessions()
	{
		foreach (LWCombatSession item in this.specialCombatSessions)
		{
			this.selectableSpecialCombatSessions.Add(item);
		}
	}

	public LWCombatSession[] specialCombatSessions;

	private List<LWCombatSession> selectableSpecialCombatSessions;
}
