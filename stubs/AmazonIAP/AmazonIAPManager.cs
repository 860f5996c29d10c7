// Stand-in for the Prime31 Amazon In-App Purchasing plugin's AmazonIAPManager: the object whose static events carry the store's
// answers. Written for this project from how the game subscribes to it, not Prime31's code. Answers posted by AmazonIAP are
// raised on the next frame by an AmazonIAPManager in the scene (one is made, kept across scene loads, if none is).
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

    static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
    static AmazonIAPManager runner;

    /// <summary>Queues an answer for the next frame.</summary>
    internal static void Post(Action answer)
    {
        pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
        if (runner == null) runner = (AmazonIAPManager)FindObjectOfType(typeof(AmazonIAPManager));
        if (runner == null)
        {
            var go = new GameObject("AmazonIAPManager");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<AmazonIAPManager>();
        }
    }

    void Update()
    {
        // Answers posted in an earlier frame, in order; those posted while raising wait for the next frame.
        while (true)
        {
            int i = pending.FindIndex(p => p.Key < Time.frameCount);
            if (i < 0) break;
            Action answer = pending[i].Value;
            pending.RemoveAt(i);
            answer();
        }
    }

    internal static void RaiseSdkAvailable(bool isTestMode) { if (onSdkAvailableEvent != null) onSdkAvailableEvent(isTestMode); }
    internal static void RaiseItemDataRequestFailed() { if (itemDataRequestFailedEvent != null) itemDataRequestFailedEvent(); }
    internal static void RaiseItemDataRequestFinished(List<string> unavailableSkus, List<AmazonItem> availableItems)
    {
        if (itemDataRequestFinishedEvent != null) itemDataRequestFinishedEvent(unavailableSkus, availableItems);
    }
    internal static void RaisePurchaseFailed(string reason) { if (purchaseFailedEvent != null) purchaseFailedEvent(reason); }
}
