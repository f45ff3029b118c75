/*
 * Keeps a row of buff and debuff icons in step with one fighter's state, using a fixed pool of
 * icon slots built once in Awake. ShowBuffImediate notes which ids are shown, returns every shown
 * slot to the pool, then takes slots back for each effect the fighter has now. Each new slot is
 * placed one positionStep further from basePosition. A slot sits either in buffLocators (shown, in
 * display order) or in buffLocatorPool (free), and the methods move it between the two lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BuffId = Player.BuffId;

public class LWBuffsBar : MonoBehaviour
{
	public class BuffLocator
	{
		private GameObject gameObject;

		private UISprite sprite;

		private BuffId id;

		public Vector3 targetPosition;

		/// <summary>
		/// Starts hidden at zero alpha; the id reads STUNNED until SetBuffId is called.
		/// </summary>
		public BuffLocator(GameObject go, UISprite s)
		{
			this.gameObject = go;
			this.id = BuffId.STUNNED;
			this.sprite = s;
			this.sprite.alpha = 0f;
			this.sprite.MarkAsChanged();
		}

		public void SetBuffId(BuffId buffId)
		{
			this.id = buffId;
			this.sprite.spriteName = LWBuffsBar.BuffLocator.GetBuffIconName(this.id);
			// MakePixelPerfect resizes the sprite to the native size of the newly chosen atlas
			// sprite.
			this.sprite.MakePixelPerfect();
			this.sprite.MarkAsChanged();
		}

		public BuffId GetBuffId()
		{
			return this.id;
		}

		public static string GetBuffIconName(BuffId buffId)
		{
			// For example, SUNDER_ARMOR gives "bufficon_sunder_armor"; ShowBuffIcon skips any id
			// whose name is missing from the atlas.
			return string.Format("bufficon_{0}", buffId.ToString().ToLower());
		}

		/// <summary>
		/// Moves the slot by the fraction speedFactor of the distance left: 1 snaps it onto the
		/// target, while 0.5 takes it from 0 to 5 and then to 7.5 toward a target of 10.
		/// </summary>
		public void UpdatePosition(float speedFactor = 1f)
		{
			Vector3 vector = this.gameObject.transform.localPosition;
			vector += speedFactor * (this.targetPosition - vector);
			this.gameObject.transform.localPosition = vector;
		}

		public void Appear()
		{
			this.sprite.alpha = 1f;
			this.sprite.MarkAsChanged();
		}

		/// <summary>
		/// Plays the glow on the BuffBarGlow child that Awake attaches to every slot.
		/// </summary>
		public void Glow()
		{
			UnscaledAnimationPlayer componentInChildren = this.gameObject.GetComponentInChildren<UnscaledAnimationPlayer>();
			if (componentInChildren != null)
			{
				componentInChildren.PlayUnscaledAnimation("BuffBarIconAppear", false, null, 1f);
			}
		}

		/// <summary>
		/// Sums TimeManager's unscaled frame deltas, one frame per yield, and then hides the icon;
		/// it runs only when started as a coroutine.
		/// </summary>
		public IEnumerator DisappearAfter(float time)
		{
			float timer = 0f;
			while (timer < time)
			{
				timer += TimeManager.Instance.GetUnscaledDeltaTime();
				yield return 0;
			}
			this.Disappear();
			yield break;
		}

		public void Disappear()
		{
			UnscaledAnimationPlayer componentInChildren = this.gameObject.GetComponentInChildren<UnscaledAnimationPlayer>();
			if (componentInChildren != null && componentInChildren.IsPlaying())
			{
				// Sampling at time 0 before stopping resets the glow to its first frame, so a
				// reused slot does not keep a half-played glow.
				componentInChildren.SampleCurrentAnimation(0f);
				componentInChildren.StopAnimation();
			}
			this.sprite.alpha = 0f;
			this.sprite.MarkAsChanged();
		}

		public void Update()
		{
		}
	}

	public UIAtlas buffIconAtlas;

	private List<LWBuffsBar.BuffLocator> buffLocators;

	private List<LWBuffsBar.BuffLocator> buffLocatorPool;

	/// <summary>
	/// Caps the bar at 8 icons, because ShowBuffIcon returns quietly once the pool is empty.
	/// </summary>
	private static int maxLocators = 8;

	public Vector3 basePosition;

	public Vector3 positionStep;

	public float iconScale;

	private LWFighter currentFighter;

	public void Awake()
	{
		this.currentFighter = null;
		this.buffLocators = new List<LWBuffsBar.BuffLocator>();
        // The prefab is loaded once and cloned for each slot; iconScale must already be set, for
        // example in the inspector, when Awake runs.
        GameObject asset = Resources.Load("Combat/Prefabs/Gui/BuffBarGlow") as GameObject;
		this.buffLocatorPool = new List<LWBuffsBar.BuffLocator>();
		for (int i = 0; i < LWBuffsBar.maxLocators; i++)
		{
			GameObject gameObject = new GameObject("BuffLocator" + i);
			gameObject.transform.parent = base.transform;
			gameObject.layer = base.gameObject.layer;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = new Vector3(this.iconScale, this.iconScale, 1f);
			UISprite icon = NGUITools.AddSprite(gameObject, this.buffIconAtlas, LWBuffsBar.BuffLocator.GetBuffIconName(BuffId.STUNNED));
			icon.type = UISprite.Type.Simple;
			GameObject glow = UnityEngine.Object.Instantiate(asset) as GameObject;
			Transform glowTransform = glow.transform;
			glowTransform.parent = gameObject.transform;
			glowTransform.localPosition = Vector3.zero;
			glowTransform.localRotation = Quaternion.identity;
			glowTransform.localScale = Vector3.one;
			LWBuffsBar.BuffLocator item = new LWBuffsBar.BuffLocator(gameObject, icon);
			this.buffLocatorPool.Add(item);
		}
	}

	public LWBuffsBar.BuffLocator GetShownBuff(BuffId buffId)
	{
		foreach (LWBuffsBar.BuffLocator current in this.buffLocators)
		{
			if (current.GetBuffId() == buffId)
			{
				return current;
			}
		}
		return null;
	}

	private void ShowBuffIcon(BuffId buffId, bool glow = false)
	{
		if (this.buffIconAtlas.GetSprite(LWBuffsBar.BuffLocator.GetBuffIconName(buffId)) == null)
		{
			return;
		}
		LWBuffsBar.BuffLocator shownBuff = this.GetShownBuff(buffId);
		if (shownBuff == null)
		{
			if (this.buffLocatorPool.Count == 0)
			{
				return;
			}
			// Taking from the end of the pool removes a slot without shifting the rest of the
			// list.
			int index = this.buffLocatorPool.Count - 1;
			shownBuff = this.buffLocatorPool[index];
			this.buffLocatorPool.RemoveAt(index);
			this.buffLocators.Add(shownBuff);
			shownBuff.SetBuffId(buffId);
			// Position comes from the number of shown slots: the third icon gets Count 3, so it
			// lands at basePosition + 2 * positionStep.
			shownBuff.targetPosition = this.basePosition + (float)(this.buffLocators.Count - 1) * this.positionStep;
			shownBuff.UpdatePosition(1f);
			shownBuff.Appear();
			if (glow)
			{
				shownBuff.Glow();
			}
		}
		else
		{
			// The same id coming twice in one refresh, such as from both ActiveBuffs and
			// ActiveDebuffs, reaches this throw.
			throw new Exception("Buff already shown!");
		}
	}

	private void HideBuffIcon(BuffId buffId)
	{
		LWBuffsBar.BuffLocator shownBuff = this.GetShownBuff(buffId);
		if (shownBuff != null)
		{
			shownBuff.Disappear();
			this.buffLocators.Remove(shownBuff);
			this.buffLocatorPool.Add(shownBuff);
		}
		else
		{
			throw new Exception("Buff is not shown!");
		}
	}

	private List<BuffId> GetCurrentlyShownBuffIds()
	{
		List<BuffId> list = new List<BuffId>();
		foreach (LWBuffsBar.BuffLocator current in this.buffLocators)
		{
			list.Add(current.GetBuffId());
		}
		return list;
	}

	private void ClearBuffsImmediate()
	{
		foreach (LWBuffsBar.BuffLocator current in this.buffLocators)
		{
			current.Disappear();
			this.buffLocatorPool.Add(current);
		}
		this.buffLocators.Clear();
	}

	private bool IsNewBuffId(List<BuffId> previousBuffIds, BuffId bid)
	{
		return !previousBuffIds.Contains(bid);
	}

	/// <summary>
	/// The argument is cast with as, so an argument that is not an LWFighter arrives as null.
	/// </summary>
	public void ShowBuffImediateObj(object fighter)
	{
		this.ShowBuffImediate(fighter as LWFighter);
	}

	public void ShowBuffImediate(LWFighter fighter)
	{
		// On the first call currentFighter is null, so fighterChanged is false and new icons there
		// can still glow.
		bool fighterChanged = this.currentFighter != fighter && this.currentFighter != null;
		this.currentFighter = fighter;
		List<BuffId> currentlyShownBuffIds = this.GetCurrentlyShownBuffIds();
		// The bar is cleared and rebuilt in a fixed order: defensive stance (enemies only), sunder
		// armor, behaviour, buffs, then debuffs. That order also sets each icon's place in the
		// row.
		this.ClearBuffsImmediate();
		if (fighter.isInDefensiveStance && fighter is LWEnemy)
		{
			// An icon glows only when the fighter is unchanged and its id was not shown before
			// this refresh.
			this.ShowBuffIcon(BuffId.DEFENSIVE_STANCE, !fighterChanged && this.IsNewBuffId(currentlyShownBuffIds, BuffId.DEFENSIVE_STANCE));
		}
		if (fighter.HasSunderArmor())
		{
			this.ShowBuffIcon(BuffId.SUNDER_ARMOR, !fighterChanged && this.IsNewBuffId(currentlyShownBuffIds, BuffId.SUNDER_ARMOR));
		}
		if (fighter.Behaviour != null)
		{
			this.ShowBuffIcon(fighter.Behaviour.id, !fighterChanged && this.IsNewBuffId(currentlyShownBuffIds, fighter.Behaviour.id));
		}
		foreach (LWBuff buff in fighter.ActiveBuffs)
		{
			this.ShowBuffIcon(buff.id, !fighterChanged && this.IsNewBuffId(currentlyShownBuffIds, buff.id));
		}
		foreach (LWBuff debuff in fighter.ActiveDebuffs)
		{
			this.ShowBuffIcon(debuff.id, !fighterChanged && this.IsNewBuffId(currentlyShownBuffIds, debuff.id));
		}
	}

	private void Update()
	{
		// Update forwards the frame to each shown slot, whose own Update has an empty body.
		for (int i = 0; i < this.buffLocators.Count; i++)
		{
			LWBuffsBar.BuffLocator buffLocator = this.buffLocators[i];
			buffLocator.Update();
		}
	}
}
