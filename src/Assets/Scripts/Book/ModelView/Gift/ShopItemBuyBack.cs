/*
 * Item the player can buy back. Items with MaxStack below 2 use the item name as id, while
 * stackable ones use the prototype id. The quantity starts at the stack count.
 */
using System;
using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class ShopItemBuyBack : ShopItem
{
	[SerializeThis]
	private int buyBackQuantity;

	private ShopItemBuyBack() {
	}

	public ShopItemBuyBack(LWItem i) {
		id = (i.MaxStack < 2) ? i.Name : i.Prototype.id;
		item = i;
		buyBackQuantity = i.StackCounter;
	}

	#region Instance Properties
	public int BuyBackQuantity {
		get {
			return buyBackQuantity;
		}
		set { 
			buyBackQuantity = value;
		}
	}
	#endregion Instance Properties
}
