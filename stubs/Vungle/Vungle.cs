// Stand-in for the Vungle video-ad plugin's Vungle class. Written for this project from how the game calls it, not Vungle's
// code. There is no ad network here: no advert is ever available, so none of the events is ever raised.
using System;
using UnityEngine;

public static class Vungle
{
    public static event Action onAdStartedEvent;
    public static event Action onAdEndedEvent;
    public static event Action onCachedAdAvailableEvent;
    public static event Action<double, double> onAdViewedEvent;

    public static void init(string androidAppId, string iosAppId)
    {
        Debug.Log("Vungle: init (android " + androidAppId + ", ios " + iosAppId + "), no adverts");
    }

    public static bool isAdvertAvailable()
    {
        return false;
    }

    public static void displayIncentivizedAdvert(bool showCloseButton, string user)
    {
        Debug.Log("Vungle: no advert to display");
    }
}
