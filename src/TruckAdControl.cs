using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FLU;
using MiniJSON;


/// <summary>
/// Chooses which campaign's truck ads to show, downloads their images, counts trucks seen and
/// handles the game-over interstitial. Reached through the static instance, which the latest Awake
/// sets.
/// </summary>
public class TruckAdControl : MonoBehaviour
{
	 private const bool DEBUG_TRUCK_ADS = false;
	
	// PlayerPref keys
	private const string CurrentCampaignKey = "TruckAdsCurrentCampaign";
	private const string CachedJSONKey = "TruckAdsCachedJSON";
	private const string CachedJSONVersionKey = "TruckAdsCachedJSONVersion";
	
	// how often (in seconds) to fetch the JSON file from the server if the control doesn't return anything
	private const float JSONFetchInterval = 900;
	
	/// <summary>
	/// Null until the first fetch, so the first LoadAds always fetches when the server gives no
	/// version.
	/// </summary>
	private float? lastJSONFetch = null;
	
	// list of campaigns
	private List<TruckAdCampaign> campaigns = null;
	
	// current campaign info
	private TruckAdCampaign currentCampaign = null;
	private string currentURL;
	private Dictionary<string,string> currentClickParams = null;
	private Dictionary<string,string> currentDismissParams = null;
	
	// ad cache
	private Dictionary<string, Texture2D> adCache = new Dictionary<string, Texture2D>(); 
    [HideInInspector]
	public int trucksActuallySeen = 0;
    
    [HideInInspector]
    public int adTimer = 0;
	
	public static TruckAdControl instance;
	
	void Awake ()
	{
		// Stores the current app version under "Version" whenever the stored one differs.
		if (PlayerPrefs.GetString("Version") != Platform.getAppVersion())
		{
			PlayerPrefs.SetString("Version", Platform.getAppVersion());
		}
				
		instance = this;
		trucksActuallySeen = 0;
    }
    
	// Use this for initialization
	void Start () {
		LoadAds();
	}
	
	public void LoadAds()
	{
		int cachedVersion = PlayerPrefs.GetInt (CachedJSONVersionKey, -1);
		// -1 means the server settings have no version for this file; that case falls back to a
		// time-based refetch.
		int versionToFetch = FetchSettings.GetInstance.GetSetting (-1, "FileVersions", "TruckAdsControl");
        bool fetch = false;
        if (versionToFetch < 0) {
			// value not found
			if (lastJSONFetch == null || (Mathf.Abs(lastJSONFetch.Value - Time.realtimeSinceStartup) > JSONFetchInterval)) {
                fetch = true;
			}
		} else {
			// value found
			if (versionToFetch != cachedVersion) {
                // Any mismatch causes a download, including when nothing is cached yet
                // (cachedVersion -1).
                fetch = true;
			} else {
				// cached version and the version we just fetched match; we don't need to re-download!
			}
		}

        if (fetch) {
            // Set before the download starts, so a failed fetch also waits out the full interval
            // before retrying.
            lastJSONFetch = Time.realtimeSinceStartup;

            string truckAdsUrl = GetRemoteUrl("truckAds.txt");
            Debug.Log("Loading truck ads from " + truckAdsUrl);
            WWW download = new WWW(truckAdsUrl);
            StartCoroutine(WaitForRequest(download));
        } else {
			// we have the cached JSON; use this!
            if (PlayerPrefs.HasKey(CachedJSONKey)) {
                string jsonStringCache = PlayerPrefs.GetString(CachedJSONKey);
				ParseJSON(jsonStringCache);
            }
        }
	}
			
	IEnumerator WaitForRequest(WWW www)
	{
		yield return www;

		if (www.isDone) {
			
            string jsonString = null;

            if (www.error == null) {
                jsonString = www.text;
                if (jsonString.Contains("<Code>AccessDenied")) {
                    // downloaded, but access denied?
                    if (PlayerPrefs.HasKey(CachedJSONKey))
                    {
                        jsonString = PlayerPrefs.GetString(CachedJSONKey);
                    }
                    else 
                    {
                        // No usable JSON and no cache, so nothing is parsed and the campaigns stay
                        // as they were.
                        www.Dispose();
                        yield break;
                    }
                }
                else {
                    int cloudVersion = FetchSettings.GetInstance.GetSetting (-1, "FileVersions", "TruckAdsControl");
                    // The version is recorded only for a real download, so a denied or failed
                    // fetch leaves the old version and the next LoadAds tries again.
                    PlayerPrefs.SetInt(CachedJSONVersionKey, cloudVersion);
                }                
            }
            else
            {
                // failed to download for some reason
                if (PlayerPrefs.HasKey(CachedJSONKey))
                {
                    jsonString = PlayerPrefs.GetString(CachedJSONKey);
                }
                else 
                {
                    www.Dispose();
                    yield break;
                }
                
            }
			
			// also store the remote file locally
			if (PlayerPrefs.GetString(CachedJSONKey) != jsonString)
			{
				PlayerPrefs.SetString(CachedJSONKey, jsonString);
			}
			ParseJSON(jsonString);
		}			
		
		if (www.error != null)
		    print(www.error);
		www.Dispose();
	}
	
	private void ParseJSON(string jsonString)
	{
		// Anything but a JSON array leaves an empty campaign list, and the current campaign then
		// resolves to null.
		List<object> objList = Json.Deserialize(jsonString) as List<object>;
		campaigns = new List<TruckAdCampaign>();
		if (objList != null) {
			foreach (var item in objList) {
				Dictionary<string,object> dict = item as Dictionary<string, object>;
				// Entries that are not objects or do not parse come back null and are dropped.
				TruckAdCampaign campaign = TruckAdCampaign.FromJSONDictionary(dict);	
				if (campaign != null) {
					campaigns.Add (campaign);
				}
			}
		}
		
		string debugCampaigns = string.Empty;
		foreach (TruckAdCampaign c in campaigns) {
			debugCampaigns += c.ToString() + "\n";
		}
		
		string currentCampaignId = PlayerPrefs.GetString(CurrentCampaignKey);
		// Restores the campaign saved from the last session, matched by uniqueId.
		currentCampaign = campaigns.Find (item => item.uniqueId == currentCampaignId);
				
		if (CurrentAdCampaignDone()) {			
			// A finished Period campaign has its truck count reset so it can run again later.
			if (currentCampaign != null && currentCampaign.campaignType == TruckAdCampaign.CampaignType.Period) {
				currentCampaign.ResetTrucksPassed();
			}
			currentCampaign = GetNewAdCampaign();
		
		}
		
		if (currentCampaign != null) {
			// The chosen campaign is persisted so a restart resumes it.
			PlayerPrefs.SetString(CurrentCampaignKey, currentCampaign.uniqueId);
			StartCoroutine(CreateAdList());
		}
	}
	
	
	/// <summary>
	/// True when the current campaign should give way to another. Null always counts as done.
	/// </summary>
	private bool CurrentAdCampaignDone()
	{
		if (currentCampaign == null) {
			return true;
		}
                        	
		if (currentCampaign.campaignType == TruckAdCampaign.CampaignType.Priority
			&& !currentCampaign.ConfiguredToShowInterstitial()) {
			return false;		// priority campaign without interstitials should never be done
		}
		
		if (currentCampaign.campaignType == TruckAdCampaign.CampaignType.Period) {
		
    		// Passing 0 reads the stored count without changing it.
    		if (currentCampaign.UpdateTrucksPassed(0) >= currentCampaign.truckAds.Count) {
    			return true;		// we have passed all trucks
    		}
    		
    		// A Period campaign gives way as soon as any Priority campaign can show.
    		if (IsPriorityAdCampaignAvailable())	// if another campaign is available and during its time frame
			{
    			return true;
			}
		}
		
		return false;
	}
	
	private bool IsPriorityAdCampaignAvailable()
	{
		foreach (TruckAdCampaign c in campaigns) {
			if (c.CanShowTruckAds() && c.campaignType == TruckAdCampaign.CampaignType.Priority) {
				return true;
			}
		}
		return false;
	}
	
	private TruckAdCampaign GetNewAdCampaign()
	{
		List<TruckAdCampaign> availableCampaigns = new List<TruckAdCampaign>();
		foreach (TruckAdCampaign c in campaigns) {
			if (c.CanShowTruckAds()) {
				availableCampaigns.Add (c);
			}
		}
		
		string debugCampaigns = string.Empty;
		foreach (TruckAdCampaign c in availableCampaigns) {
			debugCampaigns += c.ToString() + "\n";
		}
		
		// sort list by type (we want the higher prio campaigns at the top)
		availableCampaigns.Sort((a,b) => {
			if (a.campaignType == b.campaignType) {
				return 0;
			} else if (a.campaignType == TruckAdCampaign.CampaignType.Priority) {
				return -1;
			} else {
				return 1;
			}
		});
		
		debugCampaigns = string.Empty;
		foreach (TruckAdCampaign c in availableCampaigns) {
			debugCampaigns += c.ToString() + "\n";
		}
		
		if (availableCampaigns.Count == 0) {
			return null;
		}
		
		if (currentCampaign == null || currentCampaign.uniqueId == null) {
            // no currently running campaign; return first available
            return availableCampaigns[0];
		}
		
		// check if the list has a priority campaign; if so, return it
		foreach (TruckAdCampaign c in availableCampaigns) {
			// Any running campaign, including a Priority one, is replaced by the first Priority
			// campaign.
			if (c.campaignType == TruckAdCampaign.CampaignType.Priority) {
				return c;
			}
		}
		
		// find our own campaign in the available list
		TruckAdCampaign myCampaign = availableCampaigns.Find(c => currentCampaign.uniqueId == c.uniqueId);

		// should always be found here
		if (myCampaign == null) {
			// hmm, we didn't find our own campaign, return first in list
            return availableCampaigns[0];
		}
		
		int myCampaignIndex = availableCampaigns.IndexOf (myCampaign);
		// Rotates to the next available campaign, wrapping to the first. With three campaigns and
		// the current one at index 2, this picks index 0.
		myCampaignIndex++;
		
		if (myCampaignIndex < 0 || myCampaignIndex >= availableCampaigns.Count) {
			myCampaignIndex = 0;
		}

        return availableCampaigns[myCampaignIndex];
	}
	
	private IEnumerator CreateAdList()
	{
		// The loops read this copy, since GameOver can replace currentCampaign while a download is
		// pending.
		TruckAdCampaign myCampaign = this.currentCampaign;
		if (myCampaign == null) {
			yield break;
		}
		
		// empty the old cache
		this.adCache = new Dictionary<string, Texture2D>();
		
		foreach (string adName in myCampaign.truckAds) {
			// Start a download of the given URL
			string url = GetRemoteUrl(myCampaign.uniqueId + "/truck_ads/" + adName);
            // The version number is part of the cache key, so changing it forces a fresh download
            // of every truck ad.
            WWW adWWW = WWW.LoadFromCacheOrDownload(url, 2);

			// Wait for download to complete
			yield return adWWW;

            if (adWWW.error == null) {
                if (adWWW.assetBundle != null && adWWW.assetBundle.mainAsset != null) {
                    this.adCache[adName] = (Texture2D)adWWW.assetBundle.mainAsset;
                    // Unload(false) frees the bundle but keeps the loaded texture alive in
                    // adCache.
                    adWWW.assetBundle.Unload(false);
                } else {
                    UtilScript.LogError("[TA] There is some error with the ad asset bundle " + myCampaign.uniqueId + "/truck_ads/" + adName);
                }
            }
            else {
                print(adWWW.error);
            }
            
			adWWW.Dispose();
		}

        // for gameover ads
        if (myCampaign.interstitialAds != null) {
            foreach (string adName in myCampaign.interstitialAds) {
                // Start a download of the given URL
                string url = GetRemoteUrl(myCampaign.uniqueId + "/gameover_ads/" + adName);
                // Interstitials are cached under version 1, separately from truck ads, which use
                // version 2.
                WWW adWWW = WWW.LoadFromCacheOrDownload(url, 1);
                // Wait for download to complete
                yield return adWWW;
                if (adWWW.error == null) {
                    if (adWWW.assetBundle != null && adWWW.assetBundle.mainAsset != null) {
                        // Interstitial names share the dictionary with truck ad names. A matching
                        // name overwrites the truck texture.
                        this.adCache[adName] = (Texture2D)adWWW.assetBundle.mainAsset;
                        adWWW.assetBundle.Unload(false);
                    }
                }
                else {
                    print(adWWW.error);
                }
                
                adWWW.Dispose();
            }
        }


        System.GC.Collect ();
		
	}
	
	
	// returns ad to show
	public Texture2D PickAd()
	{
		// Returns null when there is no campaign or no ads. Callers then hide the truck.
		if (this.currentCampaign == null || currentCampaign.truckAds.Count == 0) {
			return null;
		}
		
		int trucksPassed = currentCampaign.UpdateTrucksPassed(0);
		trucksPassed += trucksActuallySeen;
		
        // The stored count plus this session's sightings cycles through the ads. With 3 ads, 2
        // stored and 5 seen, the pick is index 7 % 3 = 1.
        string adName = currentCampaign.truckAds[trucksPassed % currentCampaign.truckAds.Count];
		// The image may still be downloading, which returns null.
		if (adCache.ContainsKey(adName)) {
			return adCache[adName];
		} else {
			return null;
		}
		
	}
	
	private string GetRemoteUrl(string fileToGet)
	{
		return "https://content.brinerex.com/" + GameConstants.bucketFolder + "/" + GameConstants.app_platform
			+ "/" + GameConstants.versionNumber + "/" + GameConstants.AB_TAG + "/ads/" + fileToGet;
	}
	
	// called when user clicks on / dismisses the ad in the game over screen
	public void AdClicked(bool clickedURL)
	{
		if (clickedURL && currentClickParams != null) {
			// Throws if the params have no "tag" key.
			string tag = "TruckAd_" + currentClickParams["tag"];
			StatsTracking.logEvent(tag, currentClickParams);
		} else if (!clickedURL && currentDismissParams != null) {
			string tag = "TruckAd_" + currentDismissParams["tag"];
			StatsTracking.logEvent(tag, currentDismissParams);
		}
		// Commits even when no event was logged.
		StatsTracking.CommitLogTransaction();
		
		// this was only to log Flurry events; return if no URL was clicked
		if (!clickedURL) {
			return;
		}
		
		if (currentURL == null) {
			return;
		}
		
		// hardcoded replacing with UDID
		string urlToOpen;
		if (currentURL.Contains("{{{UDID}}}")) {
			// The device identifier is put into the link in place of the {{{UDID}}} placeholder.
			urlToOpen = currentURL.Replace ("{{{UDID}}}", SystemInfo.deviceUniqueIdentifier);
		} else {
			urlToOpen = currentURL;		// nothing to replace
		}
		
        Application.OpenURL(urlToOpen);
	}
	
	public void UpdateTruckCountOnCampaign()
	{
        if (currentCampaign == null) {
            Debug.LogError("Campaign over, no truck ads reported");
            return;
        }
		// Adds the sightings since the last report to the campaign total.
		currentCampaign.UpdateTrucksPassed(trucksActuallySeen);
		trucksActuallySeen = 0;
	}
	
	public void GameOverHappened()
	{
		if (currentCampaign == null) {
			return;
		}
	}
	
	// called when the game over happens, returns true if the ad should be shown
	public bool GameOver(SlideUpPanelScript adPanel, Renderer adImage)
	{
        // Cleared first, so a click after a game over with no ad opens nothing.
        currentURL = null;
		if (currentCampaign == null) {
			return false;
		}
		
		if (currentCampaign.ShouldShowInterstitial()) {
			bool hasInterstitial = false;
			string interstitialChoice = currentCampaign.GetInterstitialToShow();
			
			// verify interstitial exists
			if (currentCampaign.ConfiguredToShowInterstitial() && interstitialChoice != null) {
				if (this.adCache.ContainsKey(interstitialChoice)) {
					// valid data
					adImage.material.mainTexture = this.adCache[interstitialChoice];
                    // Resets the counter that the ad panel uses.
                    this.adTimer = 0;
					adPanel.SetPanelActive(2.2f);
					hasInterstitial = true;
				}
				else {
					Debug.LogError("[TA] GameOver - Don't have interstitial in cache, not shown");
				}
				
				// The link and tracking params are set even when the image was not cached and no
				// panel is shown.
				currentURL = currentCampaign.interstitialURL;
				currentClickParams = currentCampaign.ClickFlurryParams();
				currentDismissParams = currentCampaign.DismissFlurryParams();
				
				currentCampaign.ShowedInterstitialAd();
			}
			
			// After any due interstitial, the campaign is reset and rotated, whether or not it was
			// shown.
			currentCampaign.ResetTrucksPassed();
			currentCampaign = GetNewAdCampaign();
			
			if (currentCampaign != null) {
				PlayerPrefs.SetString(CurrentCampaignKey, currentCampaign.uniqueId);
				StartCoroutine(CreateAdList());
			}
			
			return hasInterstitial;
		}
		return false;
	}
}
