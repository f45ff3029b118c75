/*
 * Keeps or removes its GameObject depending on the name of the active quality level, checked in
 * Awake. A case-insensitive match in allowedQualities activates the object; otherwise it is
 * destroyed or deactivated as destroyIfNotAllowed says.
 */
using UnityEngine;

public class QualityDependence : MonoBehaviour {

	public string[] allowedQualities;
	public bool destroyIfNotAllowed = true;
	
	void Awake()
	{
		CheckQuality();
	}
	
	public void CheckQuality()
	{
		// Both sides are upper-cased before comparing, so 'High' matches 'HIGH'.
		string qualityName = QualitySettings.names[QualitySettings.GetQualityLevel()].ToUpper();
		
		for(int i=0; i<allowedQualities.Length; i++)
		{
			if(allowedQualities[i].ToUpper()==qualityName)
			{
				// enable
				gameObject.SetActive(true);
				Log.LogInfo("Activating GameObject {0}", name);
				return;
			}
		}
		// An empty allowedQualities array always ends up here.
		if(destroyIfNotAllowed)
		{
			Log.LogInfo("Destroying GameObject '{0}' because it's not allowed in QualitySetting: {1:D}",name, QualitySettings.names[QualitySettings.GetQualityLevel()]);
			Destroy(gameObject);			
		}
		else
		{
			Log.LogInfo("Inactivating GameObject '{0}' because it's not allowed in QualitySetting: {1:D}",name, QualitySettings.names[QualitySettings.GetQualityLevel()]);
			gameObject.SetActive(false);
		}
	}
}
