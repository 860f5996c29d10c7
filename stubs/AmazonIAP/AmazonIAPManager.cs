// Stand-in for the Prime31 Amazon In-App Purchasing plugin's AmazonIAPManager: the object whose static events carry the store's
// answers. Written for this project from how the game subscribes to it, not Prime31's code. Answers posted by AmazonIAP are
// raised on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmazonIAPManager : MonoBehaviour
{
    public static event Action<bool> onSdkAvailableEvent;
    public static event Action<string> onGetUserIdResponseEvent;
    public static event Action itemDataRequestFailedEvent;
    public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<AmazonReceipt> purchaseSuccessfulEvent;

    /// <summary>Answers come on the next frame, as the plugin's did.</summary>
    internal static void Post(Action answer)
    {
        Engine.Later(answer);
    }

    internal static void RaiseSdkAvailable(bool isTestMode) { if (onSdkAvailableEvent != null) onSdkAvailableEvent(isTestMode); }
    internal static void RaiseItemDataRequestFailed() { if (itemDataRequestFailedEvent != null) itemDataRequestFailedEvent(); }
    internal static void RaiseItemDataRequestFinished(List<string> unavailableSkus, List<AmazonItem> availableItems)
    {
        if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailableSkus, availableItems);
    }
    internal static void RaisePurchaseFailed(string reason) { if (purchaseFailedEvent != null) purchaseFailedEvent(reason); }
}
