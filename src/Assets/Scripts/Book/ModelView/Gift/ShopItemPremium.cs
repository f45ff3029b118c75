/*
 * Shop entry that is also priced in real currency, starting at 0. The setter clamps negative
 * values to 0, so -1.5 becomes 0 while 4.99 is kept.
 */
using System;
using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class ShopItemPremium : ShopItemBuy {
	[SerializeThis]
	private float realCurrencyPrice;
	
	private ShopItemPremium() {
	}
	
	public ShopItemPremium(string idPrefix, ShopItemDescriptor desc) : base(idPrefix, desc) {
		realCurrencyPrice = 0;
	}
	
	#region Instance Properties

	public float RealCurrencyPrice {
		get {
			return realCurrencyPrice;
		}
		set {
			realCurrencyPrice = Mathf.Clamp(value, 0, float.PositiveInfinity);
		}
	}
	#endregion Instance Properties
}
