using UnityEngine;

public class ShopItemListElement : ItemListElement
{
	public UniTextBox priceLabel;
	public GameObject quantityRoot;
	public UniTextBox quantityLabel;

	private ShopItem shopItem;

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

		int price;
		int quantity;
		if (item is ShopItemSell) {
			price = lwItem.ReducedPrice;
			quantity = (item as ShopItemSell).SellQuantity;
		} else if (item is ShopItemBuyBack) {
			price = lwItem.ReducedPrice;
			quantity = (item as ShopItemBuyBack).BuyBackQuantity;
		} else {
			price = lwItem.Price;
			quantity = lwItem.StackCounter;
		}

		priceLabel.text = price.ToString("D");
		priceLabel.FormatText();

		quantityRoot.SetActive(lwItem.MaxStack > 1);
		quantityLabel.text = quantity.ToString("D");
		quantityLabel.FormatText();

		SetDurability(lwItem.GetDurabilityStep());
	}
}
