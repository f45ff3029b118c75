using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Runtime.Serialization;

[Serializable][DoNotSerializePublic]
public class SaveState : IDeserializationCallback {
	
	// - serializable members --------------------------------------------------
	// mutable state
	[SerializeThis] PlayerState playerState;    //    player's data
	[SerializeThis] CurrentStoryState currentStoryState;   //    story browsing id and progress			
	[SerializeThis] Dictionary<string, DecidedStoryBranch> decidedStoryBranches;  // storyId@branchNodeId -> decided branch
	[SerializeThis] SerializableHashSet<string> combatEffectsEvaluated;  // remember which combat effects were already evaluated in given story node
	[SerializeThis] SerializableHashSet<string> wonCombats;   // set of combatNodeIds (as keys) that player has won on
	[SerializeThis] SerializableHashSet<string> lootedCombats;   // set of combatNodeIds (as keys) that player has already retrieved loot on
	[SerializeThis] HashSet<string> claimedLoots;   // set of lootNodeIds (as keys) that player has already claimed
	[SerializeThis] Dictionary<string, string> mapChoiceDestinations;   // map from storyId@mapNodeId to destination nodeId
	[SerializeThis] SerializableHashSet<string> visitedLocations;  // remebers which locations within game were already been visited
	[SerializeThis] SerializableHashSet<string> blockedLocations; // locations within game that were temporarily unaccessible during specific story branch	
	[SerializeThis] SerializableHashSet<string> unlockedVendors; // vendors that player has unlocked through certain choices in story
	[SerializeThis] string[] ambushSessionTags; // ambush session tags that are specific for current story location
	[SerializeThis] string[] ambushSessions; // ambush sessions that should be started in current story location (one is gotten for each ambush during that location), first item is the next ambush session
	[SerializeThis] SerializableHashSet<string> ambushCubePlayed; // which cubes in location were played
	[SerializeThis] Dictionary<string, PlayedMinigame> playedMinigames; // storyId@minigameNodeId -> played minigame data
	[SerializeThis] SerializableHashSet<string> fullscreenImages; // which images from fullscreen image trigger were already viewn
	[SerializeThis] int swordOfTheSunNextProgression; // index of upgrade (in user shader parameters list) that should be used for the cutscene when changing shader progression
	[SerializeThis] LootSet currentLoot; // loot available now
	[SerializeThis] string currentCombatNode; // current combat node (location, where fight takes place)
	[SerializeThis] string currentLocationAfterAmbush;
	[SerializeThis] string currentLocationId;
	[SerializeThis] Dictionary<string, Merchant> merchants; // name -> merchant
	[SerializeThis] bool alreadyMeditated;
	
	// runtime data
	[SerializeThis] string currentQuestObjectiveNodeId;
	string currentQuestObjective;
	[SerializeThis] int activeBookGuiWarnings; // 2 bits per flag - how much the status was changed > which icons animate in lower right corner of book GUI
	[SerializeThis] int newBookGuiWarnings;   // which of the icons should appear (from activeBookGuiWarnings) as a highlighted, ie. new
	[SerializeThis] bool consumablesInhibited; // forbid potions, bombs and whatnot in next combat
	[SerializeThis] Registry achievementRegistry;
	[SerializeThis] int[,] combatsWon; // per [act,difficulty]
	[SerializeThis] List<string> openSideQuests;
	[SerializeThis] List<string> newSideQuests;
	[SerializeThis] List<string> closedSideQuests;
	[SerializeThis] string currentMainQuestNode;
	// implementation -----------------------------------------------

	private SaveState() {
		Init_();
	}

	public SaveState(List<StorySchema.Icon> characterCreationChoices) {
		Init_();
		decidedStoryBranches = new Dictionary<string, DecidedStoryBranch>();      
		combatEffectsEvaluated = new SerializableHashSet<string>();
		wonCombats = new SerializableHashSet<string>();
		lootedCombats = new SerializableHashSet<string>();		
		claimedLoots = new SerializableHashSet<string>();
		mapChoiceDestinations = new Dictionary<string, string>();
		visitedLocations = new SerializableHashSet<string>();
		blockedLocations = new SerializableHashSet<string>();
		unlockedVendors = new SerializableHashSet<string>();
		ambushCubePlayed = new SerializableHashSet<string>();
		ambushSessionTags = new string[0];
		playedMinigames = new Dictionary<string, PlayedMinigame>();
		fullscreenImages = new SerializableHashSet<string>();
		playerState = new PlayerState(LWApplication.GetInstance().PlayerConfiguration.playerStatePath, characterCreationChoices);
		merchants = new Dictionary<string, Merchant>();
		alreadyMeditated = false;
		consumablesInhibited = false;
		hasUnlockedTechniqueInLastCombat = false;
		hasUnlockedWeaponMasteryInLastCombat = false;
		unlockedTechnique = null;
		combatsWon = new int[4, 3];
		openSideQuests = new List<string>();
		newSideQuests = new List<string>();
		closedSideQuests = new List<string>();
	}

	public void OnDeserialization(Object sender) {
		if(combatEffectsEvaluated == null)
			combatEffectsEvaluated = new SerializableHashSet<string>();
		if(decidedStoryBranches == null)
			decidedStoryBranches = new Dictionary<string, DecidedStoryBranch>();
		if(wonCombats == null)
			wonCombats = new SerializableHashSet<string>();
		if(lootedCombats == null)
			lootedCombats = new SerializableHashSet<string>();
		if(claimedLoots == null)
			claimedLoots = new SerializableHashSet<string>();
		if(mapChoiceDestinations == null)
			mapChoiceDestinations = new Dictionary<string, string>();
		if(visitedLocations == null)
			visitedLocations = new SerializableHashSet<string>();
		if(blockedLocations == null)
			blockedLocations = new SerializableHashSet<string>();
		if(unlockedVendors == null)
			unlockedVendors = new SerializableHashSet<string>();
		if(ambushCubePlayed == null)
			ambushCubePlayed = new SerializableHashSet<string>();
		if(ambushSessionTags == null)
			ambushSessionTags = new string[0];
		if(playedMinigames == null)
			playedMinigames = new Dictionary<string, PlayedMinigame>();
		if(fullscreenImages == null)
			fullscreenImages = new SerializableHashSet<string>();
		if(merchants == null)
			merchants = new Dictionary<string, Merchant>();
		if(combatsWon == null)
			combatsWon = new int[4, 3];
		if(openSideQuests == null)
			openSideQuests = new List<string>();
		if(newSideQuests == null)
			newSideQuests = new List<string>();
		if(closedSideQuests == null)
			closedSideQuests = new List<string>();
		
		playerState.OnDeserialization(sender);
		currentStoryState.OnDeserialization(sender);
		if(currentLoot != null)
			currentLoot.OnDeserialization(sender);
		foreach(Merchant merchant in merchants.Values) {
			merchant.OnDeserialization(sender);
		}
		if(!string.IsNullOrEmpty(currentQuestObjectiveNodeId))
			currentQuestObjective = LWApplication.GetInstance().GetQuestObjective(currentQuestObjectiveNodeId);
	}

	public PlayerState PlayerState { get { return playerState; } }   

	/// <summary>
	/// Current story state.
	/// </summary>
	/// <value>The current story state.</value>
	public CurrentStoryState CurrentStoryState {
		get {
			return currentStoryState;
		}
		set {
			currentStoryState = value;
		}
	}
	
	/// <summary>
	/// The active book GUI warnings flags.
	/// </summary>
	public int ActiveBookGuiWarnings {
		get { return activeBookGuiWarnings; }
		set { activeBookGuiWarnings = value; }
	}

	/// <summary>
	/// The new book GUI warnings flags.
	/// </summary>
	public int NewBookGuiWarnings {
		get { return newBookGuiWarnings; }
		set { newBookGuiWarnings = value; }
	}
	
	/// <summary>
	/// Consumables inhibition; currently always disabled.
	/// </summary>
	public bool ConsumablesInhibited {
		get { return false; }
		set {
			consumablesInhibited = false;
		}
	}

	/// <summary>
	/// Determines whether given branch node was decided.
	/// </summary>
	/// <returns><c>true</c> if branch was decided; otherwise, <c>false</c>.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="branchNodeId">Branch node identifier.</param>
	public bool IsBranchDecided(string storyId, string branchNodeId) {
		
		return decidedStoryBranches.ContainsKey(storyId + "@" + branchNodeId);
	}
	
	public List<DecidedStoryBranch> GetBranchChoiceData(string storyId) {
		List<DecidedStoryBranch> ret = new List<DecidedStoryBranch>();
		foreach(string key in decidedStoryBranches.Keys) {
			if(key.StartsWith(storyId + "@")) {
				ret.Add(decidedStoryBranches[key]);
			}
		}
		return ret;
	}
	
	public DecidedStoryBranch GetBranchChoiceData(string storyId, string branchNodeId) {
		return decidedStoryBranches[storyId + "@" + branchNodeId];
	}
	
	/// <summary>
	/// Sets branch node as decided.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="branchNodeId">Branch node identifier.</param>
	/// <param name="action">Action.</param>
	/// <param name="successStatus">Success status.</param>
	public void SetBranchDecided(string storyId, string branchNodeId, StorySchema.Icon action, string dest, bool successStatus) {
		decidedStoryBranches.Add(storyId + "@" + branchNodeId, new DecidedStoryBranch(action, dest, successStatus));
	}
	
	/// <summary>
	/// Determines whether given combat node effects were evaluated.
	/// </summary>
	/// <returns><c>true</c> if effect was evaluated; otherwise, <c>false</c>.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="combatNodeId">Combat node identifier.</param>
	public bool AreCombatEffectsEvaluated(string storyId, string combatNodeId) {
		return combatEffectsEvaluated.Contains(storyId + "@" + combatNodeId);
	}
	
	/// <summary>
	/// Sets combat node as effects evaluated.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="combatNodeId">Combat node identifier.</param>
	public void SetCombatEffectsEvaluated(string storyId, string combatNodeId) {
		combatEffectsEvaluated.Add(storyId + "@" + combatNodeId);
	}
	
	/// <summary>
	/// Determines whether given combat node was won.
	/// </summary>
	/// <returns><c>true</c> if node was won; otherwise, <c>false</c>.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="combatNodeId">Combat node identifier.</param>
	public bool IsCombatWon(string storyId, string combatNodeId) {
		return wonCombats.Contains(storyId + "@" + combatNodeId);
	}
	
	/// <summary>
	/// Determines whether given combat node was looted.
	/// </summary>
	/// <returns><c>true</c> if node was looted; otherwise, <c>false</c>.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="combatNodeId">Combat node identifier.</param>
	public bool IsCombatLooted(string storyId, string combatNodeId) {
		return lootedCombats.Contains(storyId + "@" + combatNodeId);
	}
	
	/// <summary>
	/// Sets combat node as won.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="combatNodeId">Combat node identifier.</param>
	public void SetCombatWon(string storyId, string combatNodeId) {
		wonCombats.Add(storyId + "@" + combatNodeId);
	}
	
	/// <summary>
	/// Sets combat node as looted.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="combatNodeId">Combat node identifier.</param>
	public void SetCombatLooted(string storyId, string combatNodeId) {
		lootedCombats.Add(storyId + "@" + combatNodeId);
	}
	
	/// <summary>
	/// Determines whether given loot node was claimed.
	/// </summary>
	/// <returns><c>true</c> if loot was claimed; otherwise, <c>false</c>.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="lootNodeId">Loot node identifier.</param>
	public bool IsLootClaimed(string storyId, string lootNodeId) {
		return claimedLoots.Contains(storyId + "@" + lootNodeId);
	}
	
	/// <summary>
	/// Sets loot node as claimed.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="lootNodeId">Loot node identifier.</param>
	public void SetLootClaimed(string storyId, string lootNodeId) {
		claimedLoots.Add(storyId + "@" + lootNodeId);
	}
	
	/// <summary>
	/// Gets the choice destination of given map node.
	/// </summary>
	/// <returns>Node id if there is a choice associated with given map node; null otherwise.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="mapNodeId">Map node identifier.</param>
	public string GetMapChoiceDestination(string storyId, string mapNodeId) {
		string ret;
		if(mapChoiceDestinations.TryGetValue(storyId + "@" + mapNodeId, out ret))
			return ret;
		return null;
	}
	
	/// <summary>
	/// Sets the choice destination of given map node.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="mapNodeId">Map node id.</param>
	/// <param name="destinationId">Chosen destination node id.</param>
	public void SetMapChoiceDestination(string storyId, string mapNodeId, string destinationId) {
		mapChoiceDestinations[storyId + "@" + mapNodeId] = destinationId;
	}
	
	#region Map position methods
	
	public bool IsLocationVisited(string mapName, string locName) {
		return visitedLocations.Contains(mapName + "@" + locName);
	}
	
	public bool IsLocationAccessible(string mapName, string locName) {
		string key = mapName + "@" + locName;
		return visitedLocations.Contains(key) && !blockedLocations.Contains(key);
	}

	public void BlockLocations(string mapName, params string[] locNames) {
		foreach(string locName in locNames) {
			blockedLocations.Add(mapName + "@" + locName);
		}
	}
	
	/// <summary>
	/// Play ambush cube based on a  descriptor.
	/// </summary>
	/// <param name="cubeDescriptor">Cube descriptor.</param>
	/// <returns><c>true</c> if the cube is marked as played now; <c>false</c> if it was already played.</returns>
	public bool PlayAmbushCube(string cubeDescriptor) {
		if(ambushCubePlayed.Contains(cubeDescriptor))
			return false;
		ambushCubePlayed.Add(cubeDescriptor);
		return true;
	}

	public void SetLocationVisited(string mapName, string locName) {
		visitedLocations.Add(mapName + "@" + locName);
	}
	
	public bool IsVendorUnlocked(string vendorId) {
		return unlockedVendors.Contains(vendorId);
	}
	
	public void SetVendorUnlocked(string vendorId) {
		unlockedVendors.Add(vendorId);
	}
	
	/// <summary>
	/// Sets location root ambushes session tags per current story location. Used to generate random combats at this location.
	/// </summary>
	/// <param name="tags">Tags.</param>
	public void SetAmbushSessionsTags(string[] tags) {
		if(!ambushSessionTags.SequenceEqual(tags)) {
			ambushSessions = null;
		}
		ambushSessionTags = tags;
	}
	
	/// <summary>
	/// Gets the random ambush id as specified by tags via SetAmbushSessionsTags().
	/// </summary>
	/// <returns>The session.</returns>
	public string GetAmbushSession() {
		List<string> sessions;
		if(ambushSessions == null || ambushSessions.Length == 0) {
			sessions = new List<string>();
			foreach(string tag in ambushSessionTags) {
				for(int i = 1; i <= 3; ++i)
					sessions.Add(string.Format("cmb_random_{0}_{1:D2}", tag, i));
			}
			sessions.RandomShuffle<string>();
		} else {
			sessions = ambushSessions.ToList<string>();
		}
		string ret = sessions[0];
		sessions.RemoveAt(0);
		sessions.Add(ret);		
		ambushSessions = sessions.ToArray();
		return ret;
	}
	
	#endregion
	
	public void UpdateQuestObjective(string nodeId) {
		string objectiveMessage = LWApplication.GetInstance().GetQuestObjective(nodeId);
		if(!string.IsNullOrEmpty(objectiveMessage)) {
			// possibly trigger notification
			if(this.currentQuestObjective != objectiveMessage)
				BookGuiManager.Instance.GetAchievementNotifier().NotifyNewQuestObjective();
			// update
			currentQuestObjectiveNodeId = nodeId;
			this.currentQuestObjective = objectiveMessage;
			JournalPage.RefreshObjective(objectiveMessage);
		}
	}
	
	/// <summary>
	/// Reloads resource restored throug de-serializations (typically translations)
	/// </summary>
	public void ReloadQuestObjective() {
		if(!string.IsNullOrEmpty(currentQuestObjectiveNodeId))
			currentQuestObjective = LWApplication.GetInstance().GetQuestObjective(currentQuestObjectiveNodeId);
	}

	public string GetQuestObjective() {
		return currentQuestObjective;
	}
	
	/// <summary>
	/// Determines wheter minigame was played.
	/// </summary>
	/// <returns><c>true</c> if minigame was played; otherwise, <c>false</c>.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="minigameNodeId">Minigame story node id.</param>
	public bool IsMinigamePlayed(string storyId, string minigameNodeId) {
		return playedMinigames.ContainsKey(storyId + "@" + minigameNodeId);
	}
	
	/// <summary>
	/// Gets the data about played minigame.
	/// </summary>
	/// <returns>The minigame data.</returns>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="minigameNodeId">Minigame story node id.</param>
	public PlayedMinigame GetMinigameData(string storyId, string minigameNodeId) {
		return playedMinigames[storyId + "@" + minigameNodeId];
	}

	/// <summary>
	/// Sets information about played minigame.
	/// </summary>
	/// <param name="storyId">Story identifier.</param>
	/// <param name="minigameNodeId">Minigame story node id.</param>
	/// <param name="type">Type.</param>
	/// <param name="succeeded">Succeeded.</param>
	public void SetMinigamePlayed(string storyId, string minigameNodeId, StorySchema.MinigameType type, bool succeeded, string dest) {
		playedMinigames.Add(storyId + "@" + minigameNodeId, new PlayedMinigame(type, succeeded, dest));
	}
	
	/// <summary>
	/// Determines whether given full-screen image was viewed (from full screen image story node)
	/// </summary>
	/// <returns><c>true</c> if full screen image was viewed; otherwise, <c>false</c>.</returns>
	/// <param name="imageId">Full-screen image id.</param>
	public bool IsFullPageImageViewed(string imageId) {
		return fullscreenImages.Contains(imageId);
	}
	
	/// <summary>
	/// Sets the full-screen image as already viewed.
	/// </summary>
	/// <param name="imageId">Full-screen image id.</param>
	public void SetFullPageImageViewed(string imageId) {
		fullscreenImages.Add(imageId);
	}
	
	/// <summary>
	/// Clears the full page image viewed.
	/// </summary>
	public void ClearFullPageImageViewed() {
		fullscreenImages.Clear();
	}

	public int SwordOfTheSunNextProgression {
		get { return swordOfTheSunNextProgression; }
		set { swordOfTheSunNextProgression = value; }
	}

	/// <summary>
	/// Sets the current loot from given loot outcome (null clears it).
	/// </summary>
	/// <param name="lootOutcome">Loot outcome.</param>
	public void SetCurrentLoot(StorySchema.OutcomeLoot lootOutcome) {
		if(lootOutcome == null) {
			currentLoot = null;
		} else if(currentLoot == null) {
			currentLoot = new LootSet(lootOutcome);
		} else if(currentLoot != null && currentLoot.outcome != lootOutcome) {
			throw new Exception("Another loot is currently set!");
		}
	}
	
	public void CreateCombatLootSet(LWCombatSession session) {
		if(currentLoot != null)
			throw new Exception("Another loot is currently set!");
		
		currentLoot = new LootSet(session);
	}
	
	public LootSet GetCurrentLootSet() {
		return currentLoot;
	}

	/// <summary>
	/// Sets the current combat node (location where dialogue provoking the combta starts).
	/// </summary>
	/// <value>The current combat node.</value>
	public string CurrentCombatNode {
		get {
			return currentCombatNode;
		}
		set {
			currentCombatNode = value;
		}
	}

	/// <summary>
	/// Sets the current location identifier after ambush (to return to it after combat).
	/// </summary>
	/// <value>The location identifier after ambush.</value>
	public string CurrentLocationAfterAmbush {
		get {
			return currentLocationAfterAmbush;
		}
		set {
			currentLocationAfterAmbush = value;
		}
	}
	
	public string CurrentLocationId {
		get { return currentLocationId; }
		set { currentLocationId = value; }
	}

	#region Novelty notifications
	public void SetTechniqueUnlocked(ItemTag weaponTag, LWItemTechnique technique) {
		// experience: normal techniques are only shown if no mastery was unlocked
		if(hasUnlockedWeaponMasteryInLastCombat)
			return;

		hasUnlockedTechniqueInLastCombat = true;
		unlockedWeaponTag = weaponTag;
		unlockedTechnique = technique;
	}
	public void SetWeaponMasteryUnlocked(ItemTag weaponTag) {
		hasUnlockedWeaponMasteryInLastCombat = true;
		unlockedWeaponTag = weaponTag;

		// weapon mastery supresses other techniques
		hasUnlockedTechniqueInLastCombat = false;
		unlockedTechnique = null;
	}
	
	bool hasUnlockedTechniqueInLastCombat;
	bool hasUnlockedWeaponMasteryInLastCombat;
	ItemTag unlockedWeaponTag;
	LWItemTechnique unlockedTechnique;

	public bool HasUnlockedTechniqueInLastCombat {
		get { return hasUnlockedTechniqueInLastCombat; }
	}
	public bool HasUnlockedWeaponMasteryInLastCombat {
		get { return hasUnlockedWeaponMasteryInLastCombat; }
	}
	public ItemTag UnlockedWeaponTag {
		get { return unlockedWeaponTag; }
	}
	public LWItemTechnique UnlockedTechnique {
		get { return unlockedTechnique; }
	}
	public void ClearUnlockNotifications() {
		this.hasUnlockedWeaponMasteryInLastCombat = false;
		this.hasUnlockedTechniqueInLastCombat = false;
		this.unlockedTechnique = null;
	}

	#endregion
	
	public Merchant GetMerchant(string name) {
		Merchant ret;
		if(!merchants.TryGetValue(name, out ret)) {
			ret = BookResourceManager.GetMerchantDescriptor(name).Instantiate();
            ret.name = name;
			merchants.Add(name, ret);
		}
		return ret;
	}
	
	public bool AlreadyMeditated() {
		return this.alreadyMeditated;
	}
	
	public void SetAlreadyMeditated(bool value) {
		alreadyMeditated = value;
	}

	public int CombatsWon(GameState.DifficultyLevel level) {
		return this.combatsWon[(int)LWApplication.GetInstance().GetCurrentAct() - 1, 1 + (int)level];
	}

	public int CombatsWon(LWApplication.Act act, GameState.DifficultyLevel level) {
		return this.combatsWon[(int)act - 1, 1 + (int)level];
	}

	public void IncreaseCombatsWon(GameState.DifficultyLevel level) {
		this.combatsWon[(int)LWApplication.GetInstance().GetCurrentAct() - 1, 1 + (int)level]++;
	}
	
	public void IncreaseCombatsWon(LWApplication.Act act, GameState.DifficultyLevel level) {
		if(act != LWApplication.Act.NULL)
			this.combatsWon[(int)act - 1, 1 + (int)level]++;
	}

	public void OpenSideQuest(string quest) {
		if(!closedSideQuests.Contains(quest) && !openSideQuests.Contains(quest)) {
			openSideQuests.Add(quest);
			newSideQuests.Add(quest);
		}
	}
	
	public void CloseSideQuest(string quest) {
		newSideQuests.Remove(quest);
		openSideQuests.Remove(quest);
		if(!closedSideQuests.Contains(quest))
			closedSideQuests.Add(quest);
	}
	
	public bool oldSideQuestQueried;
	public bool IsSideQuestOpen(string quest) {
		bool ret = openSideQuests.Contains(quest);
		if(ret) {
			if(newSideQuests.Contains(quest))
				newSideQuests.Remove(quest);
			else
				oldSideQuestQueried = true;
		}
		
		return ret;
	}
	
	public string CurrentMainQuestNode {
		get { return currentMainQuestNode; }
		set { currentMainQuestNode = value; }
	}
	
	// - help methods ----------------------------------------------------------
	void Init_() {
		currentStoryState = null;
		swordOfTheSunNextProgression = -1;
		currentLoot = null;       
		currentCombatNode = null;
		currentLocationAfterAmbush = null;
		currentLocationId = null;
		newBookGuiWarnings = 0;
		activeBookGuiWarnings = 0;
	}
	
	public void ApplyCompatibilityFixes(int serializationVersion) {
		if(serializationVersion < 82)
			SetAlreadyMeditated(false);
		
		if(serializationVersion < 83 && achievementRegistry != null && achievementRegistry.GetBool("CombatSimplifiedInActOne", false)) {
			this.combatsWon[0, 0] = 1;
		}

		this.achievementRegistry = null;
		
		if(serializationVersion < 84) {
			playerState.GetWeaponClass(playerState.Equipment.SwordOfTheSun.WeaponClassId).ReistantiateTechnique(1);
		}
	}
}
