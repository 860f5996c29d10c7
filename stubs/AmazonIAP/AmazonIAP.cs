// Stand-in for the Prime31 Amazon In-App Purchasing plugin's AmazonIAP. Written for this project from how the game calls it,
// not Prime31's code. The store is there but takes no payment: it knows no items, a purchase fails ("unpaid"), no Amazon user
// is signed in, and only a test's own call to ApproveNextPurchase() lets one purchase succeed. The SDK reports itself available
// (in test mode: nothing is paid) before its first answer; every answer arrives through AmazonIAPManager's events on a later frame.
using System.Collections.Generic;
using UnityEngine;

public static class AmazonIAP
{
    static bool sdkAnnounced;
    static bool approveNext;
    static int purchaseCount;

    /// <summary>Test-only: the next initiatePurchaseRequest succeeds instead of failing unpaid.</summary>
    public static void ApproveNextPurchase()
    {
        approveNext = true;
    }

    /// <summary>Answers that every requested sku is unavailable: the stand-in store has no items.</summary>
    public static void initiateItemDataRequest(string[] skus)
    {
        AnnounceSdk();
        if (skus == null)
        {
            AmazonIAPManager.Post(AmazonIAPManager.RaiseItemDataRequestFailed);
            return;
        }
        var unavailable = new List<string>(skus);
        AmazonIAPManager.Post(() => AmazonIAPManager.RaiseItemDataRequestFinished(unavailable, new List<AmazonItem>()));
    }

    public static void initiatePurchaseRequest(string sku)
    {
        AnnounceSdk();
        bool approved = approveNext;
        approveNext = false;
        string failure = null;
        if (string.IsNullOrEmpty(sku)) failure = "no sku";
        else if (!approved) failure = "unpaid: the stand-in takes no payment";
        if (failure != null)
        {
            Debug.Log("AmazonIAP: purchase of " + sku + " failed: " + failure);
            AmazonIAPManager.Post(() => AmazonIAPManager.RaisePurchaseFailed(failure));
            return;
        }
        var receipt = new AmazonReceipt(sku, sku + ".receipt" + (++purchaseCount));
        AmazonIAPManager.Post(() => AmazonIAPManager.RaisePurchaseSuccessful(receipt));
    }

    /// <summary>No Amazon user is signed in on the stand-in, so no user id is answered.</summary>
    public static void initiateGetUserIdRequest()
    {
        AnnounceSdk();
        Debug.Log("AmazonIAP: no Amazon user signed in, no user id");
    }

    static void AnnounceSdk()
    {
        if (sdkAnnounced) return;
        sdkAnnounced = true;
        AmazonIAPManager.Post(() => AmazonIAPManager.RaiseSdkAvailable(true));
    }
}
