/*
 * Connects the video ad SDK to an abstract video handler. One instance survives scene loads,
 * subscribes to the SDK's events and initializes it with the platform keys. Start logs one ad
 * request per run when the network is reachable, and the first cached-ad event after that logs a
 * fill. Watching more than 90 percent of a video invokes the static videoCompleted callback with
 * 1.
 */
using BrinerexAds;
using UnityEngine;
using P31RestKit;

public class VungleVideoHandler : AbstractVideoHandler {
		
	private const string NAME_IN_YERDY = "VungleVideo";

	private static VungleVideoHandler sharedInstance = null;
	
	public delegate void VungleCompletedDelegate(int awarded);
	
	/// <summary>
	/// Static so a subscriber can attach before the instance exists; when it is null, nothing is
	/// notified.
	/// </summary>
	public static VungleCompletedDelegate videoCompleted = null;
	
	/// <summary>
	/// Static, so the request and the fill are logged once while the app runs, however many
	/// handlers are created.
	/// </summary>
	private static bool loggedRequest = false;
	private static bool loggedFill = false;

	private bool videoAvail = false;

	public static VungleVideoHandler GetInstance 
	{
		get{
			return sharedInstance;
		}
	}
	
	/**
	 *  Vungle only supports IOS and Android
	 */
	public override bool SupportedOnCurrentPlatform 
	{

		get {
			return ( BrinerexAdsPlatform.currentPlatform == Platform.IOS ||
			         BrinerexAdsPlatform.currentPlatform == Platform.GOOGLE );
		}
	}


	public override bool ApiKeysConfigured {
		get {
			return !string.IsNullOrEmpty( ApiKeys.Instance.VUNGLE_KEY() );
		}
	}
			
	/**
	 *  Start up Vungle
	 */
	private void Awake() 
	{		
		Debug.Log( "VungleVideoHandler.Awake()" );
		// A second handler destroys its own object, and the first one stays.
		if (sharedInstance != null)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		sharedInstance = this;

		// Without platform support or a key, no SDK events are subscribed and init is skipped.
		if ( !CanBeUsed )
		{
			Debug.LogWarning( "Brinerex Ads - Vungle API keys not configured/not supported on this platform, exiting" );
			return;
		}
			
		Vungle.onAdStartedEvent += onAdStartEvent;	
		Vungle.onAdEndedEvent += onAdEndEvent;
		Vungle.onCachedAdAvailableEvent += onCachedAdAvailableEvent;
		Vungle.onAdViewedEvent += onVideoViewEvent;	
				
		Debug.Log( "Initialize Vungle for videos" );
		Vungle.init( ApiKeys.Instance.VUNGLE_API_KEY_ANDROID, ApiKeys.Instance.VUNGLE_API_KEY_IOS );
	}
	
	private void Start()
	{
		if ( !CanBeUsed )
			return;
		
		if (!loggedRequest && Application.internetReachability != NetworkReachability.NotReachable) 
		{
			Debug.Log ("VungleVideo - Send yerdy log ad request");
			Yerdy.LogAdRequest (NAME_IN_YERDY);
			loggedRequest = true;
		}
	}
	
	public override void RequestVideo() 
	{		
		Debug.Log( "VungleVideoHandler - no explicit load video api call available" );
	}

	
	/**
	 *  Check if have videos
	 */
	public override bool HasVideos() 
	{
		LogAvailability( "Vungle video available: " + Vungle.isAdvertAvailable() );
		return Vungle.isAdvertAvailable();
	}
	
	
	/**
	 *  Display an incentivized video
	 */
	public override void ShowVideo() 
	{
			Vungle.displayIncentivizedAdvert( false, string.Empty );
	}
	
	
	private void onAdStartEvent() 
	{
		Debug.Log("VungleVideoHandler - onAdStartEvent");
	}
	
	private void onAdEndEvent() 
	{
		Debug.Log("VungleVideoHandler - onAdEndEvent");
	}
	
	private void onCachedAdAvailableEvent() 
	{
		Debug.Log("VungleVideoHandler - onCachedAdAvailableEvent");

		// A fill is logged only after a request was logged, and only once.
		if (loggedRequest && !loggedFill) 
		{
			Yerdy.LogAdFill (NAME_IN_YERDY);
			loggedFill = true;
		}
	}
	
	private void onVideoViewEvent(double watched, double length) 
	{ 
		Debug.Log("VungleVideoHandler - onVideoViewEvent. watched: " + watched + ", length: " + length);

		// Example: 27 of 30 seconds is exactly 0.9 and does not pass, while 28 of 30 does.
		if ((watched / length) > .9)
		{
			Debug.Log("VungleVideoHandler - watched enough for reward");
			if (videoCompleted != null) 
			{
				videoCompleted( 1 );
			}
		}
	}
}
