// Stand-in for the Prime31 Amazon GameCircle plugin's GameCircle. Written for this project from how the game calls it, not
// Prime31's code. GameCircle is a sign-in service and the stand-in never signs in: init answers at once, through
// GameCircleManager.serviceNotReadyEvent, that the service is not ready; the overlays have nothing to show.
using UnityEngine;

public static class GameCircle
{
    /// <summary>Starts the service (the game passes four feature switches); it answers not ready: no player is signed in.</summary>
    public static void init(bool p0, bool p1, bool p2, bool p3)
    {
        Debug.Log("GameCircle: init, no player signed in");
        GameCircleManager.RaiseServiceNotReady("not signed in");
    }

    public static void showAchievementsOverlay()
    {
        Debug.Log("GameCircle: achievements overlay not shown, not signed in");
    }

    public static void showLeaderboardsOverlay()
    {
        Debug.Log("GameCircle: leaderboards overlay not shown, not signed in");
    }
}
