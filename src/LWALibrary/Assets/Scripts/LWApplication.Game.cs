using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/*
 * The game part of the application: the save slots, the game being played (and its save, player and story),
 * the codex and quest databases, and the set-up of the combats and minigames launched from the book.
 * Each slot is a GameState serialized in persistentDataPath; the slots' metadata, the codex unlocks and
 * the cloud backup state are saved with the global settings.
 */
public partial class LWApplication
{
	/// <summary>
	/// The player's set-up: the prototype the new player states are built from, and the wolf's coat.
	/// </summary>
	public class PlayerConfig
	{
		public readonly string playerStatePath;
		public readonly bool blackWolf;

		public PlayerConfig(Registry settings)
		{
			playerStatePath = settings.GetString("Common/PlayerConfiguration/PlayerStatePath", string.Empty);
			blackWolf = settings.GetBool("Common/PlayerConfiguration/BlackWolf", false);
		}
	}

	// - serialized with the global settings -----------------------------------
	[SerializeThis]
	SaveSlot[] slots;
	[SerializeThis]
	int currentSelectedSlot;
	[SerializeThis]
	bool gameRecoveryLocked;
	[SerializeThis]
	int gamesFinished;
	[SerializeThis]
	bool hasShownSommersackPopup;
	[SerializeThis]
	SerializableHashSet<string> unlockedCodexEntries;
	[SerializeThis]
	bool cloudDataMigrated;
	[SerializeThis]
	Guid lastSentBackupId;

	// - runtime data -----------------------------------------------------------
	GameState currentGame;
	GameState.DifficultyLevel currentSelectedSlotDifficulty;
	TimeSpan loadedPlayTime;
	List<StorySchema.Icon> characterCreationChoices;
	PlayerConfig playerConfiguration;
	CodexSchema.Codex codex;
	QuestSchema.Quests quests;
	bool fromCheatsPage;
	bool reopenGameSettings;
	bool playFinalCredits;
	float savedGUIVolume;

	#region Global state
	public static string GetDebugSavegamesDir()
	{
		return Path.Combine(Application.persistentDataPath, "DebugSavegames");
	}

	public static T CloneObject<T>(T source) where T : class
	{
		string serialized = Serialization.UnitySerializer.JSONSerialize(source);
		using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serialized)))
			return Serialization.UnitySerializer.JSONDeserialize<T>(stream);
	}

	public bool CloudDataMigrated
	{
		get { return cloudDataMigrated; }
		set { cloudDataMigrated = value; }
	}

	public Guid LastSentBackupId
	{
		get { return lastSentBackupId; }
		set { lastSentBackupId = value; }
	}

	public bool HasShownSommersackPopup
	{
		get { return hasShownSommersackPopup; }
		set { hasShownSommersackPopup = value; }
	}

	public int GetGamesFinished()
	{
		return gamesFinished;
	}

	public void IncrementGamesFinished()
	{
		++gamesFinished;
		SerializeGlobalSettings();
	}

	public bool FromCheatsPage
	{
		get { return fromCheatsPage; }
		set { fromCheatsPage = value; }
	}

	public bool ReopenGameSettings
	{
		get { return reopenGameSettings; }
		set { reopenGameSettings = value; }
	}

	public bool PlayFinalCredits
	{
		get { return playFinalCredits; }
		set { playFinalCredits = value; }
	}

	public float SavedGUIVolume
	{
		get { return savedGUIVolume; }
		set { savedGUIVolume = value; }
	}

	public List<StorySchema.Icon> CharacterCreationChoices
	{
		get { return characterCreationChoices; }
		set { characterCreationChoices = value; }
	}

	public PlayerConfig PlayerConfiguration
	{
		get
		{
			if (playerConfiguration == null)
				playerConfiguration = new PlayerConfig(settings);
			return playerConfiguration;
		}
	}

	public int GetQualityLevel()
	{
		return QualitySettings.GetQualityLevel();
	}

	public string GetNewUniqueName(string prototypeName)
	{
		return string.Format("{0}_{1}", prototypeName, Guid.NewGuid().ToString("N"));
	}
	#endregion

	#region Current game
	public GameState CurrentGame
	{
		get { return currentGame; }
	}

	public SaveState CurrentSave
	{
		get { return currentGame.CurrentSave; }
	}

	public PlayerState CurrentPlayerState
	{
		get { return currentGame.CurrentSave.PlayerState; }
	}

	public StorySchema.Story CurrentStory
	{
		get { return currentGame.CurrentStory; }
		set { currentGame.CurrentStory = value; }
	}

	public StorySchema.Story CurrentSideQuestsStory
	{
		get { return currentGame.CurrentSideQuestsStory; }
		set { currentGame.CurrentSideQuestsStory = value; }
	}

	public Dictionary<string, string> CurrentStoryLocalizedText
	{
		get { return currentGame.CurrentStoryLocalizedText; }
	}

	public CurrentStoryState CurrentStoryState
	{
		get { return currentGame.CurrentStoryState; }
		set { currentGame.CurrentStoryState = value; }
	}

	/// <summary>
	/// Starts a new game on the given slot (-1: a game kept in memory only, e.g. from the cheats page),
	/// with the choices of the character creation or, without them, the player's default choices.
	/// </summary>
	public void CreateNewGame(int slot, bool useCharacterCreationChoices = false)
	{
		currentSelectedSlot = slot;
		loadedPlayTime = TimeSpan.Zero;

		currentGame = new GameState(useCharacterCreationChoices ? characterCreationChoices : null);
		currentGame.SetCreationDate();
		if (slot >= 0)
		{
			currentGame.SourceFile = SaveSlot.MakeFullPathName(slot);
			if (Debug.isDebugBuild)
			{
				currentGame.CustomStoryId = settings.GetString(string.Format("Book/Debug/Slot{0:D}/CustomStory", slot + 1), string.Empty);
			}
		}
	}

	/// <summary>
	/// Loads the game saved in the given slot; CurrentGame is null afterwards if the file could not be read.
	/// </summary>
	public IEnumerator LoadGameAsync(int slot)
	{
		SaveSlot slotInfo = slots[slot];
		currentGame = null;
		yield return null;

		GameState game = DeserializeFromJSONFile<GameState>(slotInfo.FullPathName, false);
		if (game == null || game.CurrentSave == null)
		{
			Log.LogWarning("Corrupted game in slot {0}", slot);
			yield break;
		}
		yield return null;

		game.SourceFile = slotInfo.FullPathName;
		currentGame = game;
		currentSelectedSlot = slot;
		loadedPlayTime = slotInfo.PlayTime;
	}

	public void ClearCurrentGame()
	{
		currentGame = null;
		loadedPlayTime = TimeSpan.Zero;
	}

	/// <summary>
	/// Writes the current game in its slot (with the slot's metadata) and the global settings.
	/// </summary>
	public void SerializeAll()
	{
		if (currentGame != null && currentSelectedSlot >= 0)
		{
			SaveSlot slot = slots[currentSelectedSlot];
			SerializeToJSONFile(slot.FullPathName, currentGame);
			UpdateSlotMetadata(slot, currentGame);
			slot.SavedTime = DateTime.Now;
			slot.PlayTime = loadedPlayTime + TimeManager.Instance.PlayTime;
		}
		SerializeGlobalSettings();
	}

	/// <summary>
	/// Applies a change to the game as it was last saved in its slot (the game in memory is changed by the caller).
	/// </summary>
	public void FixCurrentSerializedGame(Action<GameState> fix)
	{
		if (currentSelectedSlot < 0 || slots[currentSelectedSlot].IsEmpty)
			return;

		string path = slots[currentSelectedSlot].FullPathName;
		GameState savedGame = DeserializeFromJSONFile<GameState>(path, false);
		if (savedGame == null)
			return;

		fix(savedGame);
		SerializeToJSONFile(path, savedGame);
	}

	public string GetOwnerNode(StorySchema.Outcome outcome)
	{
		string nodeId = CurrentStory.GetOwnerNode(outcome);
		if (nodeId == null && CurrentSideQuestsStory != null)
			nodeId = CurrentSideQuestsStory.GetOwnerNode(outcome);
		return nodeId;
	}

	partial void GetCurrentStoryAct(ref Act act)
	{
		string storyId = null;
		if (currentGame != null && currentGame.CurrentStory != null)
			storyId = currentGame.CurrentStory.storyId;
		else if (currentGame != null && currentGame.CurrentSave != null && currentGame.CurrentStoryState != null)
			storyId = currentGame.CurrentStoryState.StoryId;

		if (!string.IsNullOrEmpty(storyId))
			act = GetStoryAct(storyId);
		else if (currentGame != null)
			act = Act.Act1; // a game that has not opened its story yet (a combat of the cheats page) is at the start
	}

	Act GetStoryAct(string storyId)
	{
		string act = settings.GetString(string.Format("Book/Story/{0}/Act", storyId), Act.NONE.ToString());
		return (Act)Enum.Parse(typeof(Act), act);
	}

	string GetStoryTitle(string storyId)
	{
		StorySchema.Story story;
		if (currentGame != null && currentGame.CurrentStory != null && currentGame.CurrentStory.storyId == storyId)
		{
			story = currentGame.CurrentStory;
			if (story.titlepage != null)
				return story.titlepage.Value;
			return storyId;
		}

		string path = string.Format("Story/{0}", storyId);
		story = BookResourceManager.LoadResourceFromXML<StorySchema.Story>(path);
		if (story == null || story.titlepage == null)
			return storyId;
		StorySchema.StoryText storyText = BookResourceManager.LoadLocalizedResourceFromXML<StorySchema.StoryText>(path);
		foreach (StorySchema.LocalizedText lt in storyText.localizedText)
		{
			if (lt.id == story.titlepage.localizedText.id)
				return lt.Value;
		}
		return storyId;
	}
	#endregion

	#region Slots
	public int CurrentSelectedSlot
	{
		get { return currentSelectedSlot; }
		set { currentSelectedSlot = value; }
	}

	public GameState.DifficultyLevel CurrentSelectedSlotDifficulty
	{
		get { return currentSelectedSlotDifficulty; }
		set { currentSelectedSlotDifficulty = value; }
	}

	public int GetMaxSlots()
	{
		return slots.Length;
	}

	public SlotInfo GetSlotInfo(int slot)
	{
		return slots[slot];
	}

	/// <summary>
	/// Reads again the metadata of a slot from its saved game.
	/// </summary>
	/// <returns><c>false</c> if the saved game is corrupted.</returns>
	public bool UpdateSlotMetadataFromDisk(int slot)
	{
		SaveSlot slotInfo = slots[slot];
		GameState game = DeserializeFromJSONFile<GameState>(slotInfo.FullPathName, false);
		if (game == null || game.CurrentSave == null)
			return false;

		UpdateSlotMetadata(slotInfo, game);
		slotInfo.SavedTime = File.GetLastWriteTime(slotInfo.FullPathName);
		SerializeGlobalSettings();
		return true;
	}

	public void MarkSlotAsCorrupted(int slot)
	{
		slots[slot].SerializationVersion = -1;
		SerializeGlobalSettings();
	}

	public void DeleteGame(SlotInfo slotInfo)
	{
		if (File.Exists(slotInfo.FullPathName))
			File.Delete(slotInfo.FullPathName);
		slots[slotInfo.Id] = new SaveSlot(slotInfo.Id);
		SerializeGlobalSettings();
	}

	/// <summary>
	/// Puts a saved game from the debug savegames folder in a slot.
	/// </summary>
	public void UseDebugSavegame(string debugSavegamePath, int slot)
	{
		File.Copy(debugSavegamePath, SaveSlot.MakeFullPathName(slot), true);
		slots[slot] = new SaveSlot(slot);
		UpdateSlotMetadataFromDisk(slot);
	}

	void UpdateSlotMetadata(SaveSlot slot, GameState game)
	{
		string storyId = game.CurrentStoryState.StoryId;
		slot.ActNumber = GetStoryAct(storyId).ToString().Replace("Act", string.Empty);
		slot.ChapterTitle = GetStoryTitle(storyId);
		slot.Gold = game.CurrentSave.PlayerState.Equipment.Gold;
		slot.SerializationVersion = game.SerializationVersion;
	}
	#endregion

	#region Game recovery
	/// <summary>
	/// Set while a game is being loaded: if the application dies meanwhile, the game is not recovered automatically next time.
	/// </summary>
	public void LockGameRecovery()
	{
		gameRecoveryLocked = true;
		SerializeGlobalSettings();
	}

	public void UnlockGameRecovery()
	{
		gameRecoveryLocked = false;
		SerializeGlobalSettings();
	}

	public bool IsGameRecoveryEnabled()
	{
		return !gameRecoveryLocked;
	}

	public void ResetGameRecoveryStatus()
	{
		gameRecoveryLocked = false;
	}
	#endregion

	#region Codex and quests
	public CodexSchema.Codex CurrentCodex
	{
		get
		{
			if (codex == null)
				codex = BookResourceManager.LoadLocalizedResourceFromXML<CodexSchema.Codex>("Codex");
			return codex;
		}
	}

	public bool HasUnlockedCodexEntry(string key)
	{
		return unlockedCodexEntries.Contains(key);
	}

	public void UnlockCodexEntry(string key)
	{
		unlockedCodexEntries.Add(key);
	}

	public string GetQuestObjective(string nodeId)
	{
		if (quests == null)
			quests = BookResourceManager.LoadLocalizedResourceFromXML<QuestSchema.Quests>("Quests");
		if (quests == null)
			return null;
		return quests.GetQuestObjective(nodeId);
	}

	/// <summary>
	/// Reloads the localized texts after a change of language.
	/// </summary>
	public void ReloadLocalizedDatabase()
	{
		GUILocalization.Instance.ReloadLocalizedDatabase();
		ItemTechniquesStringsSchema.ItemTechniquesStrings.ReloadLocalizedDatabase();
		LWItemsStrings.instance.ReloadLocalizedDatabase();
		codex = null;
		quests = null;

		if (currentGame != null && currentGame.CurrentStory != null)
		{
			StorySchema.Story story = currentGame.CurrentStory;
			Dictionary<string, string> localizedText = currentGame.CurrentStoryLocalizedText;
			localizedText.Clear();
			StorySchema.StoryText storyText = BookResourceManager.LoadLocalizedResourceFromXML<StorySchema.StoryText>(string.Format("Story/{0}", story.storyId));
			foreach (StorySchema.LocalizedText lt in storyText.localizedText)
				localizedText[lt.id] = lt.Value;
			if (currentGame.CurrentSideQuestsStory != null)
			{
				storyText = BookResourceManager.LoadLocalizedResourceFromXML<StorySchema.StoryText>(string.Format("Story/{0}-SideQuests", story.mapName));
				foreach (StorySchema.LocalizedText lt in storyText.localizedText)
					localizedText[lt.id] = lt.Value;
			}
			story.ClearParagraphs();
			currentGame.CurrentSave.ReloadQuestObjective();
		}
	}
	#endregion

	#region Combat and minigame set-up
	/// <summary>
	/// Prepares the combat of a story node (or, without one, a combat whose session is set by the caller).
	/// </summary>
	public void ConfigureCombat(StorySchema.OutcomeCombat combat = null)
	{
		SaveState save = currentGame.CurrentSave;
		save.CurrentLocationAfterAmbush = null;
		currentGame.CurrentCombatSessionArenaOverride = null;
		if (combat != null)
		{
			save.CurrentCombatNode = GetOwnerNode(combat);
			currentGame.CurrentCombatSessionName = GetCombatSessionName(combat);
			currentGame.CurrentCombatSessionInitiative = (GameState.CombatSessionInitiative)combat.initiative;
			currentGame.CurrentCombatSessionModifiers = combat.modifiers;
		}
		else
		{
			save.CurrentCombatNode = null;
			currentGame.CurrentCombatSessionName = null;
			currentGame.CurrentCombatSessionInitiative = GameState.CombatSessionInitiative.LoneWolfCalm;
			currentGame.CurrentCombatSessionModifiers = null;
		}
	}

	public void ConfigureCombatFromCheatsPage(string sessionId)
	{
		fromCheatsPage = true;
		ConfigureCombat();
		currentGame.CurrentCombatSessionName = sessionId;
	}

	/// <summary>
	/// Prepares a random combat met on the map, on the way to the given location.
	/// </summary>
	public void ConfigureAmbushCombat(GameState.CombatSessionInitiative initiative, string locationId, string arenaOverride, string combatSession)
	{
		SaveState save = currentGame.CurrentSave;
		save.CurrentCombatNode = null;
		save.CurrentLocationAfterAmbush = locationId;
		currentGame.CurrentCombatSessionName = combatSession;
		currentGame.CurrentCombatSessionInitiative = initiative;
		currentGame.CurrentCombatSessionModifiers = null;
		currentGame.CurrentCombatSessionArenaOverride = arenaOverride;
	}

	/// <summary>
	/// Builds the combat session configured for the coming combat, with its modifiers and its loot.
	/// </summary>
	public LWCombatSession ConfigureCombatSession()
	{
		string path = string.Format("Combat/CombatSessions/{0}", currentGame.CurrentCombatSessionName);
		LWCombatSession prototype = Resources.Load(path, typeof(LWCombatSession)) as LWCombatSession;
		if (prototype == null)
			throw new Exception(string.Format("Combat session {0} could not be found!", path));

		LWCombatSession session = UnityEngine.Object.Instantiate(prototype) as LWCombatSession;
		session.ApplyModifiers(currentGame);
		currentGame.CurrentCombatSession = session;
		currentGame.CurrentSave.CreateCombatLootSet(session);
		return session;
	}

	public void ConfigureMinigameFromButton(StorySchema.OutcomeMinigame minigame)
	{
		StorySchema.MinigameSession session = minigame.session;
		session.nodeId = GetOwnerNode(minigame);
		session.isLaunchedFromMultiChoice = false;
		session.isWon = false;

		currentGame.CurrentSave.CurrentLocationAfterAmbush = null;
		currentGame.CurrentMinigameSession = session;
	}

	public void ConfigureMinigameFromCheatsPage(string descriptor, StorySchema.MinigameType type)
	{
		fromCheatsPage = true;

		StorySchema.MinigameSession session = new StorySchema.MinigameSession();
		session.type = type;
		session.descriptor = descriptor;
		currentGame.CurrentMinigameSession = session;
	}

	/// <summary>
	/// Prepares a Shianti cube met on the map, on the way to the given location.
	/// </summary>
	public void ConfigureAmbushCube(string cubeDescriptor, string locationId)
	{
		StorySchema.MinigameSession session = new StorySchema.MinigameSession();
		session.type = StorySchema.MinigameType.ShiantiCube;
		session.descriptor = cubeDescriptor;

		SaveState save = currentGame.CurrentSave;
		save.CurrentCombatNode = null;
		save.CurrentLocationAfterAmbush = locationId;
		currentGame.CurrentMinigameSession = session;
	}

	string GetCombatSessionName(StorySchema.OutcomeCombat combat)
	{
		if (combat.alternatives != null)
		{
			foreach (StorySchema.CombatSessionAlternative alternative in combat.alternatives)
			{
				if (ScriptEvaluator.GetInstance().EvaluateCondition(alternative.condition))
					return alternative.session;
			}
		}
		return combat.session;
	}
	#endregion

	partial void InitGameSettings_()
	{
		slots = null;
		currentSelectedSlot = -1;
		gameRecoveryLocked = false;
		gamesFinished = 0;
		hasShownSommersackPopup = false;
		unlockedCodexEntries = new SerializableHashSet<string>();
		cloudDataMigrated = false;
		lastSentBackupId = Guid.Empty;
		currentSelectedSlotDifficulty = GameState.DifficultyLevel.Normal;
	}

	partial void CopyGameSettings(LWApplication stored)
	{
		currentSelectedSlot = stored.currentSelectedSlot;
		gameRecoveryLocked = stored.gameRecoveryLocked;
		gamesFinished = stored.gamesFinished;
		hasShownSommersackPopup = stored.hasShownSommersackPopup;
		unlockedCodexEntries = stored.unlockedCodexEntries;
		cloudDataMigrated = stored.cloudDataMigrated;
		lastSentBackupId = stored.lastSentBackupId;

		int maxSlots = settings.GetInt("Common/LWApplication/MaxSlots", 3);
		slots = new SaveSlot[maxSlots];
		for (int i = 0; i < maxSlots; ++i)
		{
			if (stored.slots != null && i < stored.slots.Length && stored.slots[i] != null)
				slots[i] = stored.slots[i];
			else
				slots[i] = new SaveSlot(i);
		}
	}
}
