// Stand-in for Tapjoy's iOS plugin class TapjoyPlugin (offerwall and Tap Points). Written for this project from how the game
// calls it, not Tapjoy's code. Answers go at once, through SendMessage, to the object named by SetCallbackHandler, under the
// names its handler (TapjoyOfferwallIOS) declares. The connect succeeds; the offerwall has no offers; the Tap Points balance
// starts at 0 and only a test's own call to SetTapPoints() changes it, besides spending.
using UnityEngine;

public static class TapjoyPlugin
{
    static string handlerName;
    static int tapPoints;

    /// <summary>Test-only: sets the Tap Points balance (as if offers had been completed).</summary>
    public static void SetTapPoints(int points)
    {
        tapPoints = points;
    }

    public static void SetCallbackHandler(string handlerName)
    {
        TapjoyPlugin.handlerName = handlerName;
    }

    public static void RequestTapjoyConnect(string appId, string secretKey)
    {
        Debug.Log("TapjoyPlugin: connect " + appId);
        Answer("TapjoyConnectSuccess", "connected");
    }

    public static void ShowOffers()
    {
        Debug.Log("TapjoyPlugin: no offers to show");
    }

    /// <summary>Loads the balance; the handler then reads it with QueryTapPoints.</summary>
    public static void GetTapPoints()
    {
        Answer("TapPointsLoaded", tapPoints.ToString());
    }

    /// <summary>The balance last loaded.</summary>
    public static int QueryTapPoints()
    {
        return tapPoints;
    }

    /// <summary>Spends points from the balance; more than the balance, or none, is refused.</summary>
    public static void SpendTapPoints(int points)
    {
        if (points <= 0 || points > tapPoints)
        {
            Answer("TapPointsSpendError", "cannot spend " + points + " of " + tapPoints + " points");
            return;
        }
        tapPoints -= points;
        Answer("TapPointsSpent", tapPoints.ToString());
    }

    static void Answer(string method, string message)
    {
        GameObject handler = handlerName == null ? null : GameObject.Find(handlerName);
        if (handler == null)
        {
            Debug.Log("TapjoyPlugin: no callback handler for " + method + " (" + message + ")");
            return;
        }
        handler.SendMessage(method, message, SendMessageOptions.DontRequireReceiver);
    }
}
