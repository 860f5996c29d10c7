// Stand-in for the Yerdy analytics / monetisation SDK's Yerdy class. Written for this project from how the game calls it, not
// Yerdy's code. There is no Yerdy service here: the player is not a premium (paying) user and every report is only logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Yerdy
{
    public static bool IsPremiumUser()
    {
        return false;
    }

    public static void EarnedCurrency(Dictionary<string, int> currencies)
    {
        Debug.Log("Yerdy EarnedCurrency " + Format(currencies));
    }

    public static void PurchasedItem(string itemName, Dictionary<string, int> currencies, bool onSale)
    {
        Debug.Log("Yerdy PurchasedItem " + itemName + " for " + Format(currencies) + (onSale ? " (on sale)" : ""));
    }

    public static void PurchasedInApp(YerdyPurchase purchase, Dictionary<string, int> currencies)
    {
        Debug.Log("Yerdy PurchasedInApp " + purchase + " giving " + Format(currencies));
    }

    public static void LogAdRequest(string network)
    {
        Debug.Log("Yerdy LogAdRequest " + network);
    }

    public static void LogAdFill(string network)
    {
        Debug.Log("Yerdy LogAdFill " + network);
    }

    /// <summary>No service: there is never a pull message to show.</summary>
    public static bool IsMessageAvailable(string placement)
    {
        return false;
    }

    public static bool ShowMessage(string placement)
    {
        Debug.Log("Yerdy ShowMessage " + placement + ": no message");
        return false;
    }

    static string Format(Dictionary<string, int> currencies)
    {
        if (currencies == null) return "{}";
        return "{" + string.Join(", ", currencies.Select(c => c.Key + ": " + c.Value)) + "}";
    }
}
