/*
 * Item offered for sale. The id appends the prototype name to the given prefix, e.g. "smith#0"
 * becomes "smith#0#Sword". An item with MaxStack 1 counts as unique.
 */
using System;
using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class ShopItemBuy : ShopItem {
	[SerializeThis]
	protected bool isUnique;
	
	protected ShopItemBuy() {
	}

	public ShopItemBuy(string idPrefix, ShopItemDescriptor desc) {
		id = string.Format("{0}#{1}", idPrefix, desc.itemPrototype.name);
		item = desc.itemPrototype.Instantiate();
		isUnique = (item.MaxStack == 1);
	}
	
	public bool IsUnique {
		get {
			return isUnique;
		}
	}
}
