using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using JSON = Quavarel.Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// The player's progress in one quest, saved with the player: rounds completed, the state to
    /// restore when the running quest ends, and the location rewards already claimed. Only the
    /// quest's id is saved; the quest itself is looked up again after loading. Tests true when it
    /// exists, like the engine's objects.
    /// </summary>
    public class QuestInstance
    {
        public string questID;
        public int timesCompleted;
        public DateTime startTime;
        public int locationBeforeEvent;
        public int highestLocationReachedBeforeEvent;
        public int requiresUserAdvanceAtLocationBeforeEvent;
        public List<HashedString> claimedLocationRewards = new List<HashedString>();
        public List<HashedString> claimedLocationRewardsThisPlaythrough = new List<HashedString>();

        private QuestData mData;

        public QuestInstance()
        {
        }

        public QuestInstance(QuestData data)
        {
            mData = data;
            questID = data != null ? data.id : null;
        }

        [JSON.JsonIgnore]
        public QuestData Data
        {
            get
            {
                if (mData == null && questID != null && KoSingletonManager<CatQuestManager>.Exists)
                {
                    mData = KoSingletonManager<CatQuestManager>.Get.GetQuestData(questID);
                }
                return mData;
            }
        }

        /// <summary>
        /// The rewards for completing the given round (1 is the first), by default the round being
        /// played now; rewards for round 0 come with every round.
        /// </summary>
        public List<QuestData.QuestRewardInfo> GetRewards(int? round = null)
        {
            int r = round ?? timesCompleted + 1;
            return Data != null ? Data.rewards.FindAll(info => info.round == 0 || info.round == r) : new List<QuestData.QuestRewardInfo>();
        }

        /// <summary>
        /// The player has moved on past the quest's last location (beaten its boss).
        /// </summary>
        public bool IsEventComplete()
        {
            return Data != null && KoSingletonManager<PlayerInfo>.Get.location > Data.endLocation;
        }

        /// <summary>
        /// A quest that keeps the game going needs at least one cat alive; it fails when every
        /// slotted cat has fallen.
        /// </summary>
        public bool IsEventFailed()
        {
            List<TickerSave> saves = KoSingletonManager<PlayerInfo>.Get.tickerSaves;
            if (saves.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < saves.Count; i++)
            {
                if (saves[i].catInstance == null || saves[i].catInstance.IsAlive)
                {
                    return false;
                }
            }
            return true;
        }

        public static implicit operator bool(QuestInstance instance)
        {
            return instance != null;
        }
    }
}
