/*
 * Item the player offers to sell, built like a buy-back entry. The id comes from the name or the
 * prototype depending on stack size, and the quantity from the stack count.
 */
using System;
using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class ShopItemSell : ShopItem
{
	[SerializeThis]
	private int sellQuantity;

	private ShopItemSell() {
	}

	public ShopItemSell(LWItem i) {
		id = (i.MaxStack < 2) ? i.Name : i.Prototype.id;
		item = i;
		sellQuantity = i.StackCounter;
	}

	#region Instance Properties
	public int SellQuantity {
		get {
			return sellQuantity;
		}
		set { 
			sellQuantity = value;
		}
	}
	#endregion Instance Properties
}
