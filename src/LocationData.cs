using System;
using System.Collections.Generic;
using System.Globalization;
using Catastrophe;
using Quavarel;

/// <summary>
/// Rules of a location (StaticData/Locations; an entry holds from its location number on, or with
/// repeatEvery only every that many locations): how many waves it has and whether the last is a
/// boss, who may attack cats, and the waves it prefers (a boss location prefers its boss waves).
/// Quests override single locations per round.
/// </summary>
[Serializable]
public class LocationData
{
    /// <summary>A wave the location prefers, with its weight; prestigeNumber limits it to one prestige count.</summary>
    [Serializable]
    public class WaveOverride
    {
        public string waveID;
        public float weight = 1;
        public int? prestigeNumber;
    }

    /// <summary>A reward for reaching the location in a quest.</summary>
    [Serializable]
    public class LocationReward : IAwardable
    {
        public enum RepeatType
        {
            Repeatable = 0,
            OneTimePerPlaythrough,
            OneTimePerQuest,
        }

        public string ID { get; set; }
        public string Category { get; set; }
        public string Item { get; set; }
        public string Value { get; set; }
        public RepeatType Repeatability { get; set; }

        public double Quantity
        {
            get
            {
                double quantity;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out quantity) ? quantity : 0;
            }
        }

        public string Context
        {
            get { return "Location Reward"; }
        }

        /// <summary>Claimed this playthrough, or (one time per quest) claimed ever.</summary>
        public bool HasBeenAwardedAlready(QuestInstance instance)
        {
            if (Repeatability == RepeatType.OneTimePerQuest)
            {
                return instance.claimedLocationRewards.Contains(ID);
            }
            return instance.claimedLocationRewardsThisPlaythrough.Contains(ID);
        }
    }

    public int location = 1;
    public int repeatEvery;
    public int waveCount = 5;
    public bool hasBoss;
    public double bossHealthMultiplier = 1;
    public bool minionsRespawn;
    public bool canEnemiesAttack;
    public bool canBossesAttack;
    public bool canUseSoulDog;
    public List<WaveOverride> waveOverrides = new List<WaveOverride>();
    public List<LocationReward> rewards = new List<LocationReward>();
}
