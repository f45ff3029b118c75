/*
 * Shows floating combat numbers and status markers over enemies, using a fixed pool of counters
 * created up front. A Show method first checks the user's display option, then asks
 * GetEnemyCounter for a counter. GetEnemyCounter reuses the counter already bound to that enemy's
 * transform, or moves one from the free list into a used dictionary. Each handed-out counter gets
 * OnEnemyCounterDeactivate as its deactivate callback. That callback hides the counter, drops it
 * from whichever used dictionary holds it and puts it back on the free list, so the pool size
 * never changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BuffId = Player.BuffId;

public class DamageCounterManager : MonoBehaviour
{
	/// <summary>
	/// Prefab for one counter; it must contain a DigitalCounterScreen somewhere in its children.
	/// </summary>
	public GameObject enemyCounterPrefab;

	/// <summary>
	/// Counters not bound to any enemy. Awake fills it, GetEnemyCounter takes from its front and
	/// OnEnemyCounterDeactivate appends to its end.
	/// </summary>
	private List<DigitalCounterScreen> freeCounters;
	/// <summary>
	/// Each used dictionary maps a busy counter to the enemy transform it follows; a counter sits
	/// in at most one of these or in freeCounters.
	/// </summary>
	private Dictionary<DigitalCounterScreen, Transform> usedDamageCounters;
	private Dictionary<DigitalCounterScreen, Transform> usedCureCounters;
	private Dictionary<DigitalCounterScreen, Transform> usedDebuffCounters;

	/// <summary>
	/// Reads the user preference on every call, so toggling the option takes effect on the next
	/// hit; an unset key counts as off.
	/// </summary>
	private bool IsDamageActive()
	{
		LWApplication instance = LWApplication.GetInstance();
		Registry userPrefs = instance.UserPrefs;
		return userPrefs.GetBool("Options/ShowDamageInCombat", false);
	}

	private void Awake()
	{
		this.freeCounters = new List<DigitalCounterScreen>();
		this.usedDamageCounters = new Dictionary<DigitalCounterScreen, Transform>();
		this.usedCureCounters = new Dictionary<DigitalCounterScreen, Transform>();
		this.usedDebuffCounters = new Dictionary<DigitalCounterScreen, Transform>();

		// Fixed pool of nine counters; with more than nine enemies needing a counter at once,
		// GetEnemyCounter throws.
		for (int i = 0; i < 9; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(this.enemyCounterPrefab) as GameObject;
			// Parenting under this manager and resetting the local transform gives every counter
			// the same starting placement before it is targeted.
			gameObject.transform.parent = base.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			// Counters start hidden so only counters handed out by GetEnemyCounter are visible.
			gameObject.GetComponentInChildren<DigitalCounterScreen>().SetCounterActive(false);
			this.freeCounters.Add(gameObject.GetComponentInChildren<DigitalCounterScreen>());
		}
	}

	/// <summary>
	/// Deactivate callback set on a counter by GetEnemyCounter; caller must be the counter itself.
	/// </summary>
	public void OnEnemyCounterDeactivate(object caller, EventArgs args)
	{
		DigitalCounterScreen digitalCounterScreen = caller as DigitalCounterScreen;
		digitalCounterScreen.SetCounterActive(false);
		// Searches the damage, cure and debuff dictionaries in that order; a counter found in none
		// of them was never handed out or was already returned, so it throws.
		if (this.usedDamageCounters.ContainsKey(digitalCounterScreen))
		{
			this.usedDamageCounters.Remove(digitalCounterScreen);
		}
		else if (this.usedCureCounters.ContainsKey(digitalCounterScreen))
		{
			this.usedCureCounters.Remove(digitalCounterScreen);
		}
		else
		{
			if (!this.usedDebuffCounters.ContainsKey(digitalCounterScreen))
			{
				throw new Exception("Counter was not in use!");
			}
			this.usedDebuffCounters.Remove(digitalCounterScreen);
		}
		// Appends to the end while takes come from the front, so free counters are reused in
		// rotation.
		this.freeCounters.Add(digitalCounterScreen);
	}

	private DigitalCounterScreen GetEnemyDamageCounter(Transform enemyTransform)
	{
		return this.GetEnemyCounter(enemyTransform, this.usedDamageCounters);
	}

	private DigitalCounterScreen GetEnemyCureCounter(Transform enemyTransform)
	{
		return this.GetEnemyCounter(enemyTransform, this.usedCureCounters);
	}

	private DigitalCounterScreen GetEnemyDebuffCounter(Transform enemyTransform)
	{
		return this.GetEnemyCounter(enemyTransform, this.usedDebuffCounters);
	}

	/// <summary>
	/// Linear search by value: at most nine entries, so the scan is cheap. If the enemy already
	/// owns a counter in this dictionary, that same counter is returned, so a new event updates the
	/// visible number instead of stacking a second one.
	/// </summary>
	private DigitalCounterScreen GetEnemyCounter(Transform enemyTransform, Dictionary<DigitalCounterScreen, Transform> usedDictionary)
	{
		DigitalCounterScreen digitalCounterScreen = null;
		foreach (KeyValuePair<DigitalCounterScreen, Transform> current in usedDictionary)
		{
			if (current.Value == enemyTransform)
			{
				digitalCounterScreen = current.Key;
				break;
			}
		}
		// Throws only when the enemy has no counter yet and the pool is empty; a repeat request
		// for an enemy that already has one still succeeds.
		if (digitalCounterScreen == null && this.freeCounters.Count == 0)
		{
			throw new Exception("No free enemy damage counter available!");
		}
		if (digitalCounterScreen == null && this.freeCounters.Count > 0)
		{
			digitalCounterScreen = this.freeCounters[0];
			this.freeCounters.RemoveAt(0);
			usedDictionary.Add(digitalCounterScreen, enemyTransform);
		}
		// Reassigned even for a reused counter, so the counter always hands itself back through
		// OnEnemyCounterDeactivate when it turns off.
		digitalCounterScreen.OnDeactivateAction = OnEnemyCounterDeactivate;
		return digitalCounterScreen;
	}

	/// <summary>
	/// Critical hits are drawn in yellow and normal hits in white. SUM mode is passed here, while
	/// the other numeric methods pass SUBSTITUTE. The counter fades out after 1.5 seconds and lifts
	/// over 0.3 seconds.
	/// </summary>
	public void ShowEnemyDamagePoints(Transform enemyTransform, float fixedWorldY, int damage, bool isCritic)
	{
		if (!this.IsDamageActive())
		{
			return;
		}
		DigitalCounterScreen enemyDamageCounter = this.GetEnemyDamageCounter(enemyTransform);
		enemyDamageCounter.gameObject.SetActive(true);
		enemyDamageCounter.SetColor((!isCritic) ? Color.white : Color.yellow);
		enemyDamageCounter.PopAnimation();
		enemyDamageCounter.FadeOutAfter(1.5f);
		enemyDamageCounter.LiftAnimation(0.3f);
		enemyDamageCounter.ShowNumericValue(damage, DigitalCounterOverwriteMode.SUM);
		// The counter is bound to the enemy last, after its look and value are set; fixedWorldY is
		// passed through along with the transform.
		enemyDamageCounter.SetTargetTransform(enemyTransform, fixedWorldY);
	}

	/// <summary>
	/// Red number that uses SUBSTITUTE mode and so replaces the shown value rather than adding to
	/// it.
	/// </summary>
	public void ShowEnemyDebuffDamagePoints(Transform enemyTransform, float fixedWorldY, int damage)
	{
		if (!this.IsDamageActive())
		{
			return;
		}
		DigitalCounterScreen enemyDamageCounter = this.GetEnemyDamageCounter(enemyTransform);
		enemyDamageCounter.gameObject.SetActive(true);
		enemyDamageCounter.SetColor(Color.red);
		enemyDamageCounter.PopAnimation();
		enemyDamageCounter.FadeOutAfter(1.5f);
		enemyDamageCounter.LiftAnimation(0.3f);
		enemyDamageCounter.ShowNumericValue(damage, DigitalCounterOverwriteMode.SUBSTITUTE);
		enemyDamageCounter.SetTargetTransform(enemyTransform, fixedWorldY);
	}

	/// <summary>
	/// Green number for healing, also in SUBSTITUTE mode. It draws from the same damage dictionary,
	/// so it reuses the counter of an enemy that is showing damage.
	/// </summary>
	public void ShowEnemyCurePoints(Transform enemyTransform, float fixedWorldY, int curePoints)
	{
		if (!this.IsDamageActive())
		{
			return;
		}
		DigitalCounterScreen enemyDamageCounter = this.GetEnemyDamageCounter(enemyTransform);
		enemyDamageCounter.gameObject.SetActive(true);
		enemyDamageCounter.SetColor(Color.green);
		enemyDamageCounter.PopAnimation();
		enemyDamageCounter.FadeOutAfter(1.5f);
		enemyDamageCounter.LiftAnimation(0.3f);
		enemyDamageCounter.ShowNumericValue(curePoints, DigitalCounterOverwriteMode.SUBSTITUTE);
		enemyDamageCounter.SetTargetTransform(enemyTransform, fixedWorldY);
	}

	/// <summary>
	/// Shows a buff icon and no number. The icon is set before the counter object is activated.
	/// </summary>
	public void ShowEnemyBuff(Transform enemyTransform, float fixedWorldY, BuffId type, bool immune = false)
	{
		if (!this.IsDamageActive())
		{
			return;
		}
		DigitalCounterScreen enemyDamageCounter = this.GetEnemyDamageCounter(enemyTransform);
		enemyDamageCounter.ShowApplyBuffIcon(type, immune);
		enemyDamageCounter.gameObject.SetActive(true);
		enemyDamageCounter.PopAnimation();
		enemyDamageCounter.FadeOutAfter(1.5f);
		enemyDamageCounter.LiftAnimation(0.3f);
		enemyDamageCounter.SetTargetTransform(enemyTransform, fixedWorldY);
	}

	public void ShowEnemyRemoveBuff(Transform enemyTransform, float fixedWorldY, BuffId type, bool immune = false)
	{
		if (!this.IsDamageActive())
		{
			return;
		}
		DigitalCounterScreen enemyDamageCounter = this.GetEnemyDamageCounter(enemyTransform);
		enemyDamageCounter.ShowRemoveBuffIcon(type);
		enemyDamageCounter.gameObject.SetActive(true);
		enemyDamageCounter.PopAnimation();
		enemyDamageCounter.FadeOutAfter(1.5f);
		enemyDamageCounter.LiftAnimation(0.3f);
		enemyDamageCounter.SetTargetTransform(enemyTransform, fixedWorldY);
	}

	/// <summary>
	/// Miss and immune markers are switched on last, after the shared pop, fade and lift setup.
	/// </summary>
	public void ShowEnemyMiss(Transform enemyTransform, float fixedWorldY)
	{
		if (!this.IsDamageActive())
		{
			return;
		}
		DigitalCounterScreen enemyDamageCounter = this.GetEnemyDamageCounter(enemyTransform);
		enemyDamageCounter.gameObject.SetActive(true);
		enemyDamageCounter.SetColor(Color.white);
		enemyDamageCounter.PopAnimation();
		enemyDamageCounter.FadeOutAfter(1.5f);
		enemyDamageCounter.LiftAnimation(0.3f);
		enemyDamageCounter.SetTargetTransform(enemyTransform, fixedWorldY);
		enemyDamageCounter.SetMissActive(true);
	}

	public void ShowEnemyImmune(Transform enemyTransform, float fixedWorldY)
	{
		if (!this.IsDamageActive())
		{
			return;
		}
		DigitalCounterScreen enemyDamageCounter = this.GetEnemyDamageCounter(enemyTransform);
		enemyDamageCounter.gameObject.SetActive(true);
		enemyDamageCounter.SetColor(Color.white);
		enemyDamageCounter.PopAnimation();
		enemyDamageCounter.FadeOutAfter(1.5f);
		enemyDamageCounter.LiftAnimation(0.3f);
		enemyDamageCounter.SetTargetTransform(enemyTransform, fixedWorldY);
		enemyDamageCounter.SetImmuneActive(true);
	}
}
