/*
 * Builds a debug page that launches combat sessions, lockpicking and Shianti cube minigames
 * directly, and toggles the static QualityManager.useQualityDebugger flag. Awake turns the three
 * serialized string arrays into buttons, deriving readable labels from session ids and scene
 * names, and adds them to itemListRoot. The layout is the editor button, a separator, the sorted
 * combat buttons, a separator, the sorted lockpicking buttons, a separator, then the sorted cube
 * buttons. Each button's delegate captures its own session id and, on click, starts a fresh game
 * before configuring and starting the chosen encounter through LWApplication and BookstandFsm.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class CheatsPage : ScrollPage
{
	public OptionButton enableQD;
	public OptionButton disableQD;
	public ShopItemList itemListRoot;
	public GameObject launchCombatButtonPrefab;
	public GameObject elementSeparatorPrefab;
	/// <summary>
	/// Each entry is a session id and a scene name separated by whitespace; only the first two
	/// words are read.
	/// </summary>
	public string[] sessions;
	/// <summary>
	/// Each entry is a session id, a space, then a scene name; the last space is the split point,
	/// so the id may contain spaces but the scene name may not, and an entry must contain a space.
	/// </summary>
	public string[] lockpickingSessions;
	public string[] shantiCubeSessions;

	public override ScrollPageType GetPageType()
	{
		return ScrollPageType.Cheats;
	}

	/// <summary>
	/// Syncs the two option buttons with the current static flag, since the flag can change outside
	/// this page between visits.
	/// </summary>
	public override void InitializePage(object inputData, Action<object> outputDelegate)
	{
		if (QualityManager.useQualityDebugger)
		{
			this.enableQD.ForceSelected(selected: true);
		}
		else
		{
			this.disableQD.ForceSelected(selected: true);
		}
	}

	public override void FinalizePage()
	{
	}

	public override bool CanBeRestored()
	{
		return false;
	}

	/// <summary>
	/// Orders buttons by scene name, then by the third field, using culture-sensitive string
	/// CompareTo, so buttons sharing a scene end up adjacent.
	/// </summary>
	private static int ButtonItemDescCompare(CheatsPage.ButtonItemDesc x, CheatsPage.ButtonItemDesc y)
	{
		int result = x.sceneName.CompareTo(y.sceneName);
		if (result == 0)
		{
			result = x.sessionId.CompareTo(y.sessionId);
		}
		return result;
	}

	protected void Awake()
	{
		base.Awake();
		this.enableQD.OnClickDelegate = new Action<GameObject>(this.OnQualityDebuggerChanged);
		this.disableQD.OnClickDelegate = new Action<GameObject>(this.OnQualityDebuggerChanged);
		// Init runs before any Add so the list is ready to receive items.
		this.itemListRoot.Init();
		// Reused for all three sections: filled, sorted, appended to the list, then cleared before
		// the next section.
		List<CheatsPage.ButtonItemDesc> list = new List<CheatsPage.ButtonItemDesc>();
		GameObject gameObject = UnityEngine.Object.Instantiate(this.launchCombatButtonPrefab) as GameObject;
		OptionButton component = gameObject.GetComponent<OptionButton>();
		// The prefab is reused for every button; setting groupParent to the list root places all
		// these buttons in one group.
		component.groupParent = this.itemListRoot.gameObject;
		UniTextBox componentInChildren = component.GetComponentInChildren<UniTextBox>();
		componentInChildren.text = "### Launch Shianti Cube Editor ###";
		componentInChildren.FormatText(null, extractSymbols: false);
		component.OnClickDelegate = delegate(GameObject sender)
		{
			this.OnLaunchShiantiCubeEditor();
		};
		this.itemListRoot.Add(gameObject.transform);
		gameObject = (UnityEngine.Object.Instantiate(this.elementSeparatorPrefab) as GameObject);
		this.itemListRoot.Add(gameObject.transform);
		string[] array = this.sessions;
		for (int i = 0; i < array.Length; i++)
		{
			int level;
			string line = array[i];
			// An empty separator array makes Split break on whitespace, so words[1] requires at
			// least two words per entry.
			string[] words = line.Split(new char[0]);
			string sessionId = words[0];
			string friendlyCombatSessionName = this.GetFriendlyCombatSessionName(sessionId);
			string friendlyCombatSceneName = this.GetFriendlyCombatSceneName(words[1]);
			// The id prefix selects the preset used by OnLaunchCombat: 0, 1 or 2, and any other
			// prefix gives 3, which shares the case-2 preset.
			if (sessionId.StartsWith("Rockstarn"))
			{
				level = 0;
			}
			else if (sessionId.StartsWith("Forest"))
			{
				level = 1;
			}
			else if (sessionId.StartsWith("Temple"))
			{
				level = 2;
			}
			else
			{
				level = 3;
			}
			gameObject = (UnityEngine.Object.Instantiate(this.launchCombatButtonPrefab) as GameObject);
			component = gameObject.GetComponent<OptionButton>();
			component.groupParent = this.itemListRoot.gameObject;
			componentInChildren = component.GetComponentInChildren<UniTextBox>();
			componentInChildren.text = string.Format("{0} ({1})", friendlyCombatSessionName, friendlyCombatSceneName);
			componentInChildren.FormatText(null, extractSymbols: false);
			// sessionId and level are declared inside the loop body, so each delegate captures
			// that iteration's values rather than the last entry's.
			component.OnClickDelegate = delegate(GameObject sender)
			{
				this.OnLaunchCombat(sessionId, level);
			};
			// Unlike the other two sections, the third field here holds the friendly session name,
			// so combat buttons are sorted on that label.
			list.Add(new CheatsPage.ButtonItemDesc(gameObject.transform, friendlyCombatSceneName, friendlyCombatSessionName));
		}
		// Buttons are only added to the list after sorting, so the on-screen order follows the
		// comparer, not the array order.
		list.Sort(new Comparison<CheatsPage.ButtonItemDesc>(CheatsPage.ButtonItemDescCompare));
		foreach (CheatsPage.ButtonItemDesc desc in list)
		{
			this.itemListRoot.Add(desc.item);
		}
		gameObject = (UnityEngine.Object.Instantiate(this.elementSeparatorPrefab) as GameObject);
		this.itemListRoot.Add(gameObject.transform);
		list.Clear();
		array = this.lockpickingSessions;
		for (int i = 0; i < array.Length; i++)
		{
			string line = array[i];
			int separator = line.LastIndexOf(" ");
			string sessionId = line.Substring(0, separator);
			string friendlyLockpickingSessionName = this.GetFriendlyLockpickingSessionName(sessionId);
			string friendlyLockpickingSceneName = this.GetFriendlyLockpickingSceneName(line.Substring(separator + 1));
			gameObject = (UnityEngine.Object.Instantiate(this.launchCombatButtonPrefab) as GameObject);
			component = gameObject.GetComponent<OptionButton>();
			component.groupParent = this.itemListRoot.gameObject;
			componentInChildren = component.GetComponentInChildren<UniTextBox>();
			componentInChildren.text = string.Format("{0} ({1})", friendlyLockpickingSessionName, friendlyLockpickingSceneName);
			componentInChildren.FormatText(null, extractSymbols: false);
			component.OnClickDelegate = delegate(GameObject sender)
			{
				this.OnLaunchMinigame(sessionId, StorySchema.MinigameType.Lockpicking);
			};
			list.Add(new CheatsPage.ButtonItemDesc(gameObject.transform, friendlyLockpickingSceneName, sessionId));
		}
		list.Sort(new Comparison<CheatsPage.ButtonItemDesc>(CheatsPage.ButtonItemDescCompare));
		foreach (CheatsPage.ButtonItemDesc desc in list)
		{
			this.itemListRoot.Add(desc.item);
		}
		gameObject = (UnityEngine.Object.Instantiate(this.elementSeparatorPrefab) as GameObject);
		this.itemListRoot.Add(gameObject.transform);
		list.Clear();
		array = this.shantiCubeSessions;
		for (int i = 0; i < array.Length; i++)
		{
			string line = array[i];
			int separator = line.LastIndexOf(" ");
			string sessionId = line.Substring(0, separator);
			string friendlyShantiCubeSessionName = this.GetFriendlyShantiCubeSessionName(sessionId);
			string friendlyShantiCubeSceneName = this.GetFriendlyShantiCubeSceneName(line.Substring(separator + 1));
			gameObject = (UnityEngine.Object.Instantiate(this.launchCombatButtonPrefab) as GameObject);
			component = gameObject.GetComponent<OptionButton>();
			component.groupParent = this.itemListRoot.gameObject;
			componentInChildren = component.GetComponentInChildren<UniTextBox>();
			componentInChildren.text = string.Format("{0} ({1})", friendlyShantiCubeSessionName, friendlyShantiCubeSceneName);
			componentInChildren.FormatText(null, extractSymbols: false);
			component.OnClickDelegate = delegate(GameObject sender)
			{
				this.OnLaunchMinigame(sessionId, StorySchema.MinigameType.ShiantiCube);
			};
			list.Add(new CheatsPage.ButtonItemDesc(gameObject.transform, friendlyShantiCubeSceneName, sessionId));
		}
		list.Sort(new Comparison<CheatsPage.ButtonItemDesc>(CheatsPage.ButtonItemDescCompare));
		foreach (CheatsPage.ButtonItemDesc desc in list)
		{
			this.itemListRoot.Add(desc.item);
		}
	}

	/// <summary>
	/// Takes the last underscore segment when it is letters, digits and an optional trailing
	/// letter, e.g. "A_B_Wolf3b" gives "Wolf3b"; otherwise the last two segments, e.g.
	/// "A_Boss_Final" gives "Boss_Final"; otherwise the whole id.
	/// </summary>
	private string GetFriendlyCombatSessionName(string sessionId)
	{
		string result = sessionId;
		Match match = Regex.Match(result, ".+_([a-zA-Z]+[0-9]+[a-zA-Z]?)$", RegexOptions.IgnoreCase);
		if (match.Success)
		{
			result = match.Groups[1].Value;
		}
		else
		{
			match = Regex.Match(result, ".+_([a-zA-Z0-9]+_[a-zA-Z0-9]+)$", RegexOptions.IgnoreCase);
			if (match.Success)
			{
				result = match.Groups[1].Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Splits on underscores, drops empty pieces and the listed tokens case-insensitively,
	/// capitalises each remaining word's first letter and joins with spaces; "lw_Temple_inner_hall"
	/// gives "Inner Hall".
	/// </summary>
	private string GetFriendlyCombatSceneName(string fullName)
	{
		string[] parts = fullName.Split(new char[]
		{
			'_'
		}, StringSplitOptions.RemoveEmptyEntries);
		string name = string.Empty;
		for (int i = 0; i < parts.Length; i++)
		{
			string word = parts[i];
			if (word.ToLower() != "lw" && word.ToLower() != "rockstarn" && word.ToLower() != "sunkenforest" && word.ToLower() != "temple")
			{
				// Each kept word is appended with a trailing space, which the TrimEnd below
				// removes once at the end.
				name = string.Format("{0}{1} ", name, string.Format("{0}{1}", word.Substring(0, 1).ToUpper(), word.Substring(1)));
			}
		}
		name = name.TrimEnd(new char[0]);
		return name;
	}

	private string GetFriendlyLockpickingSessionName(string sessionId)
	{
		string result = sessionId;
		// With IgnoreCase, [A-Z] matches any letter, so "X_Door_a12" gives "a12"; a purely numeric
		// last segment falls through to the second pattern, e.g. "X_37" gives "ID37".
		Match match = Regex.Match(result, ".+_([A-Z][0-9]+[a-zA-Z]?)$", RegexOptions.IgnoreCase);
		if (match.Success)
		{
			result = match.Groups[1].Value;
		}
		else
		{
			match = Regex.Match(result, ".+_([0-9]+)$", RegexOptions.IgnoreCase);
			if (match.Success)
			{
				result = string.Format("ID{0}", match.Groups[1].Value);
			}
		}
		return result;
	}

	/// <summary>
	/// Removes "Lockpicking" and inserts a space before each uppercase letter except the first
	/// character; "LockpickingOldGate" becomes "OldGate", then "Old Gate".
	/// </summary>
	private string GetFriendlyLockpickingSceneName(string fullName)
	{
		string text = fullName.Replace("Lockpicking", string.Empty);
		for (int i = 0; i < text.Length; i++)
		{
			if (char.IsUpper(text[i]) && i > 0)
			{
				text = text.Insert(i, " ");
				// Skips past the inserted space so the same uppercase letter, now one position
				// later, is not matched again and spaced endlessly.
				i++;
			}
		}
		return text;
	}

	private string GetFriendlyShantiCubeSessionName(string sessionId)
	{
		string result = sessionId;
		// Same rule as the lockpicking session name: letter plus digits with an optional letter,
		// else a numeric suffix prefixed with "ID", else the id unchanged.
		Match match = Regex.Match(result, ".+_([A-Z][0-9]+[a-zA-Z]?)$", RegexOptions.IgnoreCase);
		if (match.Success)
		{
			result = match.Groups[1].Value;
		}
		else
		{
			match = Regex.Match(result, ".+_([0-9]+)$", RegexOptions.IgnoreCase);
			if (match.Success)
			{
				result = string.Format("ID{0}", match.Groups[1].Value);
			}
		}
		return result;
	}

	/// <summary>
	/// Removes "ShantiCube", then splits camel case as the lockpicking version does;
	/// "ShantiCubeRedTower" gives "Red Tower".
	/// </summary>
	private string GetFriendlyShantiCubeSceneName(string fullName)
	{
		string text = fullName.Replace("ShantiCube", string.Empty);
		for (int i = 0; i < text.Length; i++)
		{
			if (char.IsUpper(text[i]) && i > 0)
			{
				text = text.Insert(i, " ");
				i++;
			}
		}
		return text;
	}

	/// <summary>
	/// Both option buttons share this handler; the flag is true only when the sender is the enable
	/// button.
	/// </summary>
	private void OnQualityDebuggerChanged(GameObject sender)
	{
		QualityManager.useQualityDebugger = (sender == this.enableQD.gameObject);
	}

	/// <summary>
	/// Starts a new game, then tops up consumables and maxes weapon techniques before applying the
	/// level preset, so every combat launch begins from the same fresh save rather than the
	/// player's progress.
	/// </summary>
	private void OnLaunchCombat(string sessionId, int level)
	{
		LWApplication instance = LWApplication.GetInstance();
		instance.CreateNewGame(-1, false);
		PlayerState playerState = instance.CurrentGame.CurrentSave.PlayerState;
		LWEquipment equipment = playerState.Equipment;
		// Every belt item is set to its maximum stack.
		foreach (LWItem current in equipment.Belt.Contents)
		{
			current.StackCounter = current.MaxStack;
		}
		// Only inventory items tagged as arrows or knives are refilled; other inventory items keep
		// their stacks.
		foreach (LWItem current2 in equipment.BrowseInventoryItems(false, false))
		{
			if (current2.HasTag(ItemTag.Arrow) || current2.HasTag(ItemTag.Knife))
			{
				current2.StackCounter = current2.MaxStack;
			}
		}
		LWWeaponClass weaponClass = playerState.GetWeaponClass(equipment.MainWeapon.WeaponClassId);
		// Every technique of the main weapon's class gets the class maximum skill points and is
		// upgraded before the class totals are recalculated.
		foreach (LWItemTechnique current3 in weaponClass.Techniques)
		{
			current3.SkillPoints = weaponClass.MaxSkillPoints;
			current3.ApplyUpgrade();
		}
		weaponClass.UpdateSkillPoints();
		weaponClass.ApplyMainHandTechniquesUpgrade();
		LWWeaponClass weaponClass2 = playerState.GetWeaponClass(equipment.SecondaryWeapon.WeaponClassId);
		foreach (LWItemTechnique current4 in weaponClass2.Techniques)
		{
			current4.SkillPoints = weaponClass2.MaxSkillPoints;
			current4.ApplyUpgrade();
		}
		weaponClass2.UpdateSkillPoints();
		weaponClass2.ApplyMainHandTechniquesUpgrade();
		LWWeaponClass weaponClass3 = playerState.GetWeaponClass("Combat/Weapons/Classes/SwordOfTheSun");
		LWItemPrototype lWItemPrototype = Resources.Load("Items/Gadgets/Petard") as LWItemPrototype;
		LWItemPrototype lWItemPrototype2 = Resources.Load("Items/Gadgets/Dust") as LWItemPrototype;
		// Both gadgets are instantiated with full stacks on every launch, but only presets 1 and
		// above put them on the belt.
		LWItem lWItem = lWItemPrototype.Instantiate();
		lWItem.StackCounter = lWItem.MaxStack;
		LWItem lWItem2 = lWItemPrototype2.Instantiate();
		lWItem2.StackCounter = lWItem2.MaxStack;
		// Presets raise all three stats to 15, 20 or 30, then refresh health, kai power and
		// endurance after the stats are set; higher presets also unlock and max more Sword of the
		// Sun techniques and apply more outfit and weapon upgrades.
		switch (level)
		{
		case 0:
			playerState.Strength = 15f;
			playerState.Dexterity = 15f;
			playerState.Intelligence = 15f;
			playerState.Health.Refresh(true);
			playerState.KaiPower.Refresh(true);
			playerState.Endurance.Refresh(true);
			// Techniques are indexed directly, so the Sword of the Sun class must have at least as
			// many techniques as the preset touches: one, two or three.
			weaponClass3.Techniques[0].SkillPoints = weaponClass3.MaxSkillPoints;
			weaponClass3.Techniques[0].ApplyUpgrade();
			break;
		case 1:
			playerState.Strength = 20f;
			playerState.Dexterity = 20f;
			playerState.Intelligence = 20f;
			playerState.Health.Refresh(true);
			playerState.KaiPower.Refresh(true);
			playerState.Endurance.Refresh(true);
			playerState.SetNumUnlockedTechniques(equipment.SwordOfTheSun, 2);
			weaponClass3.Techniques[0].SkillPoints = weaponClass3.MaxSkillPoints;
			weaponClass3.Techniques[0].ApplyUpgrade();
			weaponClass3.Techniques[1].SkillPoints = weaponClass3.MaxSkillPoints;
			weaponClass3.Techniques[1].ApplyUpgrade();
			equipment.UpgradeOutfit(2);
			equipment.MainWeapon.Upgrade();
			equipment.SecondaryWeapon.Upgrade();
			equipment.RangedWeapon.Upgrade();
			equipment.Belt.AddItem(lWItem);
			break;
		case 2:
		case 3:
			playerState.Strength = 30f;
			playerState.Dexterity = 30f;
			playerState.Intelligence = 30f;
			playerState.Health.Refresh(true);
			playerState.KaiPower.Refresh(true);
			playerState.Endurance.Refresh(true);
			playerState.SetNumUnlockedTechniques(equipment.SwordOfTheSun, 3);
			weaponClass3.Techniques[0].SkillPoints = weaponClass3.MaxSkillPoints;
			weaponClass3.Techniques[0].ApplyUpgrade();
			weaponClass3.Techniques[1].SkillPoints = weaponClass3.MaxSkillPoints;
			weaponClass3.Techniques[1].ApplyUpgrade();
			weaponClass3.Techniques[2].SkillPoints = weaponClass3.MaxSkillPoints;
			weaponClass3.Techniques[2].ApplyUpgrade();
			equipment.UpgradeOutfit(3);
			equipment.MainWeapon.Upgrade();
			equipment.MainWeapon.Upgrade();
			equipment.SecondaryWeapon.Upgrade();
			equipment.SecondaryWeapon.Upgrade();
			equipment.RangedWeapon.Upgrade();
			equipment.RangedWeapon.Upgrade();
			equipment.SwordOfTheSunProgression = 3;
			equipment.Belt.AddItem(lWItem);
			equipment.Belt.AddItem(lWItem2);
			break;
		}
		// Configuration happens after the player state is prepared and before the state machine
		// starts combat.
		instance.ConfigureCombatFromCheatsPage(sessionId);
		BookstandFsm.Instance.StartCombat();
	}

	private void OnLaunchMinigame(string sessionId, StorySchema.MinigameType minigameType)
	{
		// Unlike combat, a minigame launch applies no player-state changes between creating the
		// game and configuring the session.
		LWApplication instance = LWApplication.GetInstance();
		instance.CreateNewGame(-1, false);
		instance.ConfigureMinigameFromCheatsPage(sessionId, minigameType);
		BookstandFsm.Instance.StartMinigame();
	}

	private void OnLaunchShiantiCubeEditor()
	{
		Application.LoadLevel("CubeEditorScene");
	}

	/// <summary>
	/// Sort key pairing a created button with the two strings the comparer reads.
	/// </summary>
	private struct ButtonItemDesc
	{
		public Transform item;

		public string sceneName;

		public string sessionId;

		public ButtonItemDesc(Transform t, string s, string i)
		{
			this.item = t;
			this.sceneName = s;
			this.sessionId = i;
		}
	}
}
