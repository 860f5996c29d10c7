/*
 * Game-over ad provider for Android. RunAd always returns false and CacheAd is empty.
 * currentStatus changes only in the failed-load and shown interstitial callbacks, and a finished
 * interstitial calls CacheAd again.
 */
using UnityEngine;

public class NativeAndroidAdProvider : GameOverAdProvider
{
		private AdStatus currentStatus;

		void Start ()
		{
				// Keeps this object across scene loads, so the callbacks and the status survive.
				DontDestroyOnLoad (this);
				Debug.Log ("Initializing chartboost for android");

				CacheAd ();
		}

		public override string GetAdTag ()
		{
				return "AndroidAds";
		}

		public override bool RunAd ()
		{
				return false;
		}
	
		public override AdStatus GetAdStatus ()
		{
				return currentStatus;	
		}

		private void CacheAd ()
		{
		}

		private void OnEnable ()
		{
		}

		private void OnDisable ()
		{

		}

		private void didFinishInterstitialEvent (string param)
		{
				Debug.Log ("didFinishInterstitialEvent: " + param);
				CacheAd ();
		}

		private void didFailToLoadInterstitialEvent (string location)
		{
				currentStatus = AdStatus.Failed;
				Debug.Log ("didFailToLoadInterstitialEvent: " + location);
		}

		private void didShowInterstitialEvent (string location)
		{
				currentStatus = AdStatus.Success;
				Debug.Log ("didShowInterstitialEvent: " + location);
		}
}
