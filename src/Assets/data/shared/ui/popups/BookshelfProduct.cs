/*
 * Models one bookshelf product: its SKU, store id, icon and price, plus flags derived from the
 * player's purchases. A non-null price alone marks it as available in the store, and that also
 * selects its title. UpdateState must run before the license, hidden-UI, prerequisite and in-app
 * flags mean anything, because they start false. Purchase hands the product to BookshelfManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BookshelfProduct {
	/// <summary>
	/// Acts are single chapters; the two passes cover several acts, as ProvidesAccessToSKU spells
	/// out.
	/// </summary>
	public enum SKU {
		Act1 = 1,
		Act2 = 2,
		Act3 = 3,
		Act4 = 4,

		Pass234 = 100,
		Pass34 = 101,
	}

	SKU _sku;
	string _productId;
	string _icon;
	string _description;
	string _price;

	bool _skuPurchased;
	bool _hasHiddenUI;
	bool _userHasLicenseToPlay;
	bool _isAvailableInApp;
	bool _purchaseBlockedByPrerequisite;

	/// <summary>
	/// Price and description start null, so the product counts as not in the store until a price is
	/// set.
	/// </summary>
	public BookshelfProduct(SKU s, string shortId, string icon, bool purchased) {
		_sku = s;
		_productId = shortId;
		_icon = icon;
		_description = null;
		_price = null;
	}

	public SKU sku { get { return _sku; } }
	public string icon { get { return _icon; } }
	public string productId { get { return _productId; } }

	public string price { get { return _price; } set { _price = value; } }
	public bool skuPurchased { get { return _skuPurchased; } set { _skuPurchased = value; } }

	public bool hasHiddenUI { get { return _hasHiddenUI; } }
	public bool userHasLicenseToPlay { get { return _userHasLicenseToPlay; } }
	public bool isAvailableInStore { get { return _price != null; } }
	public bool isAvailableInApp { get { return _isAvailableInApp; } }
	public bool updateIsRequiredToPlay { get { return !_isAvailableInApp; } }

	public bool purchaseBlockedByPrerequisite { get { return _purchaseBlockedByPrerequisite; } }

	/// <summary>
	/// For Act2 with a price, the key is "BOOKSHELF_ACT2_TITLE" with an empty fallback.
	/// </summary>
	public string title {
		get {
			return isAvailableInStore
				? GUILocalization.Instance.Localize(string.Format("BOOKSHELF_{0}_TITLE", _sku.ToString().ToUpper()), string.Empty)
				: GUILocalization.Instance.Localize("BOOKSHELF_COMING_SOON", "Coming Soon");
		}
	}

	public string description {
		get { return _description; }
		set { _description = value; }
	}

	public void UpdateState(HashSet<SKU> purchases) {
		switch (_sku) {
			// Acts 2 to 4 are in the app only when their settings flag, such as
			// "Common/Bookshelf/Allow/Act3", is true.
			case SKU.Act2: case SKU.Act3: case SKU.Act4:
				_isAvailableInApp = LWApplication.GetInstance().Settings.GetBool("Common/Bookshelf/Allow/" + _sku.ToString(), false);

				break;

			default:
				_isAvailableInApp = true;

				break;
		}

		if (purchases.Contains(_sku)) {
			_skuPurchased = true;
			_hasHiddenUI = false;
			_userHasLicenseToPlay = true;
			_purchaseBlockedByPrerequisite = false;
		}
		else {
			_skuPurchased = false;
			_hasHiddenUI = false;
			_userHasLicenseToPlay = false;
			_purchaseBlockedByPrerequisite = false;

			// For an unowned SKU, Act1 is always licensed. Act2 is licensed only by Pass234, and
			// Acts 3 and 4 by either pass. Act3 is blocked until Act2 is owned, and Act4 until
			// Act3.
			switch (_sku) {
				case SKU.Act1:
					_userHasLicenseToPlay = true;
					break;
				case SKU.Act2:
					_userHasLicenseToPlay = purchases.Contains(SKU.Pass234);
					break;
				case SKU.Act3:
					_userHasLicenseToPlay = purchases.Contains(SKU.Pass234) || purchases.Contains(SKU.Pass34);
					_purchaseBlockedByPrerequisite = !purchases.Contains(SKU.Act2);
					break;
				case SKU.Act4:
					_userHasLicenseToPlay = purchases.Contains(SKU.Pass234) || purchases.Contains(SKU.Pass34);
					_purchaseBlockedByPrerequisite = !purchases.Contains(SKU.Act3);
					break;

				// Pass34 stays visible only while Act2 is owned and neither Pass234 nor Act3 is;
				// with purchases {Act2}, it shows.
				case SKU.Pass234:
					_hasHiddenUI = purchases.Contains(SKU.Act2);
					break;
				case SKU.Pass34:
					_hasHiddenUI = purchases.Contains(SKU.Pass234) || !purchases.Contains(SKU.Act2) || purchases.Contains(SKU.Act3);
					break;

				// Reached only for an unowned SKU outside the six listed.
				default:
					throw new Exception("Invalid SKU");
			}
		}
	}

	/// <summary>
	/// A product grants its own SKU, and a pass also grants the acts it bundles.
	/// </summary>
	public bool ProvidesAccessToSKU(SKU sku) {
		if (sku == _sku) {
			return true;
		}

		switch (_sku) {
			case SKU.Pass234: return sku == SKU.Act2 || sku == SKU.Act3 || sku == SKU.Act4;
			case SKU.Pass34: return sku == SKU.Act3 || sku == SKU.Act4;
			default: return false;
		}
	}

	public void Purchase() {
		BookshelfManager.Instance.PurchaseProduct(this);
	}
}
