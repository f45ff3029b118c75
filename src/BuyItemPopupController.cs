/*
 * Popup for buying a ShopItemBuy entry at its full Price. SetItem fills in the title, icon,
 * details and owned count and resets the quantity text to 1; unique items hide the quantity
 * selector. The arrows step the quantity between 1 and 99 without wrapping, disabling an arrow's
 * collider at each end. The purchase button checks gold, splits the quantity into stacks and adds
 * them. If the stacks don't fit, it still charges, adds them through
 * AddItemsIncludingInfiniteChest and shows the no-space message instead of dismissing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuyItemPopupController : PopupController
{
	// serialized
	public UISprite itemIconSprite;
	public UniTextBox itemTypeLabel;
	
	public GameObject priceRoot;
	public UniTextBox itemPriceLabel;
	
	public GameObject purchaseButton;
	public GameObject quantitySelectionRoot;
	public UniTextBox quantityLabel;
	public GameObject increaseQuantityButton;
	public GameObject decreaseQuantityButton;
	public UniTextBox ownedQuantityLabel;

    // params
    ShopItemBuy item;
	/// <summary>
	/// Fixed at 99 by SetItem; the increase arrow is disabled when the quantity reaches it.
	/// </summary>
	int maxQuantity;
	GameObject fullBottomBar;
	
	GameObject itemDetails;
    bool allowPurchaseOnVirtualClick;
    bool playHover;
    bool playClick;
	
	/// <summary>
	/// Needs Awake to have run first, for itemDetails and fullBottomBar. The decrease arrow starts
	/// disabled because the quantity starts at 1.
	/// </summary>
	public void SetItem(ShopItemBuy i)
	{
		this.item = i;
		
		LWItemDescription description = LWItemsStrings.instance.ItemDescription(item.Item.Prototype.id);
		this.SetTitle(description.shortDesc, false);
        
        // Unit price; the arrow handlers later rewrite it as price times quantity.
        this.itemPriceLabel.text = item.Item.Price.ToString("D");
		this.itemPriceLabel.FormatText();
		
		this.itemIconSprite.atlas = item.Item.Prototype.IconAtlasBlot;
		this.itemIconSprite.spriteName = item.Item.Prototype.iconName;
		this.itemIconSprite.MakePixelPerfect();
		
		this.SetQuantitySelectionRootEnabled(!this.item.IsUnique);
		this.quantityLabel.text = "1";
		this.quantityLabel.FormatText();
		this.maxQuantity = 99;
		this.SetArrowEnabled(this.decreaseQuantityButton, false);
		
		ItemInfoPopup.FillItemDetails(this.itemDetails, item.Item);
		
		this.allowPurchaseOnVirtualClick = true;
		
		string inInventoryLabel = GUILocalization.Instance.Localize("SHOP_ITEM_QTY", "In inventory:");
		int itemCount = LWApplication.GetInstance().CurrentPlayerState.Equipment.GetItemCount(item.Item.Prototype, true, true, true);
		string inInventoryString = string.Format("{0} {1:D}", inInventoryLabel, itemCount);
		this.ownedQuantityLabel.text = inInventoryString;
		this.ownedQuantityLabel.FormatText();
	}
	
	/// <summary>
	/// Shows either the quantity selector or the full bottom bar, never both.
	/// </summary>
	void SetQuantitySelectionRootEnabled(bool activeValue)
	{
		this.quantitySelectionRoot.SetActive(activeValue);
		this.fullBottomBar.SetActive(!activeValue);
	}
	
	void Awake()
	{
		base.Awake();
		UIEventListener listener = UIEventListener.Get(this.purchaseButton);
		listener.onClick = (GameObject g) => { this.OnPurchaseButtonClicked(true); };
		
		// Both arrows react to press-hold using this timeout, which is 0 when the setting is
		// absent.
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
	
	/// <summary>
	/// On a gold shortfall only the no-money sequence runs. Otherwise the stacks are built, for
	/// example 45 with maxStack 20 gives 20, 20 and 5. Gold for the full quantity is taken whether
	/// or not CanAddItems accepts the stacks.
	/// </summary>
	void OnPurchaseButtonClicked(bool playSound)
	{
		LWEquipment playerEq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		int qty = int.Parse(this.quantityLabel.text);
		if (playerEq.Gold < this.item.Item.Price * qty)
		{
			this.allowPurchaseOnVirtualClick = false;
			if (playSound)
			{
				AudioManager.instance.PlaySound("sfx_paper_select");	
			}
			this.StartCoroutine(this.NotEnoughMoney());
			return;
		}
		List<LWItem> items;
		items = new List<LWItem>(Mathf.CeilToInt((float)qty / (float)item.Item.Prototype.maxStack)); 
		int count = qty;
		while (count > 0)
		{
			LWItem temp = item.Item.Prototype.Instantiate();
			temp.StackCounter = Mathf.Clamp(count, 0, item.Item.Prototype.maxStack);
			count -= temp.StackCounter;
			items.Add(temp);
		}
		if (!playerEq.CanAddItems(items, true))
		{
			this.allowPurchaseOnVirtualClick = false;
			if (playSound)
			{
				AudioManager.instance.PlaySound("sfx_item_money");
			}
			playerEq.Gold -= qty * this.item.Item.Price;
			playerEq.AddItemsIncludingInfiniteChest(items);
			this.StartCoroutine(this.NotEnoughSpace());
			return;
		}
		
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_item_money");
		}
		playerEq.Gold -= qty * this.item.Item.Price;
		playerEq.AddItems(items, true);
		
		// No extra info is passed, because this delegate's purchase callback takes no quantity.
		this.Dismiss(StandardButton.Yes, null);
	}
	
	/// <summary>
	/// No wrapping here: reaching 2 re-enables the decrease arrow, and reaching maxQuantity
	/// disables the increase arrow. Example: with a price of 5, going from 1 to 2 shows 10 and
	/// turns the decrease arrow on.
	/// </summary>
	void DoIncreaseQuantityButtonClicked(bool playSound)
	{
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
		}	
		int qty = int.Parse(this.quantityLabel.text);
		++qty;
		this.quantityLabel.text = qty.ToString("D");
		this.quantityLabel.FormatText();
		this.itemPriceLabel.text = (this.item.Item.Price * qty).ToString("D");
		this.itemPriceLabel.FormatText();
		if (qty == 2)
		{
			this.SetArrowEnabled(this.decreaseQuantityButton, true);
		}
		else if (qty == this.maxQuantity)
		{
			this.SetArrowEnabled(this.increaseQuantityButton, false);
		}
	}
	
	/// <summary>
	/// At 1 the decrease arrow is disabled again, and at 98 the increase arrow, which was disabled
	/// at 99, is re-enabled.
	/// </summary>
	void DoDecreaseQuantityButtonClicked(bool playSound)
	{
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
		}	
		int qty = int.Parse(this.quantityLabel.text);
		--qty;
		
		this.quantityLabel.text = qty.ToString("D");
		this.quantityLabel.FormatText();
		this.itemPriceLabel.text = (this.item.Item.Price * qty).ToString("D");
		this.itemPriceLabel.FormatText();
		if (qty == 1)
		{
			this.SetArrowEnabled(this.decreaseQuantityButton, false);
		}
		else if (qty == (this.maxQuantity - 1))
		{
			this.SetArrowEnabled(this.increaseQuantityButton, true);	
		}
	}
	
	void OnIncreaseQuantityButtonClicked(GameObject sender)
	{
		DoIncreaseQuantityButtonClicked(true);
	}
	
	void OnDecreaseQuantityButtonClicked(GameObject sender)
	{
		DoDecreaseQuantityButtonClicked(true);
	}
	
	/// <summary>
	/// Same sequence as the buy-back no-space handler, except the delegate's Back action simply
	/// becomes the purchase callback, since no quantity is involved.
	/// </summary>
	IEnumerator NotEnoughSpace()
    {
		this.GetPopupDelegate<BuyItemPopupDelegate>().SetPurchaseActionOnBack();
        
		PageInputBypass.Instance.Enable();
        ContentAnimationPlayer player = new ContentAnimationPlayer(new GameObject[] { this.itemDetails, this.purchaseButton, this.objMessageLabel.gameObject, this.priceRoot, this.quantitySelectionRoot }, "Exit");
        while (!player.HasFinished())
        {
            yield return null;
        }
		// Captured before SetQuantitySelectionRootEnabled(false) switches the bar on, to decide
		// whether the bar still needs its intro animation.
		bool fullBottomBarActive = this.fullBottomBar.activeSelf;
		this.itemDetails.SetActive(false);
		this.purchaseButton.SetActive(false);
		this.priceRoot.SetActive(false);
		this.SetQuantitySelectionRootEnabled(false);
		
        this.SetMessage(GUILocalization.Instance.Localize("BUY_NO_SPACE", "You don't have enough room left in your inventory."));
		
		
		if (fullBottomBarActive)
		{
			player = new ContentAnimationPlayer(new GameObject[] { this.objMessageLabel.gameObject }, "Intro");
		}
		else
		{
			player = new ContentAnimationPlayer(new GameObject[] { this.objMessageLabel.gameObject, this.fullBottomBar }, "Intro");
		}
        while (!player.HasFinished())
        {
            yield return null;
        }
		
		PageInputBypass.Instance.Disable();
	}
	
	/// <summary>
	/// Hides the purchase content, then shows and animates the no-money message with
	/// PageInputBypass enabled throughout. The delegate is not touched.
	/// </summary>
	IEnumerator NotEnoughMoney()
    {
		PageInputBypass.Instance.Enable();
        ContentAnimationPlayer player = new ContentAnimationPlayer(new GameObject[] { this.itemDetails, this.purchaseButton, this.objMessageLabel.gameObject, this.priceRoot, this.quantitySelectionRoot }, "Exit");
        while (!player.HasFinished())
        {
            yield return null;
        }
		this.itemDetails.SetActive(false);
		this.purchaseButton.SetActive(false);
		this.priceRoot.SetActive(false);
		this.SetQuantitySelectionRootEnabled(false);
		
        this.SetMessage(GUILocalization.Instance.Localize("BUY_NO_MONEY", "You don't have enough money to purchase this item."));
		
        player = new ContentAnimationPlayer(this.objMessageLabel.gameObject, "Intro");
        while (!player.HasFinished())
        {
            yield return null;
        }
		PageInputBypass.Instance.Disable();
	}
	
	/// <summary>
	/// Disabling the collider stops the arrow from receiving touches. The OnPress(false) message
	/// reaches any component on the arrow that handles it, none being required, so a press in
	/// progress is reported as released.
	/// </summary>
	void SetArrowEnabled(GameObject arrowRoot, bool enabled)
	{
		arrowRoot.GetComponent<Collider>().enabled = enabled;
		arrowRoot.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Reads back the collider state that SetArrowEnabled sets.
	/// </summary>
	bool IsArrowEnabled(GameObject arrowRoot)
	{
		return arrowRoot.GetComponent<Collider>().enabled;
	}

};
