using System;
using System.Collections.Generic;

/// <summary>
/// Functions that story conditions and scripts call by name (see ScriptEvaluator).
/// XPath hands strings as string, numbers as double and booleans as bool.
/// While the story is being retyped, the scripts of the nodes already read are run again:
/// story items are reset to the chapter start before that, anything else is only changed once.
/// </summary>
public static class CustomFunctions {
	
	// - story items -----------------------------------------------------------
	
	public static bool HasStoryItem(string item) {
		return PlayerState.HasStoryItem(item);
	}
	
	public static double StoryItemCount(string item) {
		int count;
		PlayerState.StoryItems.TryGetValue(item, out count);
		return count;
	}
	
	public static void AddStoryItem(string item, double count = 1) {
		Dictionary<string, int> items = PlayerState.StoryItems;
		int current;
		items.TryGetValue(item, out current);
		items[item] = current + (int)count;
		
		if(!IsRetyping) {
			BookGuiManager.Instance.GetAchievementNotifier().NotifyNewStoryItem();
			JournalPage.RefreshStoryItems();
		}
	}
	
	public static void RemoveStoryItem(string item) {
		PlayerState.StoryItems.Remove(item);
		
		if(!IsRetyping) {
			JournalPage.RefreshStoryItems();
		}
	}
	
	// - side quests -----------------------------------------------------------
	
	public static void OpenSideQuest(string quest) {
		Save.OpenSideQuest(quest);
	}
	
	public static void CloseSideQuest(string quest) {
		Save.CloseSideQuest(quest);
	}
	
	public static bool IsSideQuestOpen(string quest) {
		return Save.IsSideQuestOpen(quest);
	}
	
	// - map -------------------------------------------------------------------
	
	public static bool IsLocationVisited(string location) {
		return Save.IsLocationVisited(MapName, location);
	}
	
	public static void SetLocationVisited(string location) {
		Save.SetLocationVisited(MapName, location);
	}
	
	public static void BlockLocations(params string[] locations) {
		Save.BlockLocations(MapName, locations);
	}
	
	public static bool IsVendorUnlocked(string vendor) {
		return Save.IsVendorUnlocked(vendor);
	}
	
	public static void SetVendorUnlocked(string vendor) {
		Save.SetVendorUnlocked(vendor);
	}
	
	public static void SetAmbushSessionsTags(params string[] tags) {
		Save.SetAmbushSessionsTags(tags);
	}
	
	// - player ----------------------------------------------------------------
	
	public static double Gold() {
		return PlayerState.Equipment.Gold;
	}
	
	public static void AddGold(double amount) {
		if(IsRetyping)
			return;
		
		PlayerState.Equipment.Gold += (int)amount;
		if(amount > 0)
			Achievements.IncreaseTotalEarnedGoldCrowns((int)amount);
	}
	
	public static void LockEquipment(bool locked) {
		PlayerState.LockedEquipment = locked;
	}
	
	// - codex and achievements ------------------------------------------------
	
	public static bool HasUnlockedCodexEntry(string key) {
		return LWApplication.GetInstance().HasUnlockedCodexEntry(key);
	}
	
	public static void UnlockCodexEntry(string key) {
		LWApplication.GetInstance().UnlockCodexEntry(key);
	}
	
	public static void UpdateAchievement(string id) {
		if(IsRetyping)
			return;
		
		Achievements.UpdateAchievement(id);
	}
	
	// - help methods ----------------------------------------------------------
	
	static SaveState Save {
		get { return LWApplication.GetInstance().CurrentSave; }
	}
	
	static PlayerState PlayerState {
		get { return Save.PlayerState; }
	}
	
	static string MapName {
		get { return LWApplication.GetInstance().CurrentStory.mapName; }
	}
	
	static bool IsRetyping {
		get { return ScriptEvaluator.GetInstance().IsStoryRetypeMode(); }
	}
}
