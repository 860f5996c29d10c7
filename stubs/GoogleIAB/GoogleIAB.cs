// Stand-in for the Prime31 Google In-App Billing plugin's GoogleIAB. Written for this project from how the game calls it, not
// Prime31's code. The billing service is there but takes no payment: a purchase fails ("unpaid"), the inventory holds only what
// was bought here, and only a test's own call to ApproveNextPurchase() lets one purchase succeed. Every answer arrives through
// GoogleIABManager's events on a later frame, as the plugin's answers do.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
    /// <summary>Google Play's reserved test product, bought by testPurchaseProduct().</summary>
    const string TestProductId = "android.test.purchased";

    /// <summary>True from consumeProduct until its answer is raised (the game also clears it in its handlers).</summary>
    public static bool consumingSomething;

    static bool bound;
    static bool autoVerifySignatures;
    static bool approveNext;
    static int purchaseCount;
    static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

    /// <summary>Test-only: the next purchase request (purchaseProduct or testPurchaseProduct) succeeds instead of failing unpaid.</summary>
    public static void ApproveNextPurchase()
    {
        approveNext = true;
    }

    /// <summary>Binds the billing service; without a public key to verify purchases with, billing is not supported.</summary>
    public static void init(string publicKey)
    {
        if (string.IsNullOrEmpty(publicKey))
        {
            GoogleIABManager.Post(() => GoogleIABManager.RaiseBillingNotSupported("no public key to verify purchases with"));
            return;
        }
        bound = true;
        GoogleIABManager.Post(GoogleIABManager.RaiseBillingSupported);
    }

    public static void unbindService()
    {
        bound = false;
    }

    public static void setAutoVerifySignatures(bool shouldVerify)
    {
        autoVerifySignatures = shouldVerify;
    }

    /// <summary>Answers with the owned purchases among the skus; the stand-in store lists no sku details.</summary>
    public static void queryInventory(string[] skus)
    {
        if (!bound)
        {
            GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventoryFailed("billing service is not bound"));
            return;
        }
        var purchases = new List<GooglePurchase>();
        foreach (string sku in skus ?? new string[0])
        {
            GooglePurchase p;
            if (sku != null && owned.TryGetValue(sku, out p) && !purchases.Contains(p)) purchases.Add(p);
        }
        GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, new List<GoogleSkuInfo>()));
    }

    public static void purchaseProduct(string sku)
    {
        Purchase(sku);
    }

    public static void testPurchaseProduct()
    {
        Purchase(TestProductId);
    }

    /// <summary>Consumes an owned product; consuming something not owned fails.</summary>
    public static void consumeProduct(string sku)
    {
        consumingSomething = true;
        GooglePurchase p = null;
        if (bound && sku != null && owned.TryGetValue(sku, out p)) owned.Remove(sku);
        string reason = !bound ? "billing service is not bound" : "item not owned: " + sku;
        GoogleIABManager.Post(() =>
        {
            consumingSomething = false;
            if (p != null) GoogleIABManager.RaiseConsumePurchaseSucceeded(p);
            else GoogleIABManager.RaiseConsumePurchaseFailed(reason);
        });
    }

    static void Purchase(string sku)
    {
        bool approved = approveNext;
        approveNext = false;
        string failure = null;
        if (!bound) failure = "billing service is not bound";
        else if (string.IsNullOrEmpty(sku)) failure = "no product id";
        else if (owned.ContainsKey(sku)) failure = "item already owned: " + sku;
        else if (!approved) failure = "unpaid: the stand-in takes no payment";
        if (failure != null)
        {
            Debug.Log("GoogleIAB: purchase of " + sku + " failed: " + failure);
            GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed(failure));
            return;
        }
        var purchase = new GooglePurchase(sku, sku + ".purchase" + (++purchaseCount));
        owned[sku] = purchase;
        bool verifyHere = !autoVerifySignatures;
        GoogleIABManager.Post(() =>
        {
            if (verifyHere) GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase.originalJson, purchase.signature);
            GoogleIABManager.RaisePurchaseSucceeded(purchase);
        });
    }
}
