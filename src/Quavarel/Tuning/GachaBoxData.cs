using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel.Managers;

namespace Quavarel.Tuning
{
    /// <summary>
    /// A gacha box (StaticData/GachaBoxes): the sources it draws from and how much each weighs, the
    /// shop entry that sells it, and the rarity guarantees for bulk summons. A source that lists
    /// days of the week is featured on those days only; the others are always in.
    /// </summary>
    public class GachaBoxData
    {
        public struct BulkBonus
        {
            /// <summary>Summons needed for the bonus.</summary>
            public int rolls;
            public int guaranteedAmount;
            public CatRarity guaranteedRarity;
        }

        public class SourceEntry
        {
            public string sourceID;
            public int weight = 1;
            public List<DayOfWeek> daysAvailable;
            public CatRarity minimumRarity;

            public bool IsActive(DateTime now)
            {
                return daysAvailable == null || daysAvailable.Contains(now.DayOfWeek);
            }
        }

        public string id;
        public string shopItemID;
        public CatRarity minimumRarity = CatRarity.Common;
        public List<SourceEntry> sources = new List<SourceEntry>();
        public List<BulkBonus> bulkBonuses = new List<BulkBonus>();

        /// <summary>
        /// The sources active today (game time), their weights and their entries, index aligned.
        /// </summary>
        public void GetActiveGachaSources(out List<GachaSourceData> activeSources, out List<int> weights, out List<SourceEntry> entries)
        {
            activeSources = new List<GachaSourceData>();
            weights = new List<int>();
            entries = new List<SourceEntry>();
            DateTime now = MainGame.GameNow;
            for (int i = 0; i < sources.Count; i++)
            {
                GachaSourceData source = KoSingletonManager<GachaponManager>.Get.GetGachaSourceData(sources[i].sourceID);
                if (source != null && sources[i].IsActive(now))
                {
                    activeSources.Add(source);
                    weights.Add(sources[i].weight);
                    entries.Add(sources[i]);
                }
            }
        }

        /// <summary>
        /// The bonus for the most summons not above rolls; none (guaranteedAmount 0) below the
        /// smallest.
        /// </summary>
        public BulkBonus GetBulkBonus(int rolls)
        {
            BulkBonus result = default(BulkBonus);
            for (int i = 0; i < bulkBonuses.Count; i++)
            {
                if (bulkBonuses[i].rolls <= rolls && bulkBonuses[i].rolls >= result.rolls)
                {
                    result = bulkBonuses[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Time until the featured sources change, at the next midnight (game time).
        /// </summary>
        public TimeSpan GetTimeLeftInRotation()
        {
            DateTime now = MainGame.GameNow;
            return now.Date.AddDays(1) - now;
        }
    }
}
