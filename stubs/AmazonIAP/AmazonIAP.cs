// Stand-in for the Prime31 Amazon In-App Purchasing plugin's AmazonIAP. Written for this project from how the game calls it,
// not Prime31's code. The store is there but takes no payment: it knows no items, a purchase fails ("unpaid") and no Amazon
// user is signed in. The SDK reports itself available (in test mode: nothing is paid) before its first answer; every answer
// arrives through AmazonIAPManager's events on a later frame.
using System.Collections.Generic;
using UnityEngine;

public static class AmazonIAP
{
    static bool sdkAnnounced;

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
        string failure = string.IsNullOrEmpty(sku) ? "no sku" : "unpaid: the stand-in takes no payment";
        Debug.Log("AmazonIAP: purchase of " + sku + " failed: " + failure);
        AmazonIAPManager.Post(() => AmazonIAPManager.RaisePurchaseFailed(failure));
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
