/*
 * Fills one shop list row from a ShopItem: icon, name, price, quantity and durability. Sell and
 * buy-back items show the reduced price and their own trade quantity. Other items show the full
 * price and the stack count. Update redraws the quantity whenever it differs from the last shown
 * value.
 */
using UnityEngine;

public class ShopItemListElement : ItemListElement
{
	public UniTextBox priceLabel;
	public GameObject quantityRoot;
	public UniTextBox quantityLabel;

	private ShopItem shopItem;
	private int shownQuantity;

	public ShopItem GetShopItem()
	{
		return shopItem;
	}

	public void SetShopItem(ShopItem item)
	{
		shopItem = item;
		LWItem lwItem = item.Item;

		SetElementIcon(lwItem.IconAtlasBlot, lwItem.IconAtlasPressed, lwItem.IconName);
		SetElementName(LWItemsStrings.instance.ItemDescription(lwItem.Prototype.id).shortDesc);

		int price = item is ShopItemSell || item is ShopItemBuyBack ? lwItem.ReducedPrice : lwItem.Price;
		priceLabel.text = price.ToString("D");
		priceLabel.FormatText();

		// The quantity box is shown only for stackable items (MaxStack above 1), but the label
		// text is set either way.
		quantityRoot.SetActive(lwItem.MaxStack > 1);
		ShowQuantity();

		SetDurability(lwItem.GetDurabilityStep());
	}

	private int Quantity
	{
		get {
			if (shopItem is ShopItemSell)
				return (shopItem as ShopItemSell).SellQuantity;
			if (shopItem is ShopItemBuyBack)
				return (shopItem as ShopItemBuyBack).BuyBackQuantity;
			return shopItem.Item.StackCounter;
		}
	}

	private void ShowQuantity()
	{
		// Caching the shown value lets Update redraw only on a change.
		shownQuantity = Quantity;
		quantityLabel.text = shownQuantity.ToString("D");
		quantityLabel.FormatText();
	}

	// The sell tab changes its shop items' quantities after a trade
	private void Update()
	{
		// The null test covers frames before SetShopItem has been called.
		if (shopItem != null && Quantity != shownQuantity)
			ShowQuantity();
	}
}
