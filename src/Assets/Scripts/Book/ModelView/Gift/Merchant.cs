using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
///  Normally we should make this class IEnumerable. But since IEnumerable
/// and persistence are not a good combination, we avoided it.
/// Use OnSaleItems().GetEnumerator() instead.
/// </summary>
[Serializable]
[DoNotSerializePublic]
public class Merchant : IDeserializationCallback {
	// merchant id
	public string name;
	
	#region Instance Properties
	[SerializeThis]
	private bool isPremium;
	
	[SerializeThis]
	private int restPrice;
	#endregion Instance Vars
	
	#region Instance Vars
	// items on Sale
	[SerializeThis]
	private List<ShopItemBuy> onSaleItems;

	// items on buy back
	[SerializeThis]
	private List<ShopItemBuyBack> onBuyBackItems;
		
	// dictionary used to access to shop buy items
	private Dictionary<string, ShopItemBuyBack> stackableBuyBackItemsDict;
	#endregion Instance Vars
	
	#region De/Constructor
	private Merchant() {
		Init_();
	}

	public Merchant(MerchantDescriptor desc) {
		Init_();
		
		isPremium = desc.isPremium;
		restPrice = desc.restPrice;
		
		// Initializing onSaleItems
		onSaleItems = new List<ShopItemBuy>();
		
		// initialize on sale items list
		int i = 0;
		ShopItemBuy shopItem;
		foreach (ShopItemDescriptor itemDesc in desc.itemDescriptors) {
			if (isPremium) {
				shopItem = new ShopItemPremium(String.Format("{0}#{1:D}", desc.name, i), itemDesc);
			} else {
				shopItem = new ShopItemBuy(String.Format("{0}#{1:D}", desc.name, i), itemDesc);
			}
			onSaleItems.Add(shopItem);
			i++;
		}
		
		// initialize on buy back items list
		onBuyBackItems = new List<ShopItemBuyBack>();
	}
	#endregion De/Constructor

	#region IDeserializationCallback implementation
	public virtual void OnDeserialization(object sender) {
		// deserialize all onSaleItems
		foreach (ShopItemBuy shopItem in onSaleItems) {
			shopItem.OnDeserialization(sender);
		}
		
		// deserialize all onBuyBackItems
		foreach (ShopItemBuyBack shopItem in onBuyBackItems) {
			shopItem.OnDeserialization(sender);
			
			// stackable items are accesed by id for speed reasons
			if (shopItem.Item.MaxStack > 1) {
				stackableBuyBackItemsDict.Add(shopItem.Item.Prototype.id, shopItem);
			}
		}
	}
	#endregion IDeserializationCallback implementation
	
	#region Instance Properties
	public int RestPrice {
		get {
			return restPrice;
		}
	}

	public IList<ShopItemBuy> OnSaleItems() {
		return onSaleItems;
	}

	/// <summary>
	/// Removes am item from inside the list of OnSaleItems
	/// (the merchant is trying to sell)
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	/// <param name='item'>
	/// Item to remove
	/// </param>
	public bool RemoveOnSaleItem(ShopItemBuy item) {
		return onSaleItems.Remove(item);
	}
	
	public IList<ShopItemBuyBack> OnBuyBackItems() {
		return onBuyBackItems;
	}

	public bool RemoveOnBuyBackItem(ShopItemBuyBack item) {
		bool isRemoved = onBuyBackItems.Remove(item);
		stackableBuyBackItemsDict.Remove(item.Item.Prototype.id);
		return isRemoved;
	}

	public void AddBuyBackItem(ShopItemBuyBack item) {
		if (item.Item.MaxStack < 2) {
			onBuyBackItems.Add(item);
		} else {
			onBuyBackItems.Add(item);
			stackableBuyBackItemsDict.Add(item.Item.Prototype.id, item);
		}
	}
	
	/// <summary>
	/// This access to stackable BuyBack items by id
	/// (cause of obvious performance reasons)
	/// </summary>
	/// <returns>
	/// a <see cref="ShopItemBuyBack"/> item corresponding to the id
	/// </returns>
	/// <param name='id'>
	/// id of the item which is needed to be returned
	/// </param>
	public ShopItemBuyBack GetStackableBuyBackItem(string id) {
		ShopItemBuyBack item = null;
		
		stackableBuyBackItemsDict.TryGetValue(id, out item);
		
		return item;
	}
	#endregion Instance Properties

	#region Helper Methods
	private void Init_() {
		stackableBuyBackItemsDict = new Dictionary<string,ShopItemBuyBack>();
	}
	#endregion Helper Methods
}
