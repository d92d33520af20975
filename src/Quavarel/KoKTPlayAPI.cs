namespace Quavarel
{
    /// <summary>
    /// The framework's wrapper of the KTPlay community SDK, which has no place here: each
    /// interstitial asked for is recorded to the log.
    /// </summary>
    public static class KoKTPlayAPI
    {
        public const string LOG_CATEGORY = "KTPlay";

        public static void ShowInterstitial(string eventName)
        {
            KoLogger.Log(LOG_CATEGORY, "[KoKTPlayAPI] Interstitial for " + eventName);
        }
    }
}
