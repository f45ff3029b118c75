/*
 * Popup for buying a ShopItemBuyBack entry at its reduced price. SetItem fills in the title, icon,
 * details and owned count, and resets the quantity to 1; the quantity is kept only as text in
 * quantityLabel. The arrows change that quantity, wrapping between 1 and the buy-back limit. The
 * purchase button reads the label back and checks gold against the reduced price times the
 * quantity. It then starts the not-enough-money sequence, buys one unstackable item, or buys the
 * chosen number split into stacks. Awake must run before SetItem, because it creates the details
 * object and finds the bottom bar that SetItem uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuyBackItemPopupController : PopupController
{
	// serialized
	public UISprite itemIconSprite;
	public GameObject itemStackRoot;
	public UniTextBox itemStackLabel;
	
	public GameObject priceRoot;
	public UniTextBox itemPriceLabel;
	
	public GameObject purchaseButton;
	public GameObject quantitySelectionRoot;
	public UniTextBox quantityLabel;
	public UniTextBox maxQuantityLabel;
	public GameObject increaseQuantityButton;
	public GameObject decreaseQuantityButton;
	public UniTextBox ownedQuantityLabel;

    // params
    ShopItemBuyBack item;
	/// <summary>
	/// True when the item's MaxStack is greater than 1; it decides whether the quantity selector
	/// and the stack label are shown.
	/// </summary>
	bool isItemStackable;
	/// <summary>
	/// Buy-back quantity clamped to 0..99. It is the upper bound of the wrapping quantity selector
	/// and the number shown in the stack label.
	/// </summary>
	int maxQuantity;
	/// <summary>
	/// Instance of the item details prefab, created in Awake, filled by SetItem and hidden by both
	/// failure sequences.
	/// </summary>
	GameObject itemDetails;
	GameObject fullBottomBar;
    bool allowPurchaseOnVirtualClick;
    bool playHover;
    bool playClick;
	
	/// <summary>
	/// Keeps the quantity selector and the full bottom bar mutually exclusive: showing one hides
	/// the other.
	/// </summary>
	void SetQuantitySelectionRootEnabled(bool activeValue)
	{
		this.quantitySelectionRoot.SetActive(activeValue);
		this.fullBottomBar.SetActive(!activeValue);
	}
	
	/// <summary>
	/// Writes into itemDetails and, through SetQuantitySelectionRootEnabled, into fullBottomBar, so
	/// Awake must run first. For a non-stackable item the selector and stack label stay hidden, and
	/// the quantity stays at 1.
	/// </summary>
	public void SetItem(ShopItemBuyBack i)
	{
		this.item = i;
		this.isItemStackable = item.Item.MaxStack > 1;
		
		LWItemDescription description = LWItemsStrings.instance.ItemDescription(item.Item.Prototype.id);
		this.SetTitle(description.shortDesc, false);
        
        // Shows the unit price because the quantity is reset to 1 below; the arrow handlers later
        // rewrite it as unit price times quantity.
        this.itemPriceLabel.text = item.Item.ReducedPrice.ToString("D");
		this.itemPriceLabel.FormatText();
		
		this.itemIconSprite.atlas = item.Item.Prototype.IconAtlasBlot;
		this.itemIconSprite.spriteName = item.Item.Prototype.iconName;
		this.itemIconSprite.MakePixelPerfect();
		
		// Example: a BuyBackQuantity of 150 becomes 99, and a negative one becomes 0.
		this.maxQuantity = Mathf.Clamp(this.item.BuyBackQuantity, 0, 99);
		this.maxQuantityLabel.text = this.maxQuantity.ToString("D");
		this.maxQuantityLabel.FormatText();
		this.SetQuantitySelectionRootEnabled(this.isItemStackable);
		// The quantity is stored only in this label's text. The arrow handlers and the purchase
		// read it back with int.Parse.
		this.quantityLabel.text = "1";
		this.quantityLabel.FormatText();
		
		this.itemStackRoot.SetActive(this.isItemStackable);
		this.itemStackLabel.text = this.maxQuantity.ToString("D");
		this.itemStackLabel.FormatText();
		
		ItemInfoPopup.FillItemDetails(this.itemDetails, i.Item);
		
		this.allowPurchaseOnVirtualClick = true;
		
		string inInventoryLabel = GUILocalization.Instance.Localize("SHOP_ITEM_QTY", "In inventory:");
		int itemCount = LWApplication.GetInstance().CurrentPlayerState.Equipment.GetItemCount(item.Item.Prototype, true, true, true);
		string inInventoryString = string.Format("{0} {1:D}", inInventoryLabel, itemCount);
		this.ownedQuantityLabel.text = inInventoryString;
		this.ownedQuantityLabel.FormatText();
	}
	
	void Awake()
	{
		base.Awake();
		UIEventListener listener = UIEventListener.Get(this.purchaseButton);
		listener.onClick = (GameObject g) => { this.OnPurchaseButtonClicked(true); };
		
		// Both arrow buttons get the same press-hold timeout, which is 0 when the setting is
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
        // Created once per popup and placed at the local origin under Contents/ItemDetailsRoot.
        this.itemDetails = MonoBehaviour.Instantiate(prefab) as GameObject;
        Transform t = this.itemDetails.transform;
        t.parent = itemDetailsRoot;
		t.localPosition = Vector3.zero;
		
		this.fullBottomBar = this.transform.FindChild("Contents/FrameWithLogo/BottomBarFull").gameObject;
	}
	
	/// <summary>
	/// Adds one to the parsed quantity, wraps past maxQuantity back to 1, then reprices. Example:
	/// with maxQuantity 3 and a reduced price of 12, pressing at 2 shows 3 and 36, and pressing at
	/// 3 shows 1 and 12.
	/// </summary>
	void DoIncreaseQuantityButtonClicked(bool playSound)
	{
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
		}	
		int qty = int.Parse(this.quantityLabel.text);
		++qty;
		if (qty > maxQuantity)
		{
			qty = 1;
		}
		this.quantityLabel.text = qty.ToString("D");
		this.quantityLabel.FormatText();
		this.itemPriceLabel.text = (this.item.Item.ReducedPrice * qty).ToString("D");
		this.itemPriceLabel.FormatText();
	}
	
	/// <summary>
	/// Mirror of the increase step: going below 1 wraps to maxQuantity. With maxQuantity 3,
	/// pressing at 1 shows 3 and three times the reduced price.
	/// </summary>
	void DoDecreaseQuantityButtonClicked(bool playSound)
	{
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
		}	
		int qty = int.Parse(this.quantityLabel.text);
		--qty;
		if (qty < 1)
		{
			qty = maxQuantity;	
		}
		this.quantityLabel.text = qty.ToString("D");
		this.quantityLabel.FormatText();
		this.itemPriceLabel.text = (this.item.Item.ReducedPrice * qty).ToString("D");
		this.itemPriceLabel.FormatText();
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
	/// Checks gold against the same total the price label shows. On a shortfall nothing is charged
	/// and only the not-enough-money sequence starts; otherwise the item's MaxStack picks the
	/// single-item path or the stacked path.
	/// </summary>
	void OnPurchaseButtonClicked(bool playSound)
	{
		LWEquipment playerEq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		int qty = int.Parse(this.quantityLabel.text);
		if (playerEq.Gold < this.item.Item.ReducedPrice * qty)
		{
			this.allowPurchaseOnVirtualClick = false;
			if (playSound)
			{
				AudioManager.instance.PlaySound("sfx_paper_select");	
			}
			this.StartCoroutine(this.NotEnoughMoney());
			return;
		}
		
		if (playSound)
		{
			AudioManager.instance.PlaySound("sfx_item_money");
		}
		if (item.Item.MaxStack > 1)
		{
			this.PurchaseStackableItems(qty);
		}
		else
		{
			this.PurchaseUnstackableItem();
		}
	}
	
	/// <summary>
	/// Charges one reduced price in both branches. If CanAddItem refuses, the item goes through
	/// AddItemIncludingInfiniteChest and the no-space sequence runs with quantity 1, so the popup
	/// stays open. Otherwise the popup is dismissed with Yes and extra info 1.
	/// </summary>
	void PurchaseUnstackableItem()
	{
		LWEquipment playerEq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		if (!playerEq.CanAddItem(item.Item, true))
		{
			playerEq.Gold -= item.Item.ReducedPrice;
			playerEq.AddItemIncludingInfiniteChest(item.Item);
			this.StartCoroutine(this.NotEnoughSpace(1));
		}
		else
		{
			playerEq.Gold -= item.Item.ReducedPrice;
			playerEq.AddItem(item.Item, true);
			this.Dismiss(StandardButton.Yes, 1);
		}
			
		// DEBUG: Damage weapons
		if (Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/DamageWeaponsOnBuyBack", false))
		{
			// Runs only in debug builds with the setting on. A weapon at durability step 2 drops
			// to a tenth of its durability and one at step 1 drops to zero; other steps are left
			// unchanged.
			LWWeapon weapon = item.Item as LWWeapon;
			if (weapon != null)
			{
				switch (weapon.GetDurabilityStep())
				{
				case 2:
					weapon.Durability *= 0.1f;
					break;
				case 1:
					weapon.Durability = 0f;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Splits the quantity into stacks of at most the prototype's maxStack, with the list sized by
	/// ceiling division. Example: 25 with maxStack 10 gives stacks of 10, 10 and 5 in a list of
	/// capacity 3. Gold for the whole quantity is taken in both branches.
	/// </summary>
	void PurchaseStackableItems(int quantity)
	{
		List<LWItem> items;
		LWEquipment playerEq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		items = new List<LWItem>(Mathf.CeilToInt((float)quantity / (float)item.Item.Prototype.maxStack)); 
		int qty = quantity;
		while (qty > 0)
		{
			LWItem temp = item.Item.Prototype.Instantiate();
			// The clamp caps each stack at maxStack, and the loop ends once the remainder reaches
			// 0.
			temp.StackCounter = Mathf.Clamp(qty, 0, item.Item.Prototype.maxStack);
			qty -= temp.StackCounter;
			items.Add(temp);
		}
		if (!playerEq.CanAddItems(items, true))
		{
			playerEq.Gold -= quantity * item.Item.ReducedPrice;
			playerEq.AddItemsIncludingInfiniteChest(items);
			this.StartCoroutine(this.NotEnoughSpace(quantity));
		}
		else
		{
			playerEq.Gold -= quantity * item.Item.ReducedPrice;
			playerEq.AddItems(items, true);
			
			// The quantity travels as extra info, which the delegate casts to int for its purchase
			// callback.
			this.Dismiss(StandardButton.Yes, quantity);
		}
	}
	
	/// <summary>
	/// First sets the delegate's Back action to report this quantity, so that closing with Back
	/// still reports the charged purchase. PageInputBypass stays enabled from the start of the exit
	/// animation until the message intro ends.
	/// </summary>
	IEnumerator NotEnoughSpace(int quantity)
    {
		this.GetPopupDelegate<BuyBackItemPopupDelegate>().SetPurchaseActionOnBack(quantity);
        
		PageInputBypass.Instance.Enable();
        ContentAnimationPlayer player = new ContentAnimationPlayer(new GameObject[] { this.itemDetails, this.purchaseButton, this.objMessageLabel.gameObject, this.priceRoot, this.quantitySelectionRoot }, "Exit");
        while (!player.HasFinished())
        {
            yield return null;
        }
		// Read before SetQuantitySelectionRootEnabled(false) switches the bar on. If the bar was
		// already visible it is not animated again; otherwise it animates in together with the
		// message.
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
	/// Same exit-then-message sequence as NotEnoughSpace, but it leaves the delegate's Back action
	/// unchanged and animates only the message label.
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
};
