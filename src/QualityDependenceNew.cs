/*
 * In Awake, compares the current quality level index with a threshold. It then either destroys
 * every listed object or activates all of them.
 */
using UnityEngine;

public class QualityDependenceNew : MonoBehaviour 
{
	public enum Mode
	{
		GreaterThanOrEqualTo,
		LessThanOrEqualTo
	}
	
	public Mode mode;
	public int quality;
	public GameObject[] objects;
	
	void Awake()
	{
		int quLevel = QualitySettings.GetQualityLevel();
		bool delete;
		
		switch( mode )
		{
			case Mode.GreaterThanOrEqualTo:
				// Example: with GreaterThanOrEqualTo and quality 2, levels 0 and 1 delete the
				// objects, while level 2 and above keep them.
				delete = quality > quLevel;
			break;
			
			case Mode.LessThanOrEqualTo:
				delete = quality < quLevel;
			break;
		
			default:
				delete = false;
			break;
		}
		
		foreach( GameObject go in objects )
		{
			if( delete )
			{
				Log.LogInfo("Destroying GameObject '{0}' because it's not allowed at QualitySetting {1}",go.name,quLevel);
				Object.Destroy(go);
			}
			else
				go.SetActive(true);
		}
	}
}
