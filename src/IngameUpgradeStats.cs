using UnityEngine;

public class IngameUpgradeStats : MonoBehaviour {

	public GameObject[] stats;
	public GameObject[] crystals;


	public void SetUpgradeLevel(int level){
		int count;
		for (count=0; count<level && count<crystals.Length;count++){
			crystals[count].SetActive(true);
		}
		// Continues from where lighting stopped, so the rest go dark; a level of zero or below
		// turns every crystal off.
		for (;count<crystals.Length;count++){
			crystals[count].SetActive(false);
		}
	}

	/// <summary>
	/// Displays the strings the regard the attributes about the item.
	/// </summary>
	/// <param name="text">Text.</param>
	public void SetStatStrings(string[] text){
		int count;
		// Text must not be longer than stats.
		for (count=0;count<text.Length;count++){ 
			if (!string.IsNullOrEmpty(text[count])){ //Show the stat line with its string
				stats[count].SetActive(true);
				UniTextBox label = stats[count].transform.FindChild("Label").GetComponent<UniTextBox>();
				label.text = text[count];
				label.FormatText(null, false);
			}else{ //Turn it off if the string is empty
				stats[count].SetActive(false);
			}
		}
		// Lines beyond the given strings are hidden, so an empty array hides all.
		for (;count<stats.Length;count++){
			stats[count].SetActive(false);
		}
	}

	public void Clear(){
		SetUpgradeLevel(0);
		SetStatStrings(new string[0]);
	}

}
