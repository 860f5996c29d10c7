using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows a game-over interstitial and exposes Running, Finished and LastResult for callers that
/// poll until it closes.
/// </summary>
public class GameOverAdRunner : MonoBehaviour
{
	
	private List<GameOverAdProvider> providers; // All our ad providers
	private List<GameOverAdProvider> providerOrder; // ONLY the providers we want to play
	private List<GameOverAdProvider> tempOrder = null;
	private bool running = false;
	private AdStatus lastResult;
	
	/// <summary>
	/// Check to see if we're running an ad provider
	/// </summary>
	public bool Running {
		get { return running; }
	}
	
	/// <summary>
	/// Check if we've finished running ads. True if we either played an ad or failed to play any ad
	/// </summary>
	public bool Finished {
		get { return !running; }
	}
	
	public AdStatus LastResult {
		get { return lastResult; }
	}
	
	/// <summary>
	/// Fetch all our ad providers and set their order
	/// </summary>
	private void Start()
	{
		Object[] providerObjects = GetComponents<GameOverAdProvider>();
		providers = new List<GameOverAdProvider>();
		foreach(Object obj in providerObjects) {
			providers.Add((GameOverAdProvider)obj);
		}
		
		// Remove before add, so a repeated Start cannot register the handler twice.
		FetchSettings.SettingsChangedEvent -= UpdateOrder;
		FetchSettings.SettingsChangedEvent += UpdateOrder;
		UpdateOrder();
	}
	
	
	void OnDestroy()
	{
		FetchSettings.SettingsChangedEvent -= UpdateOrder;
	}
	
	/// <summary>
	/// Rebuilds the ordered provider list from the GameOverAdOrder setting. The list is empty when
	/// settings are missing.
	/// </summary>
	void UpdateOrder()
	{
		FetchSettings fetchSettings = FetchSettings.GetInstance;
		List<string> stringOrder = new List<string>();
		if (fetchSettings != null) {
			stringOrder = fetchSettings.GetListSetting<string>(new List<string>(), "GameOverAdOrder");
		}
		providerOrder = BuildOrder(stringOrder);
		
	}
	
	/// <summary>
	/// Build an ad sequence order, based on a list of tags
	/// </summary>
	private List<GameOverAdProvider> BuildOrder(List<string> stringOrder)
	{
		List<GameOverAdProvider> buildingProviderOrder = new List<GameOverAdProvider>();
		
		// Tags with no matching provider are dropped. A repeated tag adds the same provider twice,
		// in list order.
		foreach (string currTag in stringOrder) {
			GameOverAdProvider foundProvider = providers.Find(delegate(GameOverAdProvider obj) {
				return obj.GetAdTag() == currTag;
			});
			
			if (foundProvider != null) {
				buildingProviderOrder.Add(foundProvider);
			}
		}
		
		return buildingProviderOrder;
	}
	
	/// <summary>
	/// Show an interstitial if one is available and wait until it is closed
	/// </summary>
	public void Run()
	{
		// Restarting by name stops any previous run first (clearing its running flag, which that run
		// can no longer clear), so only one loop polls the ads manager.
		StopCoroutine("RunLoop");
		running = false;
		StartCoroutine("RunLoop");
	}
	
	private IEnumerator RunLoop()
	{
		if (BrinerexAdsManager.Instance.HasInterstitial()) {
			
			Debug.Log("[GameOverAdRunner] RunLoop showing interstitial");
			lastResult = AdStatus.Running;
			running = true;
			BrinerexAdsManager.Instance.ShowInterstitial();
			while (BrinerexAdsManager.Instance.ShowingAd) {
				yield return null;
			}
			// Success is set whenever the ad stops showing, with no check on how it ended. When no
			// interstitial is available, neither Running nor LastResult changes.
			lastResult = AdStatus.Success;
			running = false;
		}
		else {
			Debug.Log("[GameOverAdRunner] RunLoop No interstitial to run");
		}
	}
}
