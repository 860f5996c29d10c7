/*
 * Turns a Java observer's reply into a three-state result. FetchAd clears the result and asks the
 * Tapjoy connect instance for a featured app. The Java side reports back through Response, which
 * records whether an ad exists and raises RequestFinished. ShowAd shows the ad only when the last
 * result was true, and then starts a new fetch.
 */
using UnityEngine;

public class TapjoyAndroidAdListener : MonoBehaviour
{
		private AndroidJavaObject javaObject;

		public System.Action<bool> RequestFinished = (a) => {};

		/// <summary>
		/// null means no response yet; true or false is the last reported result.
		/// </summary>
		private bool? adResult = null;

		public bool ReceivedResponse {
				get { return adResult != null; }
		}

		public bool HasAd {
				get { return adResult == true; }
		}

		public void FetchAd ()
		{
				adResult = null;
		
				AndroidJavaObject tapjoyConnect = GetTapjoyConnect ();
				if (tapjoyConnect != null) {
						tapjoyConnect.Call ("getFeaturedApp", GetJavaObject ());
				} else {
						adResult = false;
				}
		}

		public bool ShowAd ()
		{	
				bool showResult = false;
				if (adResult == true) {				
						AndroidJavaObject tapjoyConnect = GetTapjoyConnect ();
						tapjoyConnect.Call ("showFeaturedAppFullScreenAd");
						showResult = true;
						FetchAd ();
				}
				adResult = null;
				return showResult;
		}

		private AndroidJavaObject GetJavaObject ()
		{
				if (javaObject == null) {
            			name="TapjoyAndroidAdListener";
						javaObject = new AndroidJavaObject ("com.brinerex.unityplugin.TapjoyFeaturedAppObserver", name, "Response");
				}
				return javaObject;
		}
	
		private AndroidJavaObject GetTapjoyConnect ()
		{
				AndroidJavaClass tapjoyClass = new AndroidJavaClass ("com.tapjoy.TapjoyConnect");
				return tapjoyClass.CallStatic <AndroidJavaObject> ("getTapjoyConnectInstance");
		}
	
		private void Response (string result)
		{
				Debug.Log ("Response: " + result);
				bool hasAd = result == "true";
				adResult = hasAd;
				RequestFinished (hasAd);
		}
}
