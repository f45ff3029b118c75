/*
 * Labels an environment menu entry. A non-null environment shows its description; null shows the
 * locked label and destroys the entry's OptionButton and MenuButtonArrows components.
 */
using UnityEngine;

public class EnvironmentEntryButton : MonoBehaviour {
	private EnvironmentsSchema.Environment environment;
	public EnvironmentsSchema.Environment Environment {
		get {
			return environment;
		}
		set {
			environment = value;
			if (environment != null) {
				label.enabled = true;
				lockedLabel.enabled = false;
				label.text = environment.desc;
				label.FormatText();
			}
			else {
				label.enabled = false;
				lockedLabel.enabled = true;
				// The destroyed components are not re-added if an environment is assigned later.
				Destroy(GetComponent<OptionButton>());
				Destroy(GetComponent<MenuButtonArrows>());
			}
		}
	}

	public UniTextBox label;
	public UniTextBox lockedLabel;
}
