/*
 * Sells one shop item from the player's equipment through a popup. SetItem fills in the title,
 * icon, price, stack count and details. Stackable items get a quantity selector whose buttons wrap
 * around between 1 and the maximum. The chosen quantity lives only as the text of quantityLabel
 * and is parsed back on each press. Selling removes the items, adds their price to the gold and
 * dismisses with Yes, passing the quantity as extra info. Awake must run before SetItem, since it
 * creates itemDetails and finds fullBottomBar.
 */
using UnityEngine;
using System.Collections;

public class SellItemPopupController : PopupController
{
	// serialized
	public UISprite itemIconSprite;
	public GameObject itemStackRoot;
	public UniTextBox itemStackLabel;
	
	public GameObject priceRoot;
	public UniTextBox itemPriceLabel;
	
	public GameObject sellButton;
	public GameObject quantitySelectionRoot;
	public UniTextBox quantityLabel;
	public UniTextBox maxQuantityLabel;
	public GameObject increaseQuantityButton;
	public GameObject decreaseQuantityButton;

	// params
	ShopItemSell item;
	bool isItemStackable;
	int maxQuantity;
	GameObject itemDetails;
	GameObject fullBottomBar;
	
	/// <summary>
	/// The quantity selector and the full bottom bar take turns: exactly one of them is active.
	/// </summary>
	void SetQuantitySelectionRootEnabled(bool activeValue)
	{
		this.quantitySelectionRoot.SetActive(activeValue);
		this.fullBottomBar.SetActive(!activeValue);
	}
	
	public void SetItem(ShopItemSell i)
	{
		this.item = i;
		this.isItemStackable = item.Item.MaxStack > 1;
		
		LWItemDescription description = LWItemsStrings.instance.ItemDescription(item.Item.Prototype.id);
		this.SetTitle(description.shortDesc, false);
		
		this.itemPriceLabel.text = item.Item.ReducedPrice.ToString("D");
		this.itemPriceLabel.FormatText();
		
		this.itemIconSprite.atlas = item.Item.Prototype.IconAtlasBlot;
		this.itemIconSprite.spriteName = item.Item.Prototype.iconName;
		this.itemIconSprite.MakePixelPerfect();
		
		// Capped to 0..99 for the selector, e.g. a SellQuantity of 150 gives 99.
		this.maxQuantity = Mathf.Clamp(this.item.SellQuantity, 0, 99);
		this.maxQuantityLabel.text = this.maxQuantity.ToString("D");
		this.maxQuantityLabel.FormatText();
		this.SetQuantitySelectionRootEnabled(this.isItemStackable);
		// Each item starts at quantity 1; a non-stackable item keeps it, and selling uses it as
		// the count.
		this.quantityLabel.text = "1";
		this.quantityLabel.FormatText();
		
		this.itemStackRoot.SetActive(this.isItemStackable);
		this.itemStackLabel.text = this.maxQuantity.ToString("D");
		this.itemStackLabel.FormatText();
		
		ItemInfoPopup.FillItemDetails(this.itemDetails, i.Item);
	}
	
	void Awake()
	{
		base.Awake();
		UIEventListener listener = UIEventListener.Get(this.sellButton);
		listener.onClick = (GameObject g) => { this.OnSellButtonClicked(true); };
		
		// Hold timeout for the quantity buttons, read from the settings with 0 as default.
		float holdTimeout = LWApplication.GetInstance().Settings.GetFloat("Book/Popup/PressHoldTimeout", 0f);
		HoldPressListener hpListener = HoldPressListener.Get(this.increaseQuantityButton);
		hpListener.holdTimeout = holdTimeout;
		hpListener.onPressHold = this.OnIncreaseQuantityButtonClicked;
		hpListener = HoldPressListener.Get(this.decreaseQuantityButton);
		hpListener.holdTimeout = holdTimeout;
		hpListener.onPressHold = this.OnDecreaseQuantityButtonClicked;
		
		Transform itemDetailsRoot = this.transform.FindChild("Contents/ItemDetailsRoot");
		GameObject prefab = BookResourceManager.GetItemDetailsPrefab();
		this.itemDetails = MonoBehaviour.Instantiate(prefab) as GameObject;
		Transform t = this.itemDetails.transform;
		t.parent = itemDetailsRoot;
		t.localPosition = Vector3.zero;
		
		this.fullBottomBar = this.transform.FindChild("Contents/FrameWithLogo/BottomBarFull").gameObject;
	}
	
	void SetQuantity(int qty)
	{
		this.quantityLabel.text = qty.ToString("D");
		this.quantityLabel.FormatText();
		// Price shown is the unit price times the quantity, e.g. 12 * 3 = 36.
		this.itemPriceLabel.text = (this.item.Item.ReducedPrice * qty).ToString("D");
		this.itemPriceLabel.FormatText();
	}
	
	void OnIncreaseQuantityButtonClicked(GameObject sender)
	{
		AudioManager.instance.PlaySound("sfx_paper_select");
		int qty = int.Parse(this.quantityLabel.text) + 1;
		// Past the maximum it wraps to 1, e.g. with a maximum of 5, increasing from 5 shows 1.
		if (qty > maxQuantity)
		{
			qty = 1;
		}
		SetQuantity(qty);
	}
	
	void OnDecreaseQuantityButtonClicked(GameObject sender)
	{
		AudioManager.instance.PlaySound("sfx_paper_select");
		int qty = int.Parse(this.quantityLabel.text) - 1;
		// Below 1 it wraps to the maximum, e.g. decreasing from 1 shows 5 when the maximum is 5.
		if (qty < 1)
		{
			qty = maxQuantity;
		}
		SetQuantity(qty);
	}
	
	void OnSellButtonClicked(bool playSound)
	{
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_item_money");
		}
		
		LWEquipment playerEq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		int qty = int.Parse(this.quantityLabel.text);
		if (this.isItemStackable)
		{
			playerEq.RemoveItemsOfType(this.item.Item.Prototype, qty);
		}
		else
		{
			playerEq.RemoveItem(this.item.Item);
		}
		// Gold grows by unit price times the quantity sold, e.g. 12 * 3 = 36.
		playerEq.Gold += this.item.Item.ReducedPrice * qty;
		
		// The quantity is the extra info that the popup's delegate receives on dismissal.
		this.Dismiss(StandardButton.Yes, qty);
	}
}
