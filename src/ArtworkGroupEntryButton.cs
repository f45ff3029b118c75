/*
 * Shows an artwork group entry in the same way: a non-null Group shows its formatted description,
 * while null shows the locked label and removes the OptionButton and MenuButtonArrows components
 * for good.
 */
using UnityEngine;

public class ArtworkGroupEntryButton : MonoBehaviour {

	private ArtworksSchema.ArtworkGroup group = null;
	public ArtworksSchema.ArtworkGroup Group {
		get {
			return group;
		}
		set {
			group = value;
			if (group != null) {
				label.enabled = true;
				lockedLabel.enabled = false;
				label.text = group.desc;
				label.FormatText();
			} else {
				label.enabled = false;
				lockedLabel.enabled = true;
				Destroy(GetComponent<OptionButton>());
				Destroy(GetComponent<MenuButtonArrows>());
			}
		}
	}

	public UniTextBox label;
	public UniTextBox lockedLabel;
}
