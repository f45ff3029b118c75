using UnityEngine;

/// <summary>
/// A Shanti cube trial of the story: the scene where it is played.
/// Loaded from Minigame/ShantiCube/{descriptor}.
/// </summary>
public class ShantiCubeTrialDescriptor : ScriptableObject
{
	public string sceneName;
}
