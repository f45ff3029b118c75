// Stand-in for Prime31's Google in-app billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo):
// answers unpaid. Products are listed, nothing is owned, a purchase does not complete; only a test may set a product owned.
using System;
using System.Collections.Generic;
using System.Linq;

public static class GoogleIAB
{
    static readonly HashSet<string> owned = new HashSet<string>();

    /// <summary>Billing is there: billingSupportedEvent follows.</summary>
    public static void init(string publicKey)
    {
        Prime31Callbacks.Later(GoogleIABManager.BillingSupported);
    }

    /// <summary>Lists every sku asked for, with a price; the purchases are the owned ones among them.</summary>
    public static void queryInventory(string[] skus)
    {
        var purchases = skus.Where(owned.Contains).Select(s => new GooglePurchase(s)).ToList();
        var products = skus.Select(s => new GoogleSkuInfo(s)).ToList();
        Prime31Callbacks.Later(() => GoogleIABManager.QueryInventorySucceeded(purchases, products));
    }

    /// <summary>The purchase never completes: purchaseFailedEvent follows.</summary>
    public static void purchaseProduct(string sku)
    {
        string message = owned.Contains(sku) ? "Item Already Owned" : "Purchase not completed: no billing service";
        Prime31Callbacks.Later(() => GoogleIABManager.PurchaseFailed(message));
    }

    /// <summary>For tests only: sets a product owned (or not), as if it had been bought before.</summary>
    public static void SetOwnedForTest(string sku, bool isOwned = true)
    {
        if (isOwned)
            owned.Add(sku);
        else
            owned.Remove(sku);
    }
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;

    internal static void BillingSupported()
    {
        billingSupportedEvent?.Invoke();
    }

    internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
    {
        queryInventorySucceededEvent?.Invoke(purchases, products);
    }

    internal static void PurchaseFailed(string message)
    {
        purchaseFailedEvent?.Invoke(message);
    }
}

public class GooglePurchase
{
    public enum GooglePurchaseState
    {
        purchased,
        canceled,
        refunded
    }

    public GooglePurchase(string productId)
    {
        this.productId = productId;
    }

    public string productId;
    public GooglePurchaseState purchaseState = GooglePurchaseState.purchased;

    public override string ToString()
    {
        return "<GooglePurchase> productId: " + productId + ", purchaseState: " + purchaseState;
    }
}

public class GoogleSkuInfo
{
    public GoogleSkuInfo(string productId)
    {
        this.productId = productId;
        description = productId;
    }

    public string productId;
    public string description;
    public string price = "$2.99";
}
