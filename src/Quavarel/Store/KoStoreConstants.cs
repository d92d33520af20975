/*
 * Names of storefronts; currentStoreName returns the Google Play name regardless of the running
 * platform.
 */
using Quavarel.Managers;

namespace Quavarel.Store
{
    public static class KoStoreConstants
    {
        public const string IOS_APPSTORE = "iOS:AppStore";
        public const string ANDROID_GOOGLEPLAY = "Android:GooglePlay";
        public const string WEB_SOLLENEX = "Web:Sollenex";

        public static string currentStoreName
        {
            get
            {
                return ANDROID_GOOGLEPLAY;
            }
        }
    }
}
