namespace Catastrophe
{
    /// <summary>
    /// Where the quest reward pictures come from, and a reward reached at a quest location.
    /// </summary>
    public static class QuestRewardPopup
    {
        public const string PREFAB_PATH = "Prefabs/UI/QuestRewards/";

        /// <summary>
        /// A reward at a location of the quest.
        /// </summary>
        public class Milestone
        {
            public int location;
            public LocationData.LocationReward reward;
        }

        /// <summary>
        /// The Resources path of the entry prefab that shows a reward of this category; the
        /// small preview version adds "Preview".
        /// </summary>
        public static string PrefabForRewardType(RewardCategory category)
        {
            return PREFAB_PATH + (category <= RewardCategory.CatTier5 ? "QuestRewardCat" : "QuestRewardItem");
        }
    }
}
