/*
 * Shows one artwork entry. Assigning a non-null Artwork shows its formatted description. Assigning
 * null shows the locked label and removes this object's OptionButton and MenuButtonArrows
 * components.
 */
using UnityEngine;

public class ArtworkEntryButton : MonoBehaviour {

	private ArtworksSchema.ArtworkGroup artworkGroup = null;
	public ArtworksSchema.ArtworkGroup ArtworkGroup {
		get {
			return artworkGroup;
		}
		set {
			artworkGroup = value;
		}
	}

	private ArtworksSchema.Artwork artwork = null;
	public ArtworksSchema.Artwork Artwork {
		get {
			return artwork;
		}
		set {
			artwork = value;
			if (artwork != null) {
				label.enabled = true;
				lockedLabel.enabled = false;
				label.text = artwork.desc;
				label.FormatText();
			} else {
				label.enabled = false;
				lockedLabel.enabled = true;
				// Destroy takes effect at the end of the frame, and a later non-null assignment
				// does not add these components back.
				Destroy(GetComponent<OptionButton>());
				Destroy(GetComponent<MenuButtonArrows>());
			}
		}
	}

	public UniTextBox label;
	public UniTextBox lockedLabel;

}
