using UnityEngine;

/// <summary>
/// Controller for the item techniques info popup.
/// </summary>
public class ItemTechniqueInfoPopupController : PopupController 
{
	public GameObject buff;
	public UniTextBox buffLabel;

	public UniTextBox costLabel;
	
	/// <summary>
	/// Initialize this script.
	/// </summary>
	private void Awake () 
	{
		base.Awake();
	}

	/// <summary>
	/// Sets the buff message.
	/// </summary>
	public void SetBuffMessage( string text )
	{
		if( !string.IsNullOrEmpty(text) )
		{
			buff.SetActive( true );
			buffLabel.text = text;
			buffLabel.FormatText();
		}
	}

	/// <summary>
	/// Sets the cost message.
	/// </summary>
	public void SetCostMessage( string text )
	{
		costLabel.text = text;
		costLabel.FormatText();
	}
}
