using System;
using Quavarel.Managers;

namespace Quavarel
{
    public static class KoTimeTools
    {
        public static bool IsSameDay(DateTime a, DateTime b)
        {
            return a.Date == b.Date;
        }

        /// <summary>
        /// The game clock (network time where known) or the device clock.
        /// </summary>
        public static DateTime Now(bool useGameClock)
        {
            return useGameClock ? KoTimeManager.Now : DateTime.Now;
        }
    }
}
