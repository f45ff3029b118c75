/*
 * Popup that pages through several descriptions, each with a matching cost text, using next and
 * previous buttons that wrap around and a one-based "n/total" counter.
 */
using UnityEngine;

// useful for the other info popups
public class KaiTechniqueInfoPopupController : PopupController 
{
	// needed to switch diciplines
	public UniTextBox selectionLabel;
	public UniTextBox costLabel;
	public GameObject nextButton;
	public GameObject previousButton;
	
	private int currentDescription = 0;
	private string[] descriptions;
	private string[] costMessages;
	
	private bool playHover = false;
	private bool playClick = false;
	
	// assumes that the number of descriptions equals the number of cost messages
	public void SetDescriptions(string[] descriptions, int currentDescription, string[] costMessages)
	{
		this.currentDescription = currentDescription;
		this.descriptions = descriptions;
		this.SetMessage(descriptions[currentDescription]);
		this.costMessages = costMessages;
		this.SetCostMessage(costMessages[currentDescription]);
		
		this.selectionLabel.text = string.Format("{0:D}/{1:D}", currentDescription + 1, descriptions.Length);
		this.selectionLabel.FormatText();
	}
	
	// Use this for initialization
	private new void Awake()
	{
		base.Awake();
		
		// Hovering over either button only sets playHover, while a click pages with a sound.
		UIEventListener uel = UIEventListener.Get(this.nextButton);
		uel.onClick = OnNextButtonPressed;
		uel.onHover = delegate(GameObject go, bool state) 
		{
			if (state)
			{
				playHover = true;
			}
		};
		
		uel = UIEventListener.Get(this.previousButton);
		uel.onClick = OnPreviousButtonPressed;
		uel.onHover = delegate(GameObject go, bool state) 
		{
			if (state)
			{
				playHover = true;
			}
		};
	}
	
	
	void DoNextButtonPressed(bool playSound)
	{
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
		}
			
		// Wraps past the end: with 3 descriptions, index 2 moves to 3, which resets to 0.
		currentDescription++;
		// loop around to the beginning if necessary
		if (currentDescription == this.descriptions.Length)
		{
			currentDescription = 0;
		}
		
		this.SetMessage(descriptions[currentDescription]);
		this.SetCostMessage(costMessages[currentDescription]);

		this.selectionLabel.text = string.Format("{0:D}/{1:D}", currentDescription + 1, descriptions.Length);
		this.selectionLabel.FormatText();
	}
	
	void DoPreviousButtonPressed(bool playSound)
	{
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
		}
			
		// Wraps below the start: index 0 moves to -1, which becomes Length - 1.
		currentDescription--;
		// loop around to the end if necessary
		if (currentDescription == -1)
		{
			currentDescription = this.descriptions.Length - 1;
		}
		
		this.SetMessage(descriptions[currentDescription]);
		this.SetCostMessage(costMessages[currentDescription]);

		this.selectionLabel.text = string.Format("{0:D}/{1:D}", currentDescription + 1, descriptions.Length);
		this.selectionLabel.FormatText();
	}
	
	void OnNextButtonPressed(GameObject sender)
	{
		DoNextButtonPressed(true);
	}
	
	void OnPreviousButtonPressed(GameObject sender)
	{
		DoPreviousButtonPressed(true);
	}
	
	void SetCostMessage(string text)
	{
		// A null cost message shows as empty text.
		text = text ?? string.Empty;
		this.costLabel.text = text;
		this.costLabel.FormatText();
	}
}
