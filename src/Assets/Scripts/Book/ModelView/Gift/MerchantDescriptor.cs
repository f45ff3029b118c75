/*
 * Asset data for a merchant: premium flag, rest price and item list. Instantiate builds a new
 * runtime Merchant from this data.
 */
using System.Collections.Generic;
using UnityEngine;

public class MerchantDescriptor : ScriptableObject {
	public bool isPremium;
	
	public int restPrice;
	
	public List<ShopItemDescriptor> itemDescriptors;
	
	public Merchant Instantiate() {
		return new Merchant(this);
	}
}

[System.Serializable]
public class ShopItemDescriptor {
	public LWItemPrototype itemPrototype;
}
