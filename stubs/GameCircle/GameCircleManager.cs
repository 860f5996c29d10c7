// Stand-in for the Prime31 Amazon GameCircle plugin's GameCircleManager: the object whose static events carry the service's
// answers. Written for this project from how the game subscribes to it, not Prime31's code. The service is never ready, so only
// serviceNotReadyEvent is ever raised (by GameCircle.init).
using System;
using UnityEngine;

public class GameCircleManager : MonoBehaviour
{
    public static event Action serviceReadyEvent;
    public static event Action<string> serviceNotReadyEvent;
    public static event Action updateAchievementSucceededEvent;
    public static event Action<string> updateAchievementFailedEvent;

    internal static void RaiseServiceNotReady(string error) { if (serviceNotReadyEvent != null) serviceNotReadyEvent(error); }
}
