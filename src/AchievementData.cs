/*
 * Plain data for one achievement: description and icon keys, stat and session names, a
 * KoStatManager operator, and a list of goals, each with per-platform IDs, a name, a value, a
 * reward and a number-shortening switch.
 */
using System;
using System.Collections.Generic;
using Quavarel.Managers;
using Quavarel.Utils;

public class AchievementData
{
    [Serializable]
    public class AchievementGoal
    {
        public string androidId;
        public string iosId;
        public string name;
        public double value;
        public RewardCategory rewardType;
        public string rewardValue;
        public int rewardCount;
        public bool shortenNumbers;
    }

    public string id;
    public string desc;
    public string iconId;
    public string stat;
    public string session;
    public KoStatManager.Operators _operator;

    [UnityEngine.SerializeField]
    public List<AchievementGoal> goals;

    public int statGoalGUID;
}
