// Stand-in for the BrinerexAds library's Platform enum and BrinerexAdsPlatform (which ad platform the app runs on). Written for
// this project from how the game calls them, not the library's code: iOS players are IOS, Android is GOOGLE, anything else OTHER.
using UnityEngine;

namespace BrinerexAds
{
    public enum Platform { GOOGLE, IOS, OTHER }

    public static class BrinerexAdsPlatform
    {
        public static Platform currentPlatform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.IPhonePlayer: return Platform.IOS;
                    case RuntimePlatform.Android: return Platform.GOOGLE;
                    default: return Platform.OTHER;
                }
            }
        }
    }
}
