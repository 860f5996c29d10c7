using UnityEngine;
using System.Collections;

public class FlurryRewardsHandler : MonoBehaviour {

	private const string LATEST_INSTALL_TIMESTAMP_KEY = "FlurryRewardsHandlerLatestInstallTimestamp";
	private static FlurryRewardsHandler s_Instance = null;
	public static FlurryRewardsHandler instance {
		get { return s_Instance; }
	}
	
	private FlurryRewardsService service;
	public static bool openedOfferWall = false;
	
	
	void Awake () {
		service = new FlurryRewardsService();
		service.gotCrackBucksDelegate += ServiceGotBucks;
		Destroy(gameObject);
	}

	// Use this for initialization
	void Start () {
		RunServiceIfNeeded();
	}
	
	void OnDestroy() {
		FLIPCallbacks.ResumeLaunchDetected -= SessionInit;
		if (service != null) {
			service.gotCrackBucksDelegate -= ServiceGotBucks;
		}
	}

	void SessionInit()
	{
		RunServiceIfNeeded();
	}

	void OnApplicationPause(bool pause) {
		// Runs only on resume, and only while openedOfferWall is set.
		if(openedOfferWall && !pause) {
			//Check the service once the game is resumed (this will delay giveaways)
			RunServiceIfNeeded();
		}
	}

	private void ServiceGotBucks(int amount, double lastInstallTimestamp) {
		if(amount > 0) {
			StartCoroutine(WhenInventoryManagerLoaded(() => {
				UtilScript.Log ("**\n**\n** FLURRY GOT BUCKS: "+amount+"\n**\n**");
				InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Bucks, amount, InventoryManager.TransactionType.Earned);
				// we keep track of the latest timestamp we've recorded buck gifts for
				KeychainPrefs.SetString(LATEST_INSTALL_TIMESTAMP_KEY, lastInstallTimestamp.ToString("R"));
				KeychainPrefs.Save();
			}));
		}
	}
	
	private float lastServiceAttempt = 0f;
	
	private void RunServiceIfNeeded() {
		// if we've disabled this feature, do nothing
		bool serviceDisabled = FetchSettings.GetInstance.GetSetting<bool>(false, new string[]{"DisableFlurryRewardsService"} );
		if(serviceDisabled) {
			return;
		}

		// Throttle; don't bother checking again within 60 seconds.
		if (lastServiceAttempt == 0f || (Time.realtimeSinceStartup - lastServiceAttempt) > 60f) {
			lastServiceAttempt = Time.realtimeSinceStartup;
			// With no stored timestamp, zero is sent, so every completed install is requested.
			double latestTimestamp = 0f; // first run nonsense
			if(KeychainPrefs.HasKey(LATEST_INSTALL_TIMESTAMP_KEY) && !double.TryParse(KeychainPrefs.GetString(LATEST_INSTALL_TIMESTAMP_KEY), out latestTimestamp)) {
				// a timestamp kept by an earlier version, as a float
				latestTimestamp = KeychainPrefs.GetFloat(LATEST_INSTALL_TIMESTAMP_KEY);
			}
			service.FetchInstallsAfterTimestamp(latestTimestamp);
		}
	}
	
	// Supercumbersome nonsense, wish there were an easier way to delay this call without waiting a frame.
	private IEnumerator WhenInventoryManagerLoaded(System.Action action) {
		// Checks once per frame until the inventory exists, so the grant may wait several frames.
		while(InventoryManager.instance == null) {
			yield return null;
		}
		action();
	}
}
