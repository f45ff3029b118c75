using UnityEngine;

/// <summary>
/// A lockpicking trial of the story: the scene where it is played and how hard the lock is.
/// Loaded from Minigame/Lockpicking/{descriptor}.
/// </summary>
public class LockpickingTrialDescriptor : ScriptableObject {

	/// <summary>
	/// Difficulty of a lock; its value is the index of the difficulty level
	/// described in LockpickingController.difficultyLevelsDescription.
	/// </summary>
	public enum DifficultySetting {
		EASY,
		MEDIUM,
		HARD
	}

	public string lockpickingSceneName;

	public DifficultySetting difficulty = DifficultySetting.MEDIUM;
}
