// Stand-in for the BrinerexAds library's BrinerexAdsManager (interstitials, offerwall and videos from the ad networks). Written
// for this project from how the game calls it, not the library's code. There is no ad network here, so there is never an ad:
// nothing is available, nothing shows, and a request to show one is only logged.
using UnityEngine;

public class BrinerexAdsManager : MonoBehaviour
{
    static BrinerexAdsManager instance;

    /// <summary>Set by the game (ResurrectScript); the stand-in never reads it, since no ad ever earns currency.</summary>
    public bool ifCompileBreaksFixCurrencyEarnedToCheckForResurrect;

    /// <summary>The scene's manager, or a new one (kept across scene loads) when the scene has none.</summary>
    public static BrinerexAdsManager Instance
    {
        get
        {
            if (instance == null) instance = (BrinerexAdsManager)FindObjectOfType(typeof(BrinerexAdsManager));
            if (instance == null)
            {
                var go = new GameObject("BrinerexAdsManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<BrinerexAdsManager>();
            }
            return instance;
        }
    }

    /// <summary>Whether an ad covers the game; none ever shows.</summary>
    public bool ShowingAd
    {
        get { return false; }
    }

    public bool HasInterstitial()
    {
        return false;
    }

    public bool HasOfferwall()
    {
        return false;
    }

    public bool IsVideoAvailable()
    {
        return false;
    }

    public void ShowInterstitial()
    {
        Debug.Log("BrinerexAds: no interstitial to show");
    }

    public void ShowOffers()
    {
        Debug.Log("BrinerexAds: no offerwall to show");
    }

    public void ShowVideo()
    {
        Debug.Log("BrinerexAds: no video to show");
    }
}
