/*
 * Keeps one tally per quest and location, created on first use, in a single shared instance. Load
 * only makes sure the tally exists, and AgeLocation adds time spent there. Add counts each gold
 * drop and keeps the latest DPS and play time. Save writes the totals to the debug log.
 */
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// Debug record of the gold earned per quest and location: how long the player stayed, what
    /// dropped, at what DPS. Save writes the location's totals to the log once per new drop.
    /// </summary>
    public class DebugGoldLogger
    {
        private class Entry
        {
            public float seconds;
            public double gold;
            public int drops;
            public double lastDPS;
            public float minutesPlayed;
            public int savedDrops;
        }

        /// <summary>
        /// Created on the first Get and only ever assigned there, so the tallies last as long as
        /// the process.
        /// </summary>
        private static DebugGoldLogger sInstance;
        private readonly Dictionary<string, Entry> mEntries = new Dictionary<string, Entry>();

        public static DebugGoldLogger Get
        {
            get { return sInstance ?? (sInstance = new DebugGoldLogger()); }
        }

        private Entry Find(string questID, int location)
        {
            Entry entry;
            // For example, quest "q1" at location 3 is stored under "q1/3".
            string key = questID + "/" + location;
            if (!mEntries.TryGetValue(key, out entry))
            {
                entry = new Entry();
                mEntries[key] = entry;
            }
            return entry;
        }

        public void Load(string questID, int location)
        {
            Find(questID, location);
        }

        public void AgeLocation(string questID, int location, float seconds)
        {
            Find(questID, location).seconds += seconds;
        }

        public void Add(string questID, int location, double gold, double dps, float minutesPlayed)
        {
            Entry entry = Find(questID, location);
            entry.gold += gold;
            // Each call counts as one drop; lastDPS and minutesPlayed are overwritten, not summed.
            entry.drops++;
            entry.lastDPS = dps;
            entry.minutesPlayed = minutesPlayed;
        }

        public void Save(string questID, int location)
        {
            Entry entry = Find(questID, location);
            // Nothing dropped since the last save, so no log line is written. A new tally starts
            // with both counts at 0, so it logs nothing until its first Add.
            if (entry.drops == entry.savedDrops)
            {
                return;
            }
            entry.savedDrops = entry.drops;
            KoLogger.Debug("GoldLog", string.Format("{0} location {1}: {2} gold from {3} drops in {4:0.0} s, dps {5}, {6:0.0} min played",
                questID, location, entry.gold, entry.drops, entry.seconds, entry.lastDPS, entry.minutesPlayed));
        }
    }
}
