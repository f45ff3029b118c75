/*
 * Sets up one row of an item list by toggling a decoration and setting the button icon, the name
 * text and the durability indicator; each setter writes to its UI components and then refreshes
 * them.
 */
using UnityEngine;

public class ItemListElement : MonoBehaviour 
{
	public GameObject firstElementDecoration;
	public GameObject durabilityRoot;
	public UISprite durabilitySprite;
	public string durabilityDamagedSpriteName;
	public string durabilityBrokenSpriteName;
	public BookPageButton actionButton;
	public UniTextBox nameLabel;
	
	public void ShowFirstElementDecoration( bool show )
	{
		firstElementDecoration.SetActive(show);
	}
	
	public void SetElementIcon( UIAtlas normalAtlas, UIAtlas pressedAtlas, string name )
	{
		// Both button states use the same sprite name and differ only in atlas.
		actionButton.foregroundNormalAtlas = normalAtlas;
		actionButton.foregroundNormalSprite = name;
		
		actionButton.foregroundPressedAtlas = pressedAtlas;
		actionButton.foregroundPressedSprite = name;

		actionButton.UpdateButtonAppearance();
	}

	public void SetElementName( string name )
	{
		nameLabel.text = name;
		nameLabel.FormatText();
	}
	
	public void SetDurability( int durabilityStep )
	{
		// A step of 2 or more hides the indicator, 1 shows the damaged sprite, and 0 or any
		// negative value shows the broken sprite.
		if( durabilityStep > 1 )
		{
			durabilityRoot.SetActive( false );
		}
		else
		{
			durabilityRoot.SetActive( true );
			if( durabilityStep == 1 )
				durabilitySprite.spriteName = durabilityDamagedSpriteName;
			else
				durabilitySprite.spriteName = durabilityBrokenSpriteName;
				
			durabilitySprite.MakePixelPerfect();
		}
	}
}
