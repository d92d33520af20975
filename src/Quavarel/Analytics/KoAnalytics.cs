using Quavarel.Managers;

namespace Quavarel.Analytics
{
    /// <summary>
    /// Player-profile analytics; attributes are recorded through KoAnalyticsManager.
    /// </summary>
    public static class KoAnalytics
    {
        public static void SetCustomProfileAttribute(string attribute, double value)
        {
            KoAnalyticsManager.LogEvent("profile_attribute", attribute, value);
        }
    }
}
