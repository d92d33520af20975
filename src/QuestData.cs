using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using JSON = Quavarel.Newtonsoft.Json;

/// <summary>
/// A quest (StaticData/Events and StaticData/Challenges): the stretch of locations it is played
/// over, its rules and overrides, what unlocks it, and the rewards for each completed round.
/// </summary>
public class QuestData
{
    public enum QuestType
    {
        Normal,
        Campaign,
        Event,
        Challenge,
        Tutorial,
        AdvancementQuest
    }

    public enum State
    {
        Locked,
        Open,
        InProgress,
        Completed
    }

    /// <summary>
    /// A condition for playing the quest: a limit on completed rounds, and/or another quest that
    /// must have been completed first.
    /// </summary>
    public class Requirement
    {
        public int? completionLimit;
        public string questID;

        public bool IsMet(QuestData quest)
        {
            bool met = true;
            if (completionLimit.HasValue)
            {
                met &= KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(quest).timesCompleted < completionLimit.Value;
            }
            if (!string.IsNullOrEmpty(questID))
            {
                met &= KoSingletonManager<CatQuestManager>.Get.HasCompletedQuest(questID);
            }
            return met;
        }
    }

    /// <summary>
    /// A boost that applies to everything while the quest runs.
    /// </summary>
    public class QuestBonus
    {
        public string boostID;
        public float value;
        public string target = "Global";
        public ActorTrait targetTrait = ActorTrait.All;

        /// <summary>
        /// Null when the boost is unknown.
        /// </summary>
        public static implicit operator StatBonus(QuestBonus bonus)
        {
            BoostData boost = bonus != null ? ModifierManager.Get.GetBoostData(bonus.boostID) : null;
            if (boost == null)
            {
                return null;
            }
            return new StatBonus
            {
                id = boost.id,
                effect = boost.effect,
                op = boost.op,
                value = bonus.value,
                targetHashes = new List<uint> { HashedString.StringToUInt(bonus.target) },
                targetTrait = bonus.targetTrait,
                source = ModifierSource.Other
            };
        }
    }

    /// <summary>
    /// A reward for completing a round; round 0 means every round.
    /// </summary>
    public class QuestRewardInfo
    {
        public int round;
        public KoReward reward;
    }

    /// <summary>
    /// Changes to the world while the quest runs: a cap on slotted cats and per-location data by
    /// location and round (round 0 applies to every round).
    /// </summary>
    public class WorldOverride
    {
        public int? slotLimit;
        public Dictionary<int, Dictionary<int, LocationData>> locationOverrides = new Dictionary<int, Dictionary<int, LocationData>>();

        /// <summary>
        /// The override for the location in the round after timesCompleted rounds, falling back to
        /// the every-round one.
        /// </summary>
        public bool GetLocationOverride(int location, int timesCompleted, out LocationData data)
        {
            data = null;
            Dictionary<int, LocationData> rounds;
            if (locationOverrides.TryGetValue(location, out rounds))
            {
                if (!rounds.TryGetValue(timesCompleted + 1, out data))
                {
                    rounds.TryGetValue(0, out data);
                }
            }
            return data != null;
        }
    }

    public string id;
    public QuestType eventType;
    public string titleLocalizationID;
    public string fullDescriptionID;
    public string rulesID;
    public string winDescLoc;
    public string defeatedDescLoc;
    public string dpsOkLocKey;
    public string dpsLowLocKey;
    public string fullBackgroundSprite;
    public string catAtlasId;
    public string catSpriteId;
    public string cat2AtlasId;
    public string cat2SpriteId;
    public string cat3SpriteId;
    public string bossAtlasId;
    public string bossSpriteId;
    public string previewTextColorString;
    [JSON.JsonIgnore]
    public Color previewTextColor = Color.black;

    public int startLocation = 1;
    public int endLocation = 1;
    public int minCatLevel = 1;
    public int maxCatLevel = int.MaxValue;
    public double? startingGold;
    public TimeSpan? timeLimit;
    public string timeWindowID;
    public bool doesResetGameStateOnStart;
    /// <summary>The damage per second the quest is tuned for; shown against the player's.</summary>
    public double recommendedDPS;

    public List<Requirement> requirements = new List<Requirement>();
    public List<QuestBonus> eventBonuses = new List<QuestBonus>();
    public List<QuestRewardInfo> rewards = new List<QuestRewardInfo>();
    public List<ActorID> requiredCats = new List<ActorID>();
    /// <summary>Traits a cat needs one of to take part; empty lets every cat in.</summary>
    public List<ActorTrait> allowedTraits = new List<ActorTrait>();
    public List<SlotOverrideData> slotOverrides = new List<SlotOverrideData>();
    public List<EnemyData> enemyOverlays = new List<EnemyData>();
    public List<EnemyWaveData> waveOverlays = new List<EnemyWaveData>();
    public WorldOverride worldOverride = new WorldOverride();

    public KoTimeWindow timeWindow
    {
        get { return string.IsNullOrEmpty(timeWindowID) ? null : CatPurchaseManager.Get.GetTimeWindow(timeWindowID); }
    }

    public bool IsRunning
    {
        get { return KoSingletonManager<PlayerInfo>.Get.currentQuestInstance && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == this; }
    }

    public bool AreAllRequirementsMet()
    {
        for (int i = 0; i < requirements.Count; i++)
        {
            if (!requirements[i].IsMet(this))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The rounds the quest can be completed; int.MaxValue when no requirement limits them.
    /// </summary>
    public int FindCompletionLimit()
    {
        for (int i = 0; i < requirements.Count; i++)
        {
            if (requirements[i].completionLimit.HasValue)
            {
                return requirements[i].completionLimit.Value;
            }
        }
        return int.MaxValue;
    }

    public State GetState()
    {
        if (IsRunning)
        {
            return State.InProgress;
        }
        if (timeWindow != null && !timeWindow.IsActive(MainGame.GameNow))
        {
            return State.Locked;
        }
        for (int i = 0; i < requirements.Count; i++)
        {
            if (!string.IsNullOrEmpty(requirements[i].questID) && !KoSingletonManager<CatQuestManager>.Get.HasCompletedQuest(requirements[i].questID))
            {
                return State.Locked;
            }
        }
        return AreAllRequirementsMet() ? State.Open : State.Completed;
    }

    /// <summary>
    /// Listed while running, and otherwise while its time window (if any) is open; tutorials only
    /// while running.
    /// </summary>
    public bool IsVisibleInQuestList()
    {
        if (IsRunning)
        {
            return true;
        }
        return eventType != QuestType.Tutorial && (timeWindow == null || timeWindow.IsActive(MainGame.GameNow));
    }

    public List<ActorID> RequiredCats()
    {
        return requiredCats;
    }

    public bool CanCatParticipateInQuest(CatInstance cat)
    {
        if (cat == null)
        {
            return false;
        }
        if (allowedTraits.Count == 0 || requiredCats.Contains(cat.data.actorID))
        {
            return true;
        }
        for (int i = 0; i < allowedTraits.Count; i++)
        {
            if (cat.data.traits.Contains(allowedTraits[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Text replacements for the quest's texts: its rounds, locations, limits and the damage it
    /// asks for against the player's current damage.
    /// </summary>
    public void ConstructReplacements(ref Dictionary<string, string> strings, ref Dictionary<string, double> numbers, ref HashSet<string> macros)
    {
        QuestInstance instance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(this);
        int limit = FindCompletionLimit();
        numbers["timesCompleted"] = instance != null ? instance.timesCompleted : 0;
        numbers["maxCompletionCount"] = limit;
        numbers["startLocation"] = startLocation;
        numbers["endLocation"] = endLocation;
        numbers["minCatLevel"] = minCatLevel;
        numbers["maxCatLevel"] = maxCatLevel;
        numbers["neededDPS"] = recommendedDPS;

        double currentDPS;
        KoSingletonManager<PlayerInfo>.Get.RosterStats(PopupStats.Rosters.Current).TryGetValue(PopupStats.RosterStats.BuffedDPS, out currentDPS);
        numbers["currentDPS"] = currentDPS;

        if (worldOverride.slotLimit.HasValue)
        {
            numbers["slotLimit"] = worldOverride.slotLimit.Value;
            macros.Add("SLOT_LIMIT");
        }
        if (timeLimit.HasValue)
        {
            numbers["timeLimitHours"] = timeLimit.Value.TotalHours;
            macros.Add("TIME_LIMIT");
        }
        if (startingGold.HasValue)
        {
            numbers["startingGold"] = startingGold.Value;
        }
        if (limit == int.MaxValue)
        {
            macros.Add("UNLIMITED");
        }
        strings["title"] = CatLocalizationManager.Get.Translate(titleLocalizationID);
    }
}
