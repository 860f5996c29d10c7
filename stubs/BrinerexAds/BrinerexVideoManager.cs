// Stand-in for the BrinerexAds library's BrinerexVideoManager (rewarded videos). Written for this project from how the game
// calls it, not the library's code. There is no video network here: no video is ever available, so videoCompleted never fires.
using System;
using UnityEngine;

public class BrinerexVideoManager : MonoBehaviour
{
    static BrinerexVideoManager sharedInstance;

    /// <summary>Called with the reward when a video was watched to the end.</summary>
    public static Action<int> videoCompleted;

    /// <summary>The scene's manager, or a new one (kept across scene loads) when the scene has none.</summary>
    public static BrinerexVideoManager instance
    {
        get
        {
            if (sharedInstance == null) sharedInstance = (BrinerexVideoManager)FindObjectOfType(typeof(BrinerexVideoManager));
            if (sharedInstance == null)
            {
                var go = new GameObject("BrinerexVideoManager");
                DontDestroyOnLoad(go);
                sharedInstance = go.AddComponent<BrinerexVideoManager>();
            }
            return sharedInstance;
        }
    }

    public bool IsVideoAvailable()
    {
        return false;
    }

    public void ShowVideo()
    {
        Debug.Log("BrinerexVideoManager: no video to show");
    }
}
