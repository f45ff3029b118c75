/*
 * Keeps the catalogue of book products and connects it to Google Play billing through GoogleIAB
 * events. Awake builds the fixed product list, subscribes to the billing events, starts billing
 * and asks for product data. Billing support is unknown until an event arrives, so that request is
 * parked in requestProductDataPending and then resumed or failed by the supported or not-supported
 * handler. Inventory results set purchase flags, descriptions and prices. UpdateProductStates then
 * recomputes every product's state and notifies the single registered delegate and the crystal
 * buttons. Purchases start in PurchaseProduct and end in the success or failure handlers, which
 * report back only for the purchase recorded as pending.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Manager for in-app purchases.
/// </summary>
public class BookshelfManager : MonoBehaviour {
	/// <summary>
	/// Store ids are this prefix plus a three-digit suffix; ids starting with "internal." never
	/// reach the store.
	/// </summary>
	private const string productIdPrefix = "com.melvifen.lonewolf.inapp.";

	private const string googleIABKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

    /// <summary>
    /// Set once a successful inventory query has filled in descriptions and prices, and never
    /// cleared, so later requests are answered from the cached list.
    /// </summary>
    private bool hasProductData = false;
    /// <summary>
    /// Stops a second inventory query from starting while one is outstanding; both the success and
    /// failure paths clear it.
    /// </summary>
    private bool requestProductDataInProgress = false;

	private enum TriState : int {
		No = 0, Yes = 1, MayBe = 2,
	}
	
    /// <summary>
    /// Stays MayBe until one of the billing events sets Yes or No.
    /// </summary>
    private TriState _canMakePayments = TriState.MayBe;
    private string _canMakePaymentsErrorMsg = null;
    /// <summary>
    /// True when product data was requested before billing support was known; the billing event
    /// handlers consume it and carry the request on.
    /// </summary>
    private bool requestProductDataPending = false;

    private List<BookshelfProduct> products;
    private BookshelfManagerDelegate delegateObj = null;
	/// <summary>
	/// Product id of the purchase awaiting a result, or null; only one is tracked, so a second
	/// purchase replaces the first.
	/// </summary>
	private string purchasePending = null;
    private static BookshelfManager instance = null;

    public static BookshelfManager Instance {
        get {
            if (instance == null) {
				// Creates the host object lazily and keeps it across scene loads; Awake does the
				// setup.
				GameObject managerObj = new GameObject("_BookshelfManager");
				DontDestroyOnLoad(managerObj);
				instance = managerObj.AddComponent<BookshelfManager>();
            }
            return instance;
        }
    }

    void Awake() {
        if (instance != null) {
            // A second component added after the singleton exists fails here; the getter's own
            // component passes, because instance is assigned only after AddComponent returns.
            throw new Exception("Can't have more than one instance of BookshelfManager");
        }
        products = new List<BookshelfProduct> {
			new BookshelfProduct(BookshelfProduct.SKU.Pass234, productIdPrefix + "004", "bookshelf_season_pass", false),
			new BookshelfProduct(BookshelfProduct.SKU.Pass34, productIdPrefix + "101", "bookshelf_season_pass", false),
			new BookshelfProduct(BookshelfProduct.SKU.Act1, "internal.act1", "bookshelf_act01", true),
			new BookshelfProduct(BookshelfProduct.SKU.Act2, productIdPrefix + "100", "bookshelf_act02", false),
			new BookshelfProduct(BookshelfProduct.SKU.Act3, productIdPrefix + "102", "bookshelf_act03", false),
			new BookshelfProduct(BookshelfProduct.SKU.Act4, productIdPrefix + "103", "bookshelf_act04", false),
        };
        // The internal product is never queried from the store, so its description and price are
        // set to empty here instead of being left null.
        SetProductData("internal.act1", String.Empty, String.Empty);

		GoogleIABManager.billingSupportedEvent += google_BillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += google_BillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += google_QueryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += google_QueryInventoryFailedEvent;
		GoogleIABManager.purchaseSucceededEvent += google_PurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += google_PurchaseFailedEvent;

		// Billing starts only after the handlers are subscribed, so the support events are already
		// being heard.
		GoogleIAB.init(googleIABKey);

		// States are first computed with nothing purchased, before any store data exists.
		UpdateProductStates();
        RequestProductsData();
    }

    public void SetDelegate(BookshelfManagerDelegate delObj) {
        // Only one delegate is held; a new one replaces the old one with a warning.
        if (delegateObj != null) {
            Log.LogWarning("BookshelfManager.SetDelegate({0}) steals delegate (was {1})", delObj, delegateObj);
        }
        delegateObj = delObj;
    }

    public void ResetDelegate(BookshelfManagerDelegate delObj) {
        // Clears only when the caller is the current holder, so a stale caller cannot remove a
        // newer delegate.
        if (delegateObj == delObj) {
            delegateObj = null;
        } else {
            Log.LogWarning("BookshelfManager.ResetDelegate({0}) called while delegate is {1}", delObj, delegateObj);
        }
    }

    private void UpdateProductStates() {
        // Purchased SKUs are collected first, so each product's UpdateState sees the complete set
        // whatever its place in the list.
        var purchased = new HashSet<BookshelfProduct.SKU>();
        foreach (var product in products) {
            if (product.skuPurchased) {
                purchased.Add(product.sku);
            }
        }

        foreach (var product in products) {
            product.UpdateState(purchased);
        }

        // The list is reported only once store data exists, so the call made from Awake stays
        // silent.
        if (delegateObj != null && hasProductData) {
            delegateObj.BookshelfProductListUpdated(this);
        }

        // Handle incremental updates
        var arr = FindObjectsOfType(typeof(MainMenuCrystalButton));
		// Every crystal button in the scene refreshes its state from this manager.
		foreach (MainMenuCrystalButton obj in arr) {
			obj.UpdateState(this);
		}
    }

    void Start() {
        // Too early in Awake()
        UpdateBookNotifications();
    }

	private void UpdateBookNotifications() {
		// Rechecks the unlock on one Book in the scene; nothing happens when none is loaded.
		var book = FindObjectOfType(typeof(Book)) as Book;
		if (book != null) {
			book.CheckSommersackUnlock();
		}
	}

    /// <summary>
    /// Linear search by exact id; logs an error and returns null when the id is absent.
    /// </summary>
    private BookshelfProduct ProductWithId(string id) {
        foreach (var product in products) {
            if (product.productId == id)
                return product;
        }
        Log.LogError("Can't find Bookshelf product with id {0}", id);
        return null;
    }

    private void SetProductPurchased(string id, bool purchased = true) {
        var product = ProductWithId(id);
        product.skuPurchased = purchased;
    }

    public bool RequestProductsData() {
        // Yes queries at once. No reports the stored or default error and returns false. MayBe
        // defers the request until a billing event arrives. True means a result is still to come.
        switch(CanMakePayments()) {
            case TriState.Yes:
                requestProductDataPending = false;
                return DoRequestProductsData();
            case TriState.No:
                requestProductDataPending = false;
                if (delegateObj!=null) delegateObj.BookshelfProductDataRequestCompleted(this, CanMakePaymentsErrorMsg());
                return false;
            case TriState.MayBe:
            default:
                requestProductDataPending = true;
                return true;
        }
    }

    private bool DoRequestProductsData() {
        // Cached data is reported straight away, and false is returned because nothing is pending.
        if (hasProductData) {
            if (delegateObj != null) {
                delegateObj.BookshelfProductListUpdated(this);
                delegateObj.BookshelfProductDataRequestCompleted(this, null);
            }
            return false;
        } else if (requestProductDataInProgress) {
            return true;
        } else {
            requestProductDataInProgress = true;
			// Only store ids are sent: five of the six listed products, leaving out the internal
			// one.
			GoogleIAB.queryInventory((from p in products select p.productId).Where(s => !s.StartsWith("internal.")).ToArray());
            return true;
        }
    }

    private void OnProductListReceivedSuccess() {
        hasProductData = true;
        UpdateProductStates();
        UpdateBookNotifications();
        if (delegateObj != null) {
            delegateObj.BookshelfProductDataRequestCompleted(this, null);
        }
        // Cleared last, so a delegate that asks again from inside the callback is answered from
        // the cache.
        requestProductDataInProgress = false;
    }

    private void OnProductListReceivedFailure(string msg = null) {
        if (delegateObj != null) {
            // With msg "timeout", the delegate gets the failure sentence followed by "Error
            // message is 'timeout'.", both localized. hasProductData stays false, so the next
            // request queries again.
            string str = GUILocalization.Instance.Localize("BOOKSHELF_REQUEST_DATA_FAILED","Failed retrieving product data from the online store.");
            if (!string.IsNullOrEmpty(msg)) {
                str += string.Format(GUILocalization.Instance.Localize("BOOKSHELF_REQUEST_ERROR_MESSAGE","Error message is '{0}'."), msg);
            }
            delegateObj.BookshelfProductDataRequestCompleted(this, str);
        }
        requestProductDataInProgress = false;
    }

    /// <summary>
    /// Set product title and price from localized data pulled from store.
    /// </summary>
    public void SetProductData(string productId, string description, string price) {
        var product = ProductWithId(productId);
        product.description = description;
        product.price = price;
    }

    /// <summary>
    /// Starts the purchase of the given product.
    /// </summary>
    public void PurchaseProduct(BookshelfProduct product) {
        // An already purchased product completes at once with no error and without contacting the
        // store.
        if (product.skuPurchased) {
            Log.LogWarning("Product {0} already purchased", product.productId);
            if (delegateObj!=null) delegateObj.BookshelfProductPurchaseCompleted(this, false, null);
            return;
        }
        if (purchasePending != null) {
            Log.LogWarning("A purchase for product {0} is still pending", purchasePending);
        }
        purchasePending = product.productId;
		// The store call runs after a short delay, not within this call.
		ExecuteSoon(() => GoogleIAB.purchaseProduct(product.productId));
    }

    /// <summary>
    /// Products visible in this store.
    /// </summary>
    public IEnumerable<BookshelfProduct> GetProducts() {
		// Filtering happens lazily as the caller enumerates, so internal products are skipped on
		// every pass.
		using(var it = products.GetEnumerator()) {
        	while (it.MoveNext()) {
				var product = it.Current;
				if( product.productId.StartsWith("internal.")) {
					// internal products aren't visible
					continue;
				} else {
					yield return product;
				}
			}
		}
    }

    public BookshelfProduct GetProduct(BookshelfProduct.SKU sku) {
        foreach (var product in products) {
            if (product.sku == sku)
                return product;
        }
        // Each SKU tried in GetProductForStory, including the fallback, must be in the list or
        // this throws.
        throw new Exception("Invalid SKU");
    }

    /// <summary>
    /// Reports that restoring purchases is not available on this platform.
    /// </summary>
    public void RestorePurchases() {
		ExecuteSoon(() => {
           if (delegateObj != null) {
                delegateObj.BookshelfRestorePurchaseCompleted(this, "Restore not implemented on Android");
            }
		});
    }

	private void ExecuteSoon(System.Action action) {
		TimeManager.WaitForRealTimeSeconds(this, 0.1f, action);
	}

    // Emulate some latency
    private void EmulateDelay(System.Action action) {
        TimeManager.WaitForRealTimeSeconds(this, 3, action);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Platform-neutral stuff

    private void SetCanMakePayments(bool canMakePayments) {
        // Works like the billing event handlers: only a request parked while support was unknown
        // is resumed or failed. Unlike them, it does not record the new support state.
        if (requestProductDataPending) {
            requestProductDataPending = false;
            if (canMakePayments) {
                DoRequestProductsData();
            } else {
                if (delegateObj!=null) delegateObj.BookshelfProductDataRequestCompleted(this, CanMakePaymentsErrorMsg());
            }
        }
    }

    private void OnPurchaseSuccessful(string productId) {
        SetProductPurchased(productId, true);
        UpdateProductStates();
        UpdateBookNotifications();
        Flurry.LogEvent("BOOKSHELF_PURCHASE", "product", productId);
        // The purchased flag and the analytics event apply to any successful product, but the
        // delegate hears only about the pending one; a success for a different id leaves the
        // pending entry in place.
        if (purchasePending == productId) {
            purchasePending = null;
            if (delegateObj!=null) delegateObj.BookshelfProductPurchaseCompleted(this, false /* userCanceled */, null /* feedback */);
        }
    }

    private void OnPurchaseFailed(bool userCanceled, string msg) {
        // A failure with no pending purchase is ignored, so stray store errors never reach the
        // delegate.
        if (purchasePending != null) {
            Flurry.LogEvent("BOOKSHELF_PURCHASE_FAILED", "product", purchasePending, "userCanceled", userCanceled.ToString());
            purchasePending = null;
            if (delegateObj!=null) delegateObj.BookshelfProductPurchaseCompleted(this, userCanceled, msg);
        }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Android-specific

    private void google_BillingSupportedEvent() {
        Log.LogInfo("google_BillingSupportedEvent");
        _canMakePayments = TriState.Yes;
        if (requestProductDataPending) {
            requestProductDataPending = false;
            DoRequestProductsData();
        }
    }

    private void google_BillingNotSupportedEvent( string msg ) {
        Log.LogInfo("google_BillingNotSupportedEvent: {0}", msg);
        _canMakePayments = TriState.No;
        _canMakePaymentsErrorMsg = msg;
        if (requestProductDataPending) {
            requestProductDataPending = false;
            if (delegateObj!=null) delegateObj.BookshelfProductDataRequestCompleted(this, CanMakePaymentsErrorMsg());
        }
    }

    void google_QueryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> products ) {
        Log.LogInfo("google_QueryInventorySucceededEvent: {0}", products);
        foreach (var purchase in purchases) {
            // Each purchase sets the flag to whether its state is purchased, so any other state
            // clears the flag.
            SetProductPurchased(purchase.productId, purchase.purchaseState == GooglePurchase.GooglePurchaseState.purchased);
        }
        // An empty product list counts as failure, even though the purchase flags above have
        // already been applied.
        if (products.Count == 0) {
            OnProductListReceivedFailure(null);
        } else {
            foreach (var sku in products) {
                SetProductData(sku.productId, sku.description, sku.price);
            }
            OnProductListReceivedSuccess();
        }
    }   

    void google_QueryInventoryFailedEvent( string msg ) {
        Log.LogInfo("google_QueryInventoryFailedEvent: {0}", msg);
        OnProductListReceivedFailure(msg);
    }

    void google_PurchaseSucceededEvent( GooglePurchase purchase ) {
        Log.LogInfo("google_PurchaseSucceededEvent: {0}", purchase);
        // A success event in any other purchase state is only logged, and the purchase stays
        // pending.
        if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.purchased ) {
            OnPurchaseSuccessful(purchase.productId);
        }
    }

    void google_PurchaseFailedEvent( string msg ) {
        Log.LogInfo("google_PurchaseFailedEvent: {0}", msg);
        // This handler reports every failure as not canceled by the user.
        OnPurchaseFailed(false, msg);
    }

    public static string LaunchAppStoreLabel() {
     return GUILocalization.Instance.Localize("ENDCHAPTER_LAUNCH_GOOGLEPLAY", "Launch Google Play");
    }

    public static void LaunchAppStore() {
        Application.OpenURL("market://details?id=com.melvifen.lonewolf");
    }

    public void ShowRateMePopup() {
        var title = GUILocalization.Instance.Localize("RATE_ME_TITLE","Support the Kai Order");
        var message = GUILocalization.Instance.Localize("RATE_ME_MESSAGE", "Show your allegiance to the Kai. Rate Sam Carter's Lone Wolf!");
        EtceteraAndroid.askForReview( 5, 1, 8, title, message, false );
    }

    TriState CanMakePayments() {
        return _canMakePayments;
    }

    string CanMakePaymentsErrorMsg() {
        // A message from the not-supported event takes priority over the localized default.
        if (_canMakePaymentsErrorMsg != null) {
            return _canMakePaymentsErrorMsg;
        }
        return GUILocalization.Instance.Localize("BOOKSHELF_CANT_MAKE_PAYMENTS","This device is not configured to make payments. Please check your device configuration.");
    }

    public BookshelfProduct GetProductForStory(string story) {
        // Finds the SKU a story requires: the stored Base64 SHA-256 digest is compared with
        // digests built from two fixed strings, the story and each candidate SKU's enum name.
        var sha256 = new SHA256Managed();
        Registry registry = LWApplication.GetInstance().Settings;
        string skuHash64 = registry.GetString(String.Format("Book/EndChapter/SKURequirement/{0}",story), string.Empty);
        byte[] storedSkuHash = Convert.FromBase64String(skuHash64);
        // Candidates are SKU values 4 down to 1, so the first match in that order wins, and value
        // 0 is never tried.
        for (int n = 4; n>0; n--) {
            var sku = (BookshelfProduct.SKU)n;
            var hashInput = String.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                "SKU_SALT_PLACEHOLDER_1",
                story,
                sku,
                story,
                "SKU_SALT_PLACEHOLDER_2",
                sku);
            var givenSkuHash = sha256.ComputeHash(Encoding.UTF8.GetBytes(hashInput));
            if (storedSkuHash.SequenceEqual(givenSkuHash)) {
                return GetProduct(sku);
            }
        }
        // When nothing matches, the error is logged and Act4 is returned as the requirement.
        Log.LogError("Invalid value in SKURequirement");
        return GetProduct(BookshelfProduct.SKU.Act4);
    }
}
