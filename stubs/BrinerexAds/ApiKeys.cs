// Stand-in for the BrinerexAds library's ApiKeys (the ad networks' keys, set up per app). Written for this project from how the
// game calls it, not the library's code. No ad network account is set up here, so every key is empty (not configured).
namespace BrinerexAds
{
    public class ApiKeys
    {
        static ApiKeys instance;

        public string VUNGLE_API_KEY_ANDROID = "";
        public string VUNGLE_API_KEY_IOS = "";

        public static ApiKeys Instance
        {
            get { return instance ?? (instance = new ApiKeys()); }
        }

        /// <summary>The Vungle key of the running platform ("" when there is none).</summary>
        public string VUNGLE_KEY()
        {
            switch (BrinerexAdsPlatform.currentPlatform)
            {
                case Platform.IOS: return VUNGLE_API_KEY_IOS;
                case Platform.GOOGLE: return VUNGLE_API_KEY_ANDROID;
                default: return "";
            }
        }
    }
}
