/*
 * Queries the rewards web service over SSL for incentivized installs tied to this device, then
 * parses the JSON reply into Reward entries and reports the summed currency and newest install
 * time through gotCrackBucksDelegate. FetchInstallsAfterTimestamp stores the cutoff timestamp and
 * starts the request, and OnData reads that stored cutoff later. A fetch returns early while
 * IsRunning reports true, so the cutoff isn't replaced mid-request. Rewards count only when their
 * install time is after the cutoff and their "currency" cookie parses as an integer.
 */
using UnityEngine;
using FLU;
using System;
using System.Collections.Generic;
using MiniJSON;

public class FlurryRewardsService : FLU.Service
{
	public FLU.RequestFactory requestFactory;
	public GotCrackBucksDelegate gotCrackBucksDelegate;
	
	public FlurryRewardsService() 
	{
		requestFactory = new FLU.RequestFactory("api.flurry.com");
		requestFactory.useSSL = true;
	}
	
	/// <summary>
	/// Cutoff in seconds, written by FetchInstallsAfterTimestamp and read when the reply arrives in
	/// OnData.
	/// </summary>
	double currentTimestamp;
	
	public void FetchInstallsAfterTimestamp(double timestamp)
	{
		if(IsRunning()) return;
		
		currentTimestamp = timestamp;
		
		// build request from factory
		Dictionary<string,string> queryArguments = new Dictionary<string, string>();
		queryArguments["apiAccessCode"] = "YOUR_FLURRY_API_ACCESS_CODE";
		queryArguments["apiKey"] = GameConstants.FLURRY_KEY;
		queryArguments["UDID"] = SystemInfo.deviceUniqueIdentifier;
		queryArguments["phoneIdPrefix"] = "IPHONE";
		string requestString = requestFactory.BuildRequest("/rewards/Installs", queryArguments);
		
		// execute request
		Execute(requestString);
		
	}
	
	protected override void OnData(byte[] data)
	{		
		int totalBucks = 0;
		// Starts at the cutoff, so the delegate gets the old cutoff back when nothing newer
		// counts. With cutoff 100 and installs at 90 and 150 carrying currency 5 and 7, the result
		// is totalBucks 7 and latestTimestamp 150.
		double latestTimestamp = currentTimestamp;
			
		string json = System.Text.Encoding.UTF8.GetString(data);
			
		List<Reward> rewards = new List<Reward>();
		try
		{
			var dict = (IDictionary<string, object>)Json.Deserialize(json);
			var installInfo = dict["incentivizedInstall"];
			// if installInfo is a dictionary just add it, if its a list add the dictionaries in the list 
			if (installInfo.GetType() == typeof(Dictionary<string,object>))
			{
				Reward reward = new Reward((Dictionary<string,object>) installInfo);
				if (reward.isValid) rewards.Add(reward);
			}
			else if (installInfo.GetType() == typeof(List<object>))
			{
				List<object> objList = (List<object>)installInfo;
				foreach (object obj in objList) {
					Dictionary<string, object> objDict = (Dictionary<string,object>) obj;
					Reward reward = new Reward(objDict);
					if (reward.isValid) rewards.Add(reward);
				}
			}
		}
		catch {}
		finally
		{
			// The finally block runs even when parsing throws, so rewards collected before the
			// failure are still totalled. The delegate still fires, with 0 and the old cutoff when
			// nothing counts.
			foreach (Reward r in rewards)
			{
				if (r.installTimestamp > currentTimestamp && r.cookies.ContainsKey("currency"))
				{
					int currency = 0;
					// A currency value that isn't an integer is skipped, and it doesn't advance
					// latestTimestamp.
					if (Int32.TryParse(r.cookies["currency"], out currency)) {
						totalBucks += currency;
					
						if (r.installTimestamp > latestTimestamp) latestTimestamp = r.installTimestamp;
					}
				}
			}
		
			if (gotCrackBucksDelegate != null)
				gotCrackBucksDelegate(totalBucks, latestTimestamp);
		}
		base.OnData (data);
	}

	protected override void OnFailed (string error)
	{
		base.OnFailed (error);
		UtilScript.Log("AppCircle failed: "+error);
	}
	public class Reward
	{
		public bool isValid;
		public string udid;
		public double installTimestamp;
		public float referralTimestamp;
		public Dictionary<string,string> cookies;
		
		public Reward(Dictionary<string,object> jsonObject)
		{
			try
			{
				udid = (string)jsonObject["udid"];
				// Converts milliseconds to seconds; for example 1348963200000 becomes 1348963200,
				// which a double holds to the millisecond.
				installTimestamp = double.Parse((string)jsonObject["installTimestamp"]) / 1000;
				referralTimestamp = float.Parse((string)jsonObject["referralTimestamp"]) / 1000F;
				cookies = new Dictionary<string, string>();
				if (jsonObject.ContainsKey("cookie"))
				{
					Dictionary<string,object> cookie = (Dictionary<string,object>)jsonObject["cookie"];
					string key = (string)cookie["@name"];
					string value = (string)cookie["@value"];
					cookies[key] = value;
				}
				
				isValid = true;
			}
			catch
			{
				isValid = false;
			}
		}
	}
	
	
	/// <summary>
	/// count is the summed currency of counted installs. latestTimestamp is the newest counted
	/// install time in seconds, or the cutoff if none counted.
	/// </summary>
	public delegate void GotCrackBucksDelegate(int count, double latestTimestamp);
}
