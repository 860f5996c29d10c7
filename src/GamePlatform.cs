/*
 * Holds one static platform name string, shared without needing an instance.
 */
using UnityEngine;

public class GamePlatform : MonoBehaviour
{
    public static string app_platform = "Google";
}
