/// <summary>
/// Kinds of list element for shop, premium shop and key-binding lists.
/// </summary>
public enum ItemListTypeEnum
{
	IngameShopListElementTrade,
	IngameShopListElementSeparator,
	PremiumShopListElement,
	IngameShopListElementUpgrade,
	IngameShopListElementChest,
	KeyBindingListElement,
	KeyBindingListSeparator
}
