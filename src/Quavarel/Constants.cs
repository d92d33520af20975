using UnityEngine;

namespace Quavarel
{
    public static class Constants
    {
        /// <summary>
        /// The platform name side-loaded assets are listed for: "iOS", "Android", else the engine's
        /// platform name.
        /// </summary>
        public static string devicePlatform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.IPhonePlayer: return "iOS";
                    case RuntimePlatform.Android: return "Android";
                    default: return Application.platform.ToString();
                }
            }
        }
    }
}
