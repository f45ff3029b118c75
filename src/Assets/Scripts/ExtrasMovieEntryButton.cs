/*
 * Labels a movie entry in the extras menu. A non-null name enables the label and the collider;
 * null shows the locked label and disables the collider so the entry takes no clicks.
 */
using UnityEngine;

public class ExtrasMovieEntryButton : MonoBehaviour {
	private string movieName;
	public string MovieName {
		get {
			return movieName;
		}
		set {
			movieName = value;
			if (movieName != null) {
				label.enabled = true;
				lockedLabel.enabled = false;
				// The text comes from displayedName rather than the assigned name, so
				// displayedName must be set before this property.
				label.text = displayedName;
				label.FormatText();
				collider.enabled = true;
			}
			else {
				label.enabled = false;
				lockedLabel.enabled = true;
				collider.enabled = false;
			}
		}
	}
	public string displayedName;
	public UniTextBox label;
	public UniTextBox lockedLabel;
}
