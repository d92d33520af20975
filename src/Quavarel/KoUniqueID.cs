/*
 * Holds one process-wide identifier with its hash and a ready flag, all stored in static fields.
 * Init asks Unity for the advertising identifier, and the callback writes all three fields
 * together. GetID, GetIDHash and CalcID return placeholders until ready is true, so callers should
 * poll IsReady after calling Init.
 */
using UnityEngine;
using System.Security.Cryptography;

namespace Quavarel
{
    public static class KoUniqueID
    {
        private static string uniqueID = null;
        private static int uniqueIDHash;
        private static bool ready = false;
        private static Application.AdvertisingIdentifierCallback aue;

        public static string GetID()
        {
            if (!ready)
            {
                KoLogger.LogError("Using KoUniqueID before it is ready");
                return "KoUniqueUD not initialized yet";
            }

            return uniqueID;
        }

        public static int GetIDHash()
        {
            if (!ready)
            {
                KoLogger.LogError("Using KoUniqueID before it is ready");
                return -1;
            }

            return uniqueIDHash;
        }

        static void NormalInit()
        {
            if (string.IsNullOrEmpty(uniqueID))
            {
                uniqueID = CalcID();
                uniqueIDHash = uniqueID.GetHashCode();
                ready = true;
            }
        }

        public static bool IsReady()
        {
            return ready;
        }

        /// <summary>
        /// Requests the advertising ID; ready turns true only inside the callback, which may come
        /// later or never. Without a usable advertising ID, ready is set with the device identifier.
        /// </summary>
        public static void Init()
        {
            KoLogger.Log("KoUniqueID init");

            // Calling Init again after ready is set does nothing.
            if (!ready)
            {
                // If the platform rejects the request, the callback never runs and ready stays
                // false, so GetID keeps returning the placeholder.
                if (!Application.RequestAdvertisingIdentifierAsync(
                    (string advertisingId, bool trackingEnabled, string error) =>
                    {
                        if (string.IsNullOrEmpty(advertisingId) || !trackingEnabled || !string.IsNullOrEmpty(error))
                            advertisingId = SystemInfo.deviceUniqueIdentifier;
                        uniqueID = advertisingId;
                        uniqueIDHash = uniqueID.GetHashCode();
                        ready = true;
                    }))
                {
                    KoLogger.LogError("USE_AD_ID is defined on platform that does not support AdvertisingIdentifier");
                }
            }
        }
        public static string CalcID()
        {
            if (!ready)
            {
                KoLogger.LogError("Using KoUniqueID before it is ready");
                return "KoUniqueUD not initialized yet";
            }

            return uniqueID;
        }
    }
}
