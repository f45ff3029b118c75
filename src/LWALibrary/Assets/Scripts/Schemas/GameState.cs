/*
 * Keeps a player's persistent progress as a chain of SaveState snapshots (chapter start, map
 * checkpoint, checkpoint, recovery, and an unpersisted temp checkpoint) plus a working currentSave
 * that gameplay reads and changes through the delegating story methods. Each Save method clones
 * currentSave into its own snapshot and every snapshot below it, then serializes everything; each
 * Revert method clones a chosen snapshot back down the chain into currentSave. Only SerializeThis
 * fields are persisted, so OnDeserialization queues a version check, the snapshots, compatibility
 * fixes and finally RevertToRecovery, which rebuilds currentSave from recoverySave. Session data
 * such as combat, minigame and story fields lives only in memory.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
[DoNotSerializePublic]
public class GameState : IDeserializationCallback
{
	/// <summary>
	/// Persisted as the int difficultyLevel, so Normal being 0 means a zeroed field reads as
	/// Normal.
	/// </summary>
	public enum DifficultyLevel
	{
		Easy = -1,
		Normal = 0,
		Hard = 1,
	}
	/// <summary>
	/// Held only in a non-serialized field, so a fresh instance reads LoneWolfCalm, the first
	/// member.
	/// </summary>
	public enum CombatSessionInitiative { LoneWolfCalm, LoneWolfRage, LoneWolfInCombat, LoneWolfAmbush,
		LoneWolfFinalBattle, Enemies, EnemiesInCombat, EnemiesFinalBattle, MapAmbush,
		MeditationAmbush }
	
	/// <summary>
	/// Strip the game state from data that is not necessary anymore to serialize/deserialize.
	/// </summary>
	/// <returns>The optimized game state.</returns>
	/// <param name="original">Original.</param>
	public static byte[] StripGameState(byte[] original)
	{
		GameState state = null;
		// If the JSON does not deserialize to a GameState, state stays null and the input array is
		// returned unchanged at the end.
		using (var ms = new System.IO.MemoryStream(original))
		{
			object o = Serialization.UnitySerializer.JSONDeserialize<object>(ms);
			state = o as GameState;
		}

		// Each non-null snapshot is stripped in place. A null mapCheckpointSave passes silently,
		// matching OnDeserialization which also skips it; the other snapshots only log a warning
		// when null.
		if (state != null)
		{
			if (state.chapterStartSave != null)
			{
				StripSaveState(state.chapterStartSave);
			}
			else
			{
				Log.LogWarning("chapter start save is null!");
			}

			if (state.mapCheckpointSave != null)
			{
				StripSaveState(state.mapCheckpointSave);
			}

			if (state.checkpointSave != null)
			{
				StripSaveState(state.checkpointSave);
			}
			else
			{
				Log.LogWarning("checkpoint save is null!");
			}

			if (state.recoverySave != null)
			{
				StripSaveState(state.recoverySave);
			}
			else
			{
				Log.LogWarning("recovery save is null!");
			}
			// The whole modified state is re-serialized, and the string goes through a
			// StreamWriter, which encodes UTF-8 by default. Flush pushes buffered characters into
			// the MemoryStream before Close, and ToArray still works on a closed MemoryStream.
			string serializedString = Serialization.UnitySerializer.JSONSerialize(state);
			System.IO.MemoryStream mem = new System.IO.MemoryStream();
			System.IO.StreamWriter writer = new System.IO.StreamWriter(mem);
			writer.Write(serializedString);
			writer.Flush();
			writer.Close();
			return mem.ToArray();
		}
		// Reached only when deserialization did not yield a GameState.
		return original;
	}

	/// <summary>
	/// Mutates the given snapshot in place: its story state is flagged invalid, viewed full-page
	/// images are cleared and page descriptors dropped. saveState and its CurrentStoryState must be
	/// non-null.
	/// </summary>
	public static void StripSaveState(SaveState saveState)
	{
		saveState.CurrentStoryState.ForceInvalid = true;
		saveState.ClearFullPageImageViewed();
		saveState.CurrentStoryState.PageDescriptors = null;
	}

	#region Save/Load
	/// <summary>
	/// Private parameterless constructor; Init_ gives the unserialized fields known defaults.
	/// Tutorial flags and shownTutorials are left for deserialized data to fill.
	/// </summary>
	private GameState()
	{
		Init_();
	}

	/// <summary>
	/// New-game path: difficulty comes from the selected slot, every tutorial category is enabled,
	/// and currentSave is built from the character creation choices. The snapshots stay null until
	/// SaveChapterStart runs. Stamping the current serialization version means a later load sees no
	/// mismatch.
	/// </summary>
	public GameState(List<StorySchema.Icon> characterCreationChoices)
	{
		Init_();

		difficultyLevel = (int)LWApplication.GetInstance().CurrentSelectedSlotDifficulty;
		showTutorialsBook = true;
		showTutorialsCombat = true;
		showTutorialsLockpicking = true;
		showTutorialsShantiCube = true;
		shownTutorials = new SerializableHashSet<string>();
		currentSave = new SaveState(characterCreationChoices);

		serializationVersion = LWApplication.GetInstance().Settings.GetInt("Common/GameState/SerializationVersion");
	}

	// This callback is called after DEserialization, so one can adjust for changes in the version of the game state
	public void OnDeserialization(object sender)
	{
		// Order matters. The version warning runs first, then the snapshots, then compatibility
		// fixes that read the snapshots, and RevertToRecovery last, so the unpersisted currentSave
		// and tempCheckpointSave become clones of the already-fixed recoverySave. Only
		// mapCheckpointSave is skipped when null.
		DeserializationQueue.Append(sender, () => this.PreDeserializationCompatibilityFixes());

		DeserializationQueue.Append(sender, this.chapterStartSave);
		if (this.mapCheckpointSave != null)
		{
			DeserializationQueue.Append(sender, this.mapCheckpointSave);
		}
		DeserializationQueue.Append(sender, this.checkpointSave);
		DeserializationQueue.Append(sender, this.recoverySave);

		DeserializationQueue.Append(sender, () => this.ApplyCompatibilityFixes());
		DeserializationQueue.Append(sender, () => this.RevertToRecovery());
	}

	/// <summary>
	/// Only logs the mismatch; all changes happen later in ApplyCompatibilityFixes.
	/// </summary>
	private void PreDeserializationCompatibilityFixes()
	{
		var currentSerializationVersion = LWApplication.GetInstance().Settings.GetInt("Common/GameState/SerializationVersion");
		if (this.serializationVersion != currentSerializationVersion)
		{
			Log.LogWarning("Wrong game serialization version: {0:D}, expected: {1:D}", this.serializationVersion, currentSerializationVersion);
		}
	}

	/// <summary>
	/// Runs whenever the stored and configured versions differ, older or newer. Each non-null
	/// snapshot fixes itself from the old version number, then GameState-level fixes apply, and the
	/// version is raised so the fixes do not repeat.
	/// </summary>
	private void ApplyCompatibilityFixes()
	{
		var currentSerializationVersion = LWApplication.GetInstance().Settings.GetInt("Common/GameState/SerializationVersion");
		if (this.serializationVersion != currentSerializationVersion)
		{
			Log.LogWarning("Wrong game serialization version: {0:D}, expected: {1:D}", this.serializationVersion, currentSerializationVersion);

			if (this.recoverySave != null)
			{
				this.recoverySave.ApplyCompatibilityFixes(this.serializationVersion);
			}
			if (this.mapCheckpointSave != null)
			{
				this.mapCheckpointSave.ApplyCompatibilityFixes(this.serializationVersion);
			}
			if (this.checkpointSave != null)
			{
				this.checkpointSave.ApplyCompatibilityFixes(this.serializationVersion);
			}
			if (this.chapterStartSave != null)
			{
				this.chapterStartSave.ApplyCompatibilityFixes(this.serializationVersion);
			}

			// Applies only below 84, e.g. a save stored at 80 but not one at 84. It enables Shanti
			// Cube tutorials, resets difficulty to Normal and forces the difficulty popup. It also
			// moves each snapshot's legacy ranged projectile level into the per-weapon-class
			// setting. chapterStartSave, checkpointSave and recoverySave are dereferenced here
			// without a null check, so they must exist.
			if (this.serializationVersion < 84)
			{
				this.showTutorialsShantiCube = true;
				this.CurrentDifficultyLevel = DifficultyLevel.Normal;
				this.forceDifficultyPopup = true;

				chapterStartSave.PlayerState.Equipment.SetProjectileLevel(chapterStartSave.PlayerState.Equipment.RangedWeapon.WeaponClassId, 
				                                                          chapterStartSave.PlayerState.Equipment.RangedWeapon.GetLegacyProjectileLevel());
				if (mapCheckpointSave != null)
				{
					mapCheckpointSave.PlayerState.Equipment.SetProjectileLevel(mapCheckpointSave.PlayerState.Equipment.RangedWeapon.WeaponClassId, 
				                                                           mapCheckpointSave.PlayerState.Equipment.RangedWeapon.GetLegacyProjectileLevel());
				}
				checkpointSave.PlayerState.Equipment.SetProjectileLevel(checkpointSave.PlayerState.Equipment.RangedWeapon.WeaponClassId, 
				                                                        checkpointSave.PlayerState.Equipment.RangedWeapon.GetLegacyProjectileLevel());
				recoverySave.PlayerState.Equipment.SetProjectileLevel(recoverySave.PlayerState.Equipment.RangedWeapon.WeaponClassId, 
				                                                      recoverySave.PlayerState.Equipment.RangedWeapon.GetLegacyProjectileLevel());
			}

			// After this, the next serialize writes the current version, so a reload does not
			// repeat the fixes.
			this.serializationVersion = currentSerializationVersion;
		}
	}

	/// <summary>
	/// Not serialized; Init_ sets it to an empty string.
	/// </summary>
	public string SourceFile
	{
		get { return sourceFile; }
		set { sourceFile = value; }
	}
	#endregion

	#region Tutorials
	public bool ShowTutorialsBook
	{
		get { return showTutorialsBook; }
		set { showTutorialsBook = value; }
	}

	public bool ShowTutorialsCombat
	{
		get { return showTutorialsCombat; }
		set { showTutorialsCombat = value; }
	}

	public bool ShowTutorialsLockpicking
	{
		get { return showTutorialsLockpicking; }
		set { showTutorialsLockpicking = value; }
	}

	public bool ShowTutorialsShantiCube
	{
		get { return showTutorialsShantiCube; }
		set { showTutorialsShantiCube = value; }
	}


	/// <summary>
	/// A tutorial shows only when its category is enabled and its name is not yet in
	/// shownTutorials. One set serves all four categories, so a name recorded once is suppressed in
	/// every category.
	/// </summary>
	public bool CanShowTutorialBook(string tutorialName)
	{
		return ShowTutorialsBook && !shownTutorials.Contains(tutorialName);
	}

	public bool CanShowTutorialCombat(string tutorialName)
	{
		return ShowTutorialsCombat && !shownTutorials.Contains(tutorialName);
	}

	public bool CanShowTutorialLockpicking(string tutorialName)
	{
		return ShowTutorialsLockpicking && !shownTutorials.Contains(tutorialName);
	}

	public bool CanShowTutorialShantiCube(string tutorialName)
	{
		return ShowTutorialsShantiCube && !shownTutorials.Contains(tutorialName);
	}

	/// <summary>
	/// A recorded name is persisted through shownTutorials and affects all four CanShowTutorial
	/// checks.
	/// </summary>
	public void SetTutorialShown(string tutorialName)
	{
		shownTutorials.Add(tutorialName);
	}
	#endregion

	#region SaveStates
	/// <summary>
	/// These getters return the live snapshot objects, not clones, so callers that modify them
	/// change the stored snapshot.
	/// </summary>
	public SaveState ChapterStartSave
	{
		get { return chapterStartSave; }
	}

	public SaveState MapCheckpointSave
	{
		get { return mapCheckpointSave; }
	}

	public SaveState CheckpointSave
	{
		get { return checkpointSave; }
	}

	public SaveState RecoverySave
	{
		get { return recoverySave; }
	}

	/// <summary>
	/// Not persisted. After a load it holds the clone of recoverySave made by RevertToRecovery.
	/// </summary>
	public SaveState TempCheckPoint
	{
		get { return tempCheckpointSave; }
	}

	/// <summary>
	/// Not persisted. Every Revert method and the final load step replace this object, so
	/// references held from before a revert go stale.
	/// </summary>
	public SaveState CurrentSave
	{
		get { return currentSave; }
	}

	public StorySchema.Story CurrentStory
	{
		get { return currentStory; }
		set { currentStory = value; }
	}

	public StorySchema.Story CurrentSideQuestsStory
	{
		get { return currentSideQuestsStory; }
		set { currentSideQuestsStory = value; }
	}

	/// <summary>
	/// Init_ creates it empty. With no setter, callers fill this same dictionary in place.
	/// </summary>
	public Dictionary<string, string> CurrentStoryLocalizedText
	{
		get { return currentStoryLocalizedText; }
	}

	public bool CharacterProgressionViewed
	{
		get { return this.characterProgressionViewed; }
		set { this.characterProgressionViewed = value; }
	}

	public int EndChapterStrengthCrystals
	{
		get { return this.endChapterStrengthCrystals; }
		set { this.endChapterStrengthCrystals = value; }
	}

	public int EndChapterIntelligenceCrystals
	{
		get { return this.endChapterIntelligenceCrystals; }
		set { this.endChapterIntelligenceCrystals = value; }
	}

	public int EndChapterDexterityCrystals
	{
		get { return this.endChapterDexterityCrystals; }
		set { this.endChapterDexterityCrystals = value; }
	}

	/// <summary>
	/// Set only by the new-game constructor and by ApplyCompatibilityFixes.
	/// </summary>
	public int SerializationVersion { get { return this.serializationVersion; } }

	public string CustomStoryId
	{
		get { return customStoryId; }
		set { customStoryId = value; }
	}

	public bool WeaponMasteryUnlocked
	{
		get { return weaponMasteryUnlocked; }
		set { weaponMasteryUnlocked = value; }
	}
	#endregion

	#region RuntimeConfiguration
	/// <summary>
	/// The cast does not check range, so a stored int outside -1..1 gives an unnamed enum value.
	/// </summary>
	public DifficultyLevel CurrentDifficultyLevel
	{
		get { return (DifficultyLevel)difficultyLevel; }
		set { difficultyLevel = (int)value; }
	}

	/// <summary>
	/// Not serialized. It is reset by Init_ and set by the pre-84 compatibility fix for the current
	/// session.
	/// </summary>
	public bool ShouldForceDifficultyPopup
	{
		get { return forceDifficultyPopup; }
		set { forceDifficultyPopup = value; }
	}

	public bool SkipNextCheckpointAutosave
	{
		get { return skipNextCheckpointAutosave; }
		set { skipNextCheckpointAutosave = value; }
	}
	#endregion

	#region StateManagement

	/// <summary>
	/// UpdateStoryState runs first so the snapshot holds the latest story progress. Each snapshot
	/// is an independent clone, so later changes to currentSave do not leak into it. Chapter start,
	/// checkpoint, recovery and temp are overwritten; mapCheckpointSave is kept. SerializeAll then
	/// persists the result.
	/// </summary>
	public void SaveChapterStart()
	{
		Log.LogInfo("SaveChapterStart()");
		Book.Instance.UpdateStoryState();
		this.chapterStartSave = LWApplication.CloneObject(this.currentSave);
		this.checkpointSave = LWApplication.CloneObject(this.currentSave);
		this.recoverySave = LWApplication.CloneObject(this.currentSave);
		this.tempCheckpointSave = LWApplication.CloneObject(this.currentSave);
		LWApplication.GetInstance().SerializeAll();
	}

	/// <summary>
	/// Refreshes the map checkpoint and every snapshot below it, but not chapter start.
	/// </summary>
	public void SaveMapCheckpoint()
	{
		Log.LogInfo("SaveMapCheckpoint()");
		Book.Instance.UpdateStoryState();
		this.mapCheckpointSave = LWApplication.CloneObject(this.currentSave);
		this.checkpointSave = LWApplication.CloneObject(this.currentSave);
		this.recoverySave = LWApplication.CloneObject(this.currentSave);
		this.tempCheckpointSave = LWApplication.CloneObject(this.currentSave);
		LWApplication.GetInstance().SerializeAll();
	}

	/// <summary>
	/// Refreshes checkpoint, recovery and temp only.
	/// </summary>
	public void SaveCheckpoint()
	{
		Log.LogInfo("SaveCheckpoint()");
		Book.Instance.UpdateStoryState();
		this.checkpointSave = LWApplication.CloneObject(this.currentSave);
		this.recoverySave = LWApplication.CloneObject(this.currentSave);
		this.tempCheckpointSave = LWApplication.CloneObject(this.currentSave);
		LWApplication.GetInstance().SerializeAll();
	}

	/// <summary>
	/// Refreshes recovery and temp only.
	/// </summary>
	public void SaveRecovery()
	{
		Log.LogInfo("SaveRecovery()");
		Book.Instance.UpdateStoryState();
		this.recoverySave = LWApplication.CloneObject(this.currentSave);
		this.tempCheckpointSave = LWApplication.CloneObject(this.currentSave);
		LWApplication.GetInstance().SerializeAll();
	}

	/// <summary>
	/// Not persisted; SerializeAll is not called and the field is unserialized. If cloning throws,
	/// the exception is logged and temp is left null rather than holding an older snapshot.
	/// </summary>
	public void SaveTempCheckpoint()
	{
		Log.LogInfo("SaveTempCheckpoint()");
		Book.Instance.UpdateStoryState();
		try
		{
			this.tempCheckpointSave = LWApplication.CloneObject(this.currentSave);
		}
		catch (System.Exception e)
		{
			Log.LogException(e);
			this.tempCheckpointSave = null;
		}
	}

	/// <summary>
	/// Resets every lower snapshot and currentSave to clones of the chapter start.
	/// mapCheckpointSave is cleared, so RevertToMapCheckpoint has no source until a new map
	/// checkpoint is saved. Nothing is serialized here.
	/// </summary>
	public void RevertToChapterStart()
	{
		this.currentMapChoice = null;
		this.mapCheckpointSave = null;
		this.checkpointSave = LWApplication.CloneObject(this.chapterStartSave);
		this.recoverySave = LWApplication.CloneObject(this.chapterStartSave);
		this.tempCheckpointSave = LWApplication.CloneObject(this.chapterStartSave);
		this.currentSave = LWApplication.CloneObject(this.chapterStartSave);
		this.CharacterProgressionViewed = false;
	}

	/// <summary>
	/// Needs a non-null mapCheckpointSave, which is cleared by RevertToChapterStart and absent
	/// before the first SaveMapCheckpoint.
	/// </summary>
	public void RevertToMapCheckpoint()
	{
		this.currentMapChoice = null;
		this.checkpointSave = LWApplication.CloneObject(this.mapCheckpointSave);
		this.recoverySave = LWApplication.CloneObject(this.mapCheckpointSave);
		this.tempCheckpointSave = LWApplication.CloneObject(this.mapCheckpointSave);
		this.currentSave = LWApplication.CloneObject(this.mapCheckpointSave);
		this.CharacterProgressionViewed = false;
	}
	
	/// <summary>
	/// Keeps chapter start and map checkpoint; rebuilds recovery, temp and currentSave from the
	/// checkpoint.
	/// </summary>
	public void RevertToCheckpoint()
	{
		this.currentMapChoice = null;
		this.recoverySave = LWApplication.CloneObject(this.checkpointSave);
		this.tempCheckpointSave = LWApplication.CloneObject(this.checkpointSave);
		this.currentSave = LWApplication.CloneObject(this.checkpointSave);
		this.CharacterProgressionViewed = false;
	}

	/// <summary>
	/// Also the last step queued after deserialization, which is how currentSave exists after a
	/// load.
	/// </summary>
	public void RevertToRecovery()
	{
		this.currentMapChoice = null;
		this.tempCheckpointSave = LWApplication.CloneObject(this.recoverySave);
		this.currentSave = LWApplication.CloneObject(this.recoverySave);
		this.CharacterProgressionViewed = false;
	}
	
	/// <summary>
	/// Replaces only currentSave; the map choice and the progression flag are kept, unlike the
	/// other reverts.
	/// </summary>
	public void RevertToTempCheckpoint()
	{
		this.currentSave = LWApplication.CloneObject(this.tempCheckpointSave);
	}

	#endregion

	#region StoryStateManagement

	/// <summary>
	/// This method and the ones below delegate to whichever currentSave exists at call time, so
	/// after a revert they read the restored snapshot.
	/// </summary>
	public bool IsBranchDecided(string storyId, string branchNodeId)
	{
		return CurrentSave.IsBranchDecided(storyId, branchNodeId);
	}

	public List<DecidedStoryBranch> GetBranchChoiceData(string storyId)
	{
		return CurrentSave.GetBranchChoiceData(storyId);
	}

	public DecidedStoryBranch GetBranchChoiceData(string storyId, string branchNodeId)
	{
		return CurrentSave.GetBranchChoiceData(storyId, branchNodeId);
	}

	public void SetBranchDecided(string storyId, string branchNodeId, StorySchema.Icon action, string dest, bool successStatus)
	{
		this.CurrentSave.SetBranchDecided(storyId, branchNodeId, action, dest, successStatus);
	}

	/// <summary>
	/// Transient; it is neither serialized nor cleared by reverts.
	/// </summary>
	public void SetCurrentBranch(StorySchema.OutcomeBranch branchToShow)
	{
		currentBranch = branchToShow;
	}
	
	public StorySchema.OutcomeBranch GetCurrentBranch()
	{
		return currentBranch;
	}

	public bool AreCombatEffectsEvaluated(string storyId, string combatNodeId)
	{
		return CurrentSave.AreCombatEffectsEvaluated(storyId, combatNodeId);
	}

	public void SetCombatEffectsEvaluated(string storyId, string combatNodeId)
	{
		this.CurrentSave.SetCombatEffectsEvaluated(storyId, combatNodeId);
	}

	public bool IsCombatWon(string storyId, string combatNodeId)
	{
		return CurrentSave.IsCombatWon(storyId, combatNodeId);
	}
	
	public bool IsCombatLooted(string storyId, string combatNodeId)
	{
		return CurrentSave.IsCombatLooted(storyId, combatNodeId);
	}
	
	public void SetCombatWon(string storyId, string combatNodeId)
	{
		this.CurrentSave.SetCombatWon(storyId, combatNodeId);
	}

	public void SetCombatLooted(string storyId, string combatNodeId)
	{
		this.CurrentSave.SetCombatLooted(storyId, combatNodeId);
	}

	public bool IsLootClaimed(string storyId, string lootNodeId)
	{
		return CurrentSave.IsLootClaimed(storyId, lootNodeId);
	}

	
	public void SetLootClaimed(string storyId, string lootNodeId)
	{
		this.CurrentSave.SetLootClaimed(storyId, lootNodeId);
	}
	
	/// <summary>
	/// A map choice counts as decided when any non-null destination is recorded for that node.
	/// </summary>
	public bool IsMapChoiceDecided(string storyId, string mapNodeId)
	{
		return (CurrentSave.GetMapChoiceDestination(storyId, mapNodeId) != null);
	}
	
	public string GetMapChoiceDestination(string storyId, string mapNodeId)
	{
		return CurrentSave.GetMapChoiceDestination(storyId, mapNodeId);
	}
	
	public void SetMapChoiceDestination(string storyId, string mapNodeId, string destinationId)
	{
		this.CurrentSave.SetMapChoiceDestination(storyId, mapNodeId, destinationId);
	}

	public bool IsLocationAccessible(string mapName, string locName)
	{
		return CurrentSave.IsLocationAccessible(mapName, locName);
	}

	public bool IsLocationVisited(string mapName, string locName)
	{
		return CurrentSave.IsLocationVisited(mapName, locName);
	}
	
	public void SetLocationVisited(string mapName, string locName)
	{
		this.CurrentSave.SetLocationVisited(mapName, locName);
	}

	public bool IsVendorUnlocked(string vendorId)
	{
		return CurrentSave.IsVendorUnlocked(vendorId);
	}

	public void SetVendorUnlocked(string vendorId)
	{
		this.CurrentSave.SetVendorUnlocked(vendorId);
	}

	public bool IsMinigamePlayed(string storyId, string minigameNodeId)
	{
		return CurrentSave.IsMinigamePlayed(storyId, minigameNodeId);
	}
	
	public PlayedMinigame GetMinigameData(string storyId, string minigameNodeId)
	{
		return CurrentSave.GetMinigameData(storyId, minigameNodeId);
	}

	public void SetMinigamePlayed(string storyId, string minigameNodeId, StorySchema.MinigameType type, bool succeeded, string dest)
	{
		this.CurrentSave.SetMinigamePlayed(storyId, minigameNodeId, type, succeeded, dest);
	}

	public bool IsFullPageImageViewed(string imageId)
	{
		return this.CurrentSave.IsFullPageImageViewed(imageId);
	}

	public void SetFullPageImageViewed(string imageId)
	{
		this.CurrentSave.SetFullPageImageViewed(imageId);
	}

	public void ClearFullPageImageViewed()
	{
		this.CurrentSave.ClearFullPageImageViewed();
	}

	/// <summary>
	/// Copies the chapter start's story items, so later changes do not touch that snapshot. It
	/// returns the replaced dictionary so the caller can put it back with SetStoryItems.
	/// ChapterStartSave must be non-null.
	/// </summary>
	public Dictionary<string, int> ResetStoryItems()
	{
		var previousStoryItems = this.CurrentSave.PlayerState.StoryItems;
		this.CurrentSave.PlayerState.StoryItems = new Dictionary<string, int>(this.ChapterStartSave.PlayerState.StoryItems);
		return previousStoryItems;
	}
	
	/// <summary>
	/// Assigns the caller's dictionary by reference, without copying.
	/// </summary>
	public void SetStoryItems(Dictionary<string, int> items)
	{
		this.CurrentSave.PlayerState.StoryItems = items;
	}

	public bool AlreadyMeditated
	{
		get
		{
			return CurrentSave.AlreadyMeditated();
		}
		set
		{
			CurrentSave.SetAlreadyMeditated(value);
		}
	}
	
	public CurrentStoryState CurrentStoryState
	{
		get { return CurrentSave.CurrentStoryState; }
		set { CurrentSave.CurrentStoryState = value; }
	}

	/// <summary>
	/// Not serialized, so it starts at zero for each GameState instance.
	/// </summary>
	public int GameRestartCounter
	{
		get { return this.gameRestartCounter; }
		set { this.gameRestartCounter = value; }
	}

	public StorySchema.MinigameSession CurrentMinigameSession
	{
		get { return this.currentMinigameSession; }
		set { this.currentMinigameSession = value; }
	}

	public LockpickingTrialDescriptor CurrentLockpickingDescriptor
	{
		get { return this.currentLockpickingDescriptor; }
		set { this.currentLockpickingDescriptor = value; }
	}

	public ShantiCubeTrialDescriptor CurrentShantiCubeDescriptor
	{
		get { return this.currentShantiCubeDescriptor; }
		set { this.currentShantiCubeDescriptor = value; }
	}

	public int ShantiCubeConfigurationIndex
	{
		get { return this.shantiCubeConfigurationIndex; }
		set { this.shantiCubeConfigurationIndex = value; }
	}

	public string CurrentCombatSessionName
	{
		get { return currentCombatSessionName; }
		set { currentCombatSessionName = value; }
	}

	public CombatSessionInitiative CurrentCombatSessionInitiative
	{
		get { return currentCombatSessionInitiative; }
		set { currentCombatSessionInitiative = value; }
	}

	public StorySchema.CombatSessionModifier[] CurrentCombatSessionModifiers
	{
		get { return currentCombatSessionModifiers; }
		set { currentCombatSessionModifiers = value; }
	}

	public string CurrentCombatSessionArenaOverride
	{
		get { return currentCombatSessionArenaOverride; }
		set { currentCombatSessionArenaOverride = value; }
	}

	public LWCombatSession CurrentCombatSession
	{
		get { return currentCombatSession; }
		set { currentCombatSession = value; }
	}

	#endregion

	public void SetNextStoryId(string id)
	{
		nextStoryId = id;
	}
	
	public string GetNextStoryId()
	{
		return nextStoryId;
	}

	/// <summary>
	/// A null argument clears the choice. With no choice set, the new one is stored. With a choice
	/// set, passing an equal one is a no-op and a different one throws. For example, setting A then
	/// A is accepted, while setting A then B throws until null is passed or a revert clears it.
	/// </summary>
	public void SetCurrentMapChoice(StorySchema.OutcomeMap mapOutcome)
	{
		if (mapOutcome == null)
		{
			currentMapChoice = null;
		}
		else if (currentMapChoice == null)
		{
			currentMapChoice = mapOutcome;
		}
		else
		{
			if ( currentMapChoice != mapOutcome)
				throw new System.Exception("Another map choice is currently set!");
		}
	}

	public StorySchema.OutcomeMap GetCurrentMapChoice()
	{
		return currentMapChoice;
	}

	/// <summary>
	/// Serialized. It is default(DateTime) until SetCreationDate stamps it with the current UTC
	/// time.
	/// </summary>
	public System.DateTime GetCreationDate()
	{
		return this.creationDate;
	}
	
	public void SetCreationDate()
	{
		this.creationDate = System.DateTime.UtcNow;
	}

	/// <summary>
	/// Returns true once per change of story id and remembers that id in the serialized
	/// lastStoryLoggedOnFlurry, so it holds across saves. Story a gives true, then false on repeat
	/// calls, then story b gives true. currentStory must be non-null.
	/// </summary>
	public bool ShouldLogEndChapterOnFlurry()
	{
		if (this.lastStoryLoggedOnFlurry != this.currentStory.storyId)
		{
			this.lastStoryLoggedOnFlurry = this.currentStory.storyId;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shared by both constructors. It clears snapshots and transient references but leaves
	/// tutorial flags, shownTutorials and difficulty to the constructor or to deserialized data.
	/// </summary>
	private void Init_()
	{
		this.chapterStartSave = null;
		this.mapCheckpointSave = null;
		this.checkpointSave = null;
		this.recoverySave = null;
		this.tempCheckpointSave = null;
		this.sourceFile = string.Empty;
		this.currentCombatSession = null;
		this.currentStory = null;
		this.currentSideQuestsStory = null;
		this.currentStoryLocalizedText = new Dictionary<string, string>();
		this.forceDifficultyPopup = false;
	}

	/// <summary>
	/// SerializeThis marks the fields that persist; the unmarked fields below are defaulted or
	/// rebuilt after a load.
	/// </summary>
	[SerializeThis]
	private SaveState chapterStartSave;
	[SerializeThis]
	private SaveState mapCheckpointSave;
	[SerializeThis]
	private SaveState checkpointSave;
	[SerializeThis]
	private SaveState recoverySave;
	/// <summary>
	/// Rebuilt from recoverySave by RevertToRecovery after a load.
	/// </summary>
	private SaveState tempCheckpointSave; // not serialized
	[SerializeThis]
	private int serializationVersion;
	[SerializeThis]
	private bool showTutorialsBook;
	[SerializeThis]
	private bool showTutorialsCombat;
	[SerializeThis]
	private bool showTutorialsLockpicking;
	[SerializeThis]
	private bool showTutorialsShantiCube;
	/// <summary>
	/// One set shared by all four tutorial categories.
	/// </summary>
	[SerializeThis]
	private SerializableHashSet<string> shownTutorials;
	/// <summary>
	/// Holds the DifficultyLevel values -1, 0 or 1 as an int.
	/// </summary>
	[SerializeThis]
	private int difficultyLevel;
	private string sourceFile; // not serialized
	[SerializeThis]
	private System.DateTime creationDate;
	[SerializeThis]
	private string lastStoryLoggedOnFlurry;
	/// <summary>
	/// Rebuilt from recoverySave on load, so unsaved progress since the last recovery save is not
	/// kept.
	/// </summary>
	private SaveState currentSave; // not serialized

	private int gameRestartCounter; // not serialized
	private StorySchema.MinigameSession currentMinigameSession; // not serialized
	private LockpickingTrialDescriptor currentLockpickingDescriptor; // not serialized
	private ShantiCubeTrialDescriptor currentShantiCubeDescriptor; // not serialized
	private int shantiCubeConfigurationIndex; // not serialized
	private string currentCombatSessionName; // not serialized
	private CombatSessionInitiative currentCombatSessionInitiative; // not serialized
	private StorySchema.CombatSessionModifier[] currentCombatSessionModifiers; // not serialized
	private string currentCombatSessionArenaOverride; // not serialized
	private LWCombatSession currentCombatSession; // not serialized
	private StorySchema.Story currentStory; // not serialized
	private StorySchema.Story currentSideQuestsStory; // not serialized
	private Dictionary<string, string> currentStoryLocalizedText; // not serialized
	private StorySchema.OutcomeBranch currentBranch; // not serialized
	private StorySchema.OutcomeMap currentMapChoice; // not serialized
	private bool characterProgressionViewed; // not serialized
	private int endChapterStrengthCrystals; // not serialized
	private int endChapterIntelligenceCrystals; // not serialized
	private int endChapterDexterityCrystals; // not serialized
	private string nextStoryId; // not serialized
	private string customStoryId; // not serialized
	private bool weaponMasteryUnlocked; // not serialized
	private bool forceDifficultyPopup; // not serialized
	private bool skipNextCheckpointAutosave; // not serialized
}
