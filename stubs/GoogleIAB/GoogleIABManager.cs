// Stand-in for the Prime31 Google In-App Billing plugin's GoogleIABManager: the object whose static events carry the billing
// service's answers. Written for this project from how the game subscribes to it, not Prime31's code. Answers posted by
// GoogleIAB are raised on the next frame by a GoogleIABManager in the scene (one is made, kept across scene loads, if none is).
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
    static GoogleIABManager runner;

    /// <summary>Queues an answer for the next frame.</summary>
    internal static void Post(Action answer)
    {
        pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
        if (runner == null) runner = (GoogleIABManager)FindObjectOfType(typeof(GoogleIABManager));
        if (runner == null)
        {
            var go = new GameObject("GoogleIABManager");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<GoogleIABManager>();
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

    internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
    internal static void RaiseBillingNotSupported(string error) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }
    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
    }
    internal static void RaiseQueryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
    internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
    {
        if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
    }
    internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
    internal static void RaisePurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
    internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
    }
    internal static void RaiseConsumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}
