/*
 * Shows a codex entry's title on the button, or the locked label when no entry is assigned.
 */
using System;
using UnityEngine;

public class CodexEntryButton : MonoBehaviour
{
	private CodexSchema.CodexEntry entry;

	public UniTextBox label;

	public UniTextBox lockedLabel;

	public CodexSchema.CodexEntry Entry
	{
		get
		{
			return entry;
		}
		set
		{
			// Assigning null shows the locked label and destroys the OptionButton and
			// MenuButtonArrows components. Assigning an entry later shows the title again but does
			// not add those components back.
			entry = value;
			if (entry != null)
			{
				label.enabled = true;
				lockedLabel.enabled = false;
				label.text = entry.title;
				label.FormatText(null, false);
			}
			else
			{
				label.enabled = false;
				lockedLabel.enabled = true;
				UnityEngine.Object.Destroy(GetComponent<OptionButton>());
				UnityEngine.Object.Destroy(GetComponent<MenuButtonArrows>());
			}
		}
	}
}
