using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One truck ad campaign of the campaigns file (ads/truckAds.txt, a JSON array of objects):
/// "uniqueId", "campaignType" ("Period" or "Priority"), "startTime"/"endTime" (Unix seconds; either
/// may be left out), "truckAds" (ad names), and for the game-over interstitial "interstitialAds",
/// "interstitialURL" ({{{UDID}}} is replaced by the device id) and "trucksBeforeInterstitial"
/// (default: the number of truck ads); "tag" names its analytics events (default: uniqueId).
/// The trucks passed and the interstitials shown are saved per campaign.
/// </summary>
public class TruckAdCampaign
{
	public enum CampaignType
	{
		Period,
		Priority
	}

	private const string TrucksPassedKeyPrefix = "TruckAdsTrucksPassed_";
	private const string InterstitialsShownKeyPrefix = "TruckAdsInterstitialsShown_";

	public string uniqueId;
	public CampaignType campaignType;
	public List<string> truckAds;
	public List<string> interstitialAds;
	public string interstitialURL;

	private long startTime;
	private long endTime;
	private int trucksBeforeInterstitial;
	private string tag;

	/// <summary>
	/// Null when the entry has no uniqueId, an unknown campaignType or no truckAds list.
	/// </summary>
	public static TruckAdCampaign FromJSONDictionary(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return null;
		}

		TruckAdCampaign campaign = new TruckAdCampaign();
		campaign.uniqueId = ReadString(dict, "uniqueId");
		if (string.IsNullOrEmpty(campaign.uniqueId))
		{
			UtilScript.LogError("[TA] Campaign without uniqueId dropped");
			return null;
		}

		string type = ReadString(dict, "campaignType");
		if (type == CampaignType.Period.ToString())
		{
			campaign.campaignType = CampaignType.Period;
		}
		else if (type == CampaignType.Priority.ToString())
		{
			campaign.campaignType = CampaignType.Priority;
		}
		else
		{
			UtilScript.LogError("[TA] Campaign " + campaign.uniqueId + " has an unknown campaignType: " + type);
			return null;
		}

		campaign.truckAds = ReadStringList(dict, "truckAds");
		if (campaign.truckAds == null)
		{
			UtilScript.LogError("[TA] Campaign " + campaign.uniqueId + " has no truckAds list");
			return null;
		}
		campaign.interstitialAds = ReadStringList(dict, "interstitialAds") ?? new List<string>();
		campaign.interstitialURL = ReadString(dict, "interstitialURL");

		campaign.startTime = ReadLong(dict, "startTime", 0);
		campaign.endTime = ReadLong(dict, "endTime", long.MaxValue);
		campaign.trucksBeforeInterstitial = (int)ReadLong(dict, "trucksBeforeInterstitial", campaign.truckAds.Count);
		campaign.tag = ReadString(dict, "tag") ?? campaign.uniqueId;

		return campaign;
	}

	/// <summary>
	/// True within the campaign's time window while it has truck ads.
	/// </summary>
	public bool CanShowTruckAds()
	{
		// Whole seconds from the clock itself: a float Unix time is only good to about two minutes.
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		return truckAds.Count > 0 && now >= startTime && now < endTime;
	}

	/// <summary>
	/// Adds the trucks seen to the saved count and returns the total; 0 only reads it.
	/// </summary>
	public int UpdateTrucksPassed(int trucksSeen)
	{
		int total = PlayerPrefs.GetInt(TrucksPassedKeyPrefix + uniqueId, 0) + trucksSeen;
		if (trucksSeen != 0)
		{
			PlayerPrefs.SetInt(TrucksPassedKeyPrefix + uniqueId, total);
		}
		return total;
	}

	public void ResetTrucksPassed()
	{
		PlayerPrefs.SetInt(TrucksPassedKeyPrefix + uniqueId, 0);
	}

	public bool ConfiguredToShowInterstitial()
	{
		return interstitialAds.Count > 0;
	}

	/// <summary>
	/// Due once trucksBeforeInterstitial trucks were passed, while the campaign runs.
	/// </summary>
	public bool ShouldShowInterstitial()
	{
		return ConfiguredToShowInterstitial() && CanShowTruckAds()
			&& UpdateTrucksPassed(0) >= trucksBeforeInterstitial;
	}

	/// <summary>
	/// The interstitials take turns, by how many this campaign has shown; null when it has none.
	/// </summary>
	public string GetInterstitialToShow()
	{
		if (!ConfiguredToShowInterstitial())
		{
			return null;
		}
		return interstitialAds[InterstitialsShown() % interstitialAds.Count];
	}

	public void ShowedInterstitialAd()
	{
		PlayerPrefs.SetInt(InterstitialsShownKeyPrefix + uniqueId, InterstitialsShown() + 1);
	}

	public Dictionary<string, string> ClickFlurryParams()
	{
		Dictionary<string, string> p = FlurryParams(tag + "_Click");
		p["url"] = interstitialURL ?? "";
		return p;
	}

	public Dictionary<string, string> DismissFlurryParams()
	{
		return FlurryParams(tag + "_Dismiss");
	}

	public override string ToString()
	{
		return "TruckAdCampaign " + uniqueId + " (" + campaignType + ", " + startTime + "-" + endTime + ", truck ads: "
			+ string.Join(",", truckAds.ToArray()) + ", interstitials: " + string.Join(",", interstitialAds.ToArray())
			+ ", trucks passed: " + UpdateTrucksPassed(0) + "/" + trucksBeforeInterstitial + ")";
	}

	private int InterstitialsShown()
	{
		return PlayerPrefs.GetInt(InterstitialsShownKeyPrefix + uniqueId, 0);
	}

	private Dictionary<string, string> FlurryParams(string eventTag)
	{
		Dictionary<string, string> p = new Dictionary<string, string>();
		p["tag"] = eventTag;
		p["campaign"] = uniqueId;
		p["interstitial"] = GetInterstitialToShow() ?? "";
		p["trucksPassed"] = UpdateTrucksPassed(0).ToString();
		return p;
	}

	private static string ReadString(Dictionary<string, object> dict, string key)
	{
		object value;
		return dict.TryGetValue(key, out value) ? value as string : null;
	}

	private static long ReadLong(Dictionary<string, object> dict, string key, long defaultValue)
	{
		object value;
		if (dict.TryGetValue(key, out value) && (value is long || value is int || value is double))
		{
			return Convert.ToInt64(value);
		}
		return defaultValue;
	}

	private static List<string> ReadStringList(Dictionary<string, object> dict, string key)
	{
		object value;
		List<object> items = dict.TryGetValue(key, out value) ? value as List<object> : null;
		if (items == null)
		{
			return null;
		}
		List<string> result = new List<string>();
		foreach (object item in items)
		{
			string s = item as string;
			if (!string.IsNullOrEmpty(s))
			{
				result.Add(s);
			}
		}
		return result;
	}
}
