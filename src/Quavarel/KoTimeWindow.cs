using System;

namespace Quavarel
{
    /// <summary>
    /// A span of time, from start (inclusive) to end (exclusive), during which something is
    /// offered (StaticData/PurchaseWindow). With requiresInternet the offer also needs a network.
    /// </summary>
    public class KoTimeWindow
    {
        public string id;
        public DateTime start;
        public DateTime end;
        public bool requiresInternet;

        public bool IsActive(DateTime now)
        {
            return now >= start && now < end;
        }

        /// <summary>
        /// Time left until the end (negative once it has passed).
        /// </summary>
        public TimeSpan TimeRemaining(DateTime now)
        {
            return end - now;
        }
    }
}
