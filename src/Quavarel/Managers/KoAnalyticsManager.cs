using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// The framework's analytics: each event is recorded to the log (category "Analytics") as its
    /// name and parameters, tagged with the developer's name on a known developer device.
    /// </summary>
    public class KoAnalyticsManager : KoSingletonManager<KoAnalyticsManager>
    {
        public const string LOG_CATEGORY = "Analytics";

        private static Dictionary<string, string> sDUIDToDevName = new Dictionary<string, string>();

        /// <summary>
        /// Device unique ids of the developers' devices, mapped to their names.
        /// </summary>
        public static void SetDUIDToDevNameLookup(Dictionary<string, string> lookup)
        {
            sDUIDToDevName = lookup ?? new Dictionary<string, string>();
        }

        /// <summary>The developer's name on a developer device; null on any other.</summary>
        public static string DevName
        {
            get
            {
                string devName;
                sDUIDToDevName.TryGetValue(SystemInfo.deviceUniqueIdentifier, out devName);
                return devName;
            }
        }

        /// <summary>
        /// Records an event given as name/value pairs, e.g. LogEvent("ad_watched", "context", "revive").
        /// </summary>
        public static void LogEvent(string eventName, params object[] nameValuePairs)
        {
            StringBuilder sb = new StringBuilder(eventName);
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                sb.AppendFormat(" {0}={1}", nameValuePairs[i], nameValuePairs[i + 1] ?? "null");
            }
            if (DevName != null)
            {
                sb.AppendFormat(" dev={0}", DevName);
            }
            KoLogger.Log(LOG_CATEGORY, sb.ToString());
        }

        public void GoogleLogEvent(string category, string action, string label, int value)
        {
            LogEvent("google_event", "category", category, "action", action, "label", label, "value", value);
        }
    }
}
