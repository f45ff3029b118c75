using UnityEngine;

/// <summary>
/// Item slot that will be used in the journal.
/// Is used to select the kind of item.
/// </summary>
public class JournalItemSlot : MonoBehaviour
{
	/// <summary>
	/// Possible states of the button.
	/// </summary>
	private enum State
	{
		EMPTY = 0,
		UNSELECTED = 1,
		SELECTED
	};

	private State state;

	public BaseInventoryPage parent;

	// Stuffs decoration
	private UISprite icon;
	private UISprite filler;
	private UISprite highlight;
	
	// Filler sprite names
	private string fillerGlowSpriteName;
	private string fillerDefaultSpriteName;
	
	// Icon scale settings
	private Vector3 iconGlowScale;
	private Vector3 iconDefaultScale;
	
	// Item linked to this slot
	private LWItem item;
	
	// Its position in the item grid
	public int row;
	public int col;

	/// <summary>
	/// Initialize object
	/// </summary>
	void Awake()
	{
		// Get icon and filler sprites
		icon = transform.FindChild( "ScaledRoot/Icon" ).GetComponent<UISprite>();
		filler = transform.FindChild( "ScaledRoot/Filler" ).GetComponent<UISprite>();
		highlight = transform.FindChild( "ScaledRoot/Highlight" ).GetComponent<UISprite>();

		// Set the empty state
		ChangeState( State.EMPTY );

		// Save filler sprite names
		fillerDefaultSpriteName = filler.spriteName;
		fillerGlowSpriteName = string.Format( "{0}_pressed", fillerDefaultSpriteName );
	}

	/// <summary>
	/// Set the item that must be associated to this slot.
	/// </summary>
	/// <param name="itemToSet">ItemToSet.</param>
	public void SetItem( LWItem itemToSet )
	{
		item = itemToSet;

		if( item == null )
		{
			ChangeState( State.EMPTY );
		}
		else
		{
			ChangeState( State.UNSELECTED );
		}
	}

	/// <summary>
	/// Get the item associated to this slot (could be null).
	/// </summary>
	/// <returns>The associated item.</returns>
	public LWItem GetItem()
	{
		return item;
	}
	
	/// <summary>
	/// Change the state of this button.
	/// </summary>
	/// <param name="stateToGo">StateToGo.</param>
	void ChangeState( State stateToGo )
	{
		state = stateToGo;

		switch( state )
		{
		// The slot is empty (== no items)
		case State.EMPTY:
			collider.enabled = false;
			
			filler.enabled = false;
			icon.enabled = false;
			highlight.enabled = false;
			break;
			
		// The slot is not selected (== could be selected)
		case State.UNSELECTED:
			collider.enabled = true;
			
			filler.enabled = true;
			icon.enabled = true;
			highlight.enabled = false;
			
			icon.atlas = item.IconAtlasBlot;
			icon.spriteName = item.IconName;
			icon.MakePixelPerfect();
			icon.MarkAsChanged();
			
			filler.spriteName = fillerDefaultSpriteName;
			filler.MakePixelPerfect();
			filler.MarkAsChanged();
			
			break;
			
		// The slot is selected (== was pressed showing item info)
		case State.SELECTED:
			collider.enabled = true;
			
			filler.enabled = true;
			icon.enabled = true;
			highlight.enabled = true;
			
			icon.atlas = item.IconAtlasPressed;
			icon.spriteName = item.IconName;
			icon.MakePixelPerfect();
			icon.MarkAsChanged();
			
			filler.spriteName = fillerGlowSpriteName;
			filler.MakePixelPerfect();
			filler.MarkAsChanged();
			
			break;
			
		default:
			break;
		}
	}
	
	/// <summary>
	/// Called when this button is clicked.
	/// </summary>
	void OnClick()
	{
		// Instantiate the item info popup
		GameObject obj = (GameObject) Instantiate( parent.ItemInfoPopupPrefab );
		ItemInfoPopup popup = obj.GetComponent<ItemInfoPopup>();
		obj.transform.position = BookstandFsm.Instance.CurrentCenterPosition;

		// Initialize the popup
		popup.Initialize( item, ItemInfoPopup.InfoType.OpenedFromInventory );
		popup.OnDiscardItem = null;
		popup.OnHandleItem = null;
		popup.OnItemInfoClosed = null;
		popup.ShowDiscardButton = false;
		popup.ShowHandleButton = false;
	}
	
	/// <summary>
	/// Called when this button is pressed.
	/// </summary>
	/// <param name="isPressed">If set to <c>true</c> is pressed.</param>
	void OnPress( bool isPressed )
	{
		// Button pressed - set selected state
		if( isPressed )
		{
			ChangeState( State.SELECTED );
		}
		
		// Button released - set unselected state
		else
		{
			ChangeState( State.UNSELECTED );
		}
	}
}
