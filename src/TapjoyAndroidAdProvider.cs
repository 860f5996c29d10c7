/*
 * Game-over ad provider that works only on the Google platform. It creates a child
 * TapjoyAndroidAdListener when first needed and runs a coroutine. If no ad is known to be ready,
 * it fetches one and waits up to TIMEOUT seconds of real time for a response, then shows the ad if
 * one exists; an ad that is already ready is shown at once. GetAdStatus reports Running while this
 * waits, then Success or Failed.
 */
using UnityEngine;
using System.Collections;

public class TapjoyAndroidAdProvider : GameOverAdProvider
{
		private const float TIMEOUT = 100.0f;

		private TapjoyAndroidAdListener adListener;
		private AdStatus adStatus = AdStatus.Failed;
		private bool? hasAd = null;

		public override string GetAdTag ()
		{
				return "TapjoyAndroid";
		}

		public override bool RunAd ()
		{
				adStatus = AdStatus.Failed;
		
				if(GameConstants.app_platform != "Google")
				{
					return false;
				}

				else
				{				
					StartAdRequest ();
					return true;
				}
		}
	
		public override AdStatus GetAdStatus ()
		{
				return adStatus;
		}

		private void StartAdRequest ()
		{
				if (adListener == null) {
						GameObject listenerObject = new GameObject ();
						listenerObject.transform.parent = gameObject.transform;
						adListener = listenerObject.AddComponent <TapjoyAndroidAdListener> ();
				}

				StopCoroutine ("WaitOnAds");
				adStatus = AdStatus.Running;
				StartCoroutine ("WaitOnAds");
		}

		private IEnumerator WaitOnAds ()
		{
				yield return null;
				if (!adListener.ReceivedResponse || (adListener.ReceivedResponse && !adListener.HasAd)) {
						adListener.FetchAd ();
						float timeSent = Time.realtimeSinceStartup;

						// Uses real time, so the 100-second limit keeps running even while
						// timeScale is zero.
						while (Time.realtimeSinceStartup - timeSent < TIMEOUT) {
								if (adListener.ReceivedResponse) {
										break;
								}
								yield return null;
						}

						if (adListener.ReceivedResponse && adListener.HasAd) {
								adStatus = (adListener.ShowAd () ? AdStatus.Success : AdStatus.Failed);
						} else {
								adStatus = AdStatus.Failed;
						}
				} else {
						adStatus = (adListener.ShowAd () ? AdStatus.Success : AdStatus.Failed);
						yield break;
				}
		}
}
