/*
 * Filters that each answer, through CanUseEntry, whether one gacha entry may be used. The count
 * filters compare the entry's count with a fixed threshold, and OnlyValues matches its value
 * against a list. The cat filters extract the cat from the reward, look up its data in
 * CharacterManager, and reject the entry when the cat has no data, would go over its count cap, or
 * is below a minimum rarity, logging each entry they cull.
 */
using System;
using System.Collections.Generic;
using Quavarel.Managers;

namespace Gacha
{
    public class OnlyValues : IGachaRestriction
    {
        protected List<string> values = new List<string>();

        /// <summary>
        /// Copies the given array or list, so later changes by the caller do not affect the filter.
        /// </summary>
        public OnlyValues(string[] _values)
        {
            values = new List<string>(_values);
        }

        public OnlyValues(List<string> _types)
        {
            values = new List<string>(_types);
        }

        public bool CanUseEntry(GachaEntryData entry)
        {
            // Exact string match against entry.value using the list's default equality.
            return values.Contains(entry.value);
        }
    }

    public class CountGreaterThan : IGachaRestriction
    {
        protected int count;

        public CountGreaterThan(int _count)
        {
            count = _count;
        }

        public bool CanUseEntry(GachaEntryData entry)
        {
            // Inclusive comparison: with a threshold of 3, counts of 3 and above pass.
            return entry.count >= count;
        }
    }

    public class CountLessThan : IGachaRestriction
    {
        protected int count;

        public CountLessThan(int _count)
        {
            count = _count;
        }

        public bool CanUseEntry(GachaEntryData entry)
        {
            // Strict comparison: with a threshold of 3, only counts up to 2 pass.
            return entry.count < count;
        }
    }

    public class CountEqual : IGachaRestriction
    {
        protected int count;

        public CountEqual(int _count)
        {
            count = _count;
        }

        public bool CanUseEntry(GachaEntryData entry)
        {
            return entry.count == count;
        }
    }

    //-------------------------
    /// <summary>
    /// Removes a cat from the entry restriction if it is full
    /// </summary>
    public class CatOwnedRestriction : IGachaRestriction
    {
        public CatOwnedRestriction()
        {
            
        }

        public bool CanUseEntry(GachaEntryData entry)
        {
            // Starting false means an entry whose cat has no data in CharacterManager is rejected.
            bool ret = false;

            int amount = 0;
            Catastrophe.ActorID catID = Catastrophe.ActorID.Null;
            CatRewardManager.ExtractCatFromReward(entry, out amount, out catID);

            var catData = KoSingletonManager<CharacterManager>.Get.GetCatData(catID);
            if (catData != null)
            {
                if (catData.countCap != null) // if there is a count cap
                {
                    // The room left under the cap must cover the entry's count: a cap of 10 with 7
                    // units owned leaves 3, so an entry of 3 passes and an entry of 4 is culled.
                    ret = (catData.countCap.Value - KoSingletonManager<Catastrophe.PlayerInfo>.Get.GetTotalCatUnits(catID, true, true)) >= entry.count;
                }
                else
                    ret = true;

                if (!ret)
                    KoLogger.Debug("Gacha", " " + string.Format("Culling item [{0}, {1}, {2}]", entry.rewardType, entry.value, entry.count.ToString()));
            }

            return ret;
        }
    }

    //-------------------------
    /// <summary>
    /// Removes a cat from the entry restriction if its default rarity is lower than the required min
    /// </summary>
    public class CatMinimumRarity : IGachaRestriction
    {
        public CatMinimumRarity(CatRarity rarity)
        {
            this.rarity = rarity;
        }

        public readonly CatRarity rarity;

        public bool CanUseEntry(GachaEntryData entry)
        {
            // Starting false means a cat without data is rejected here too.
            bool ret = false;

            int amount = 0;
            Catastrophe.ActorID catID = Catastrophe.ActorID.Null;
            CatRewardManager.ExtractCatFromReward(entry, out amount, out catID);

            var catData = KoSingletonManager<CharacterManager>.Get.GetCatData(catID);
            if (catData != null)
            {
                // Compares using the enum's ordering: the entry passes when the cat's default
                // rarity is the required rarity or ranks after it.
                ret = catData.defaultRarity >= rarity;
                if (!ret)
                    KoLogger.Debug("Gacha", " " + string.Format("Culling item [{0}, {1}, {2}]", entry.rewardType, entry.value, entry.count.ToString()));
            }

            return ret;
        }
    }
}
