using UnityEngine;

/// <summary>
/// Applies a quality level to the scene. With the quality debugger on (cheats page), the combat belt buttons change the level.
/// </summary>
public class QualityManager : MonoBehaviour
{
	public static bool useQualityDebugger = false;

	/// <summary>
	/// Sets the quality level and checks again the objects that depend on it.
	/// </summary>
	public void SetQuality(int quality)
	{
		QualitySettings.SetQualityLevel(quality, true);
		Log.LogInfo("Quality set to {0}", QualitySettings.names[QualitySettings.GetQualityLevel()]);

		// Every QualityDependence is looked up again on each call, so objects spawned after an
		// earlier change also adapt.
		foreach (QualityDependence dependence in FindObjectsOfType(typeof(QualityDependence)))
		{
			dependence.CheckQuality();
		}
	}
}
