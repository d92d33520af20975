/*
 * Tracks one timed ability and turns it into a StatBonus. Only the JSON-marked ids, times and
 * guids are saved, and FromString looks the data objects up again. The data, powerupData,
 * adRewardData and catInstance setters keep those ids in step with the objects. The timing
 * properties work from lastTriggeredTime against MainGame.GameNow, and Update asks
 * CatInventoryManager to rebuild buffs whenever IsActive flips, so ToStatBonus starts or stops
 * counting.
 */
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// A running ability: a cat's ability renews by itself every effectCooldown seconds and lasts
    /// effectDuration; an ad reward's or power-up's runs once from lastTriggeredTime. Saved by
    /// PlayerInfo as a JSON string of ids and times.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AbilityInstance : IComparable<AbilityInstance>
    {
        [JsonProperty] public uint guid;
        [JsonProperty] public DateTime lastTriggeredTime;
        /// <summary>
        /// These ids are saved in place of the data objects; FromString resolves them again.
        /// </summary>
        [JsonProperty] private string abilityID;
        [JsonProperty] private string powerupID;
        [JsonProperty] private string adRewardID;
        [JsonProperty] private uint catGuid;

        private AbilityData mData;
        private PowerupData mPowerupData;
        private AdRewardData mAdRewardData;
        private CatInstance mCatInstance;
        /// <summary>
        /// IsActive as seen at the last Update; it starts false, so an instance already active at
        /// its first Update also causes a rebuild.
        /// </summary>
        private bool mWasActive;

        public AbilityInstance()
        {
        }

        public AbilityInstance(AbilityData data, uint guid)
        {
            this.data = data;
            this.guid = guid;
        }

        public AbilityData data
        {
            get { return mData; }
            // Clearing the object also clears its id, so the two never disagree.
            set { mData = value; abilityID = value != null ? value.id : null; }
        }

        public PowerupData powerupData
        {
            get { return mPowerupData; }
            set { mPowerupData = value; powerupID = value != null ? value.id : null; }
        }

        public AdRewardData adRewardData
        {
            get { return mAdRewardData; }
            set { mAdRewardData = value; adRewardID = value != null ? value.ID : null; }
        }

        /// <summary>The owning cat, found again by guid after a load.</summary>
        public CatInstance catInstance
        {
            get
            {
                // A catGuid of 0 means no owner; otherwise the lookup repeats on each read until
                // CharacterManager returns a cat.
                if (mCatInstance == null && catGuid != 0)
                {
                    mCatInstance = KoSingletonManager<CharacterManager>.Get.GetCatInstance(catGuid);
                }
                return mCatInstance;
            }
            set { mCatInstance = value; catGuid = value != null ? value.guid : 0; }
        }

        private double Duration
        {
            // An ad reward's own timing wins over the ability's; otherwise data must be set, which
            // FromString ensures.
            get { return adRewardData != null ? adRewardData.duration : data.effectDuration; }
        }

        private double Cooldown
        {
            get { return adRewardData != null ? adRewardData.cooldown : data.effectCooldown; }
        }

        private double SecondsSinceTriggered
        {
            get { return (MainGame.GameNow - lastTriggeredTime).TotalSeconds; }
        }

        /// <summary>A cat's ability runs in a cycle; others count from their last trigger.</summary>
        private double SecondsIntoCycle
        {
            get
            {
                double seconds = SecondsSinceTriggered;
                // Example: with a cooldown of 60 s and 125 s since the trigger, a cat's ability is
                // 5 s into its cycle, any other instance 125 s; a cooldown of 0 skips the modulo,
                // which would give NaN.
                return catInstance != null && Cooldown > 0 ? seconds % Cooldown : seconds;
            }
        }

        public bool IsActive
        {
            get
            {
                double seconds = SecondsIntoCycle;
                // A trigger time after GameNow gives negative seconds and counts as inactive; with
                // duration 10 the 5 s case is active, the 125 s one is not.
                return seconds >= 0 && seconds < Duration;
            }
        }

        public double SecondsCooldownRemaining
        {
            // Clamped at 0: the one-shot example gives 60 − 125 → 0, the cat example 60 − 5 = 55.
            get { return Math.Max(0, Cooldown - SecondsIntoCycle); }
        }

        public bool IsCoolingDown
        {
            get { return SecondsCooldownRemaining > 0; }
        }

        /// <summary>Rebuilds buffs when the ability switches on or off, so its bonus follows.</summary>
        public void Update(float deltaTime)
        {
            bool active = IsActive;
            if (active != mWasActive)
            {
                mWasActive = active;
                CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
            }
        }

        /// <summary>A prestige ends the power-up's run and its cooldown.</summary>
        public void PrestigeReset()
        {
            // A default DateTime lies so far back that a one-shot instance reads as neither active
            // nor cooling down.
            lastTriggeredTime = new DateTime();
        }

        /// <summary>
        /// The ability's bonus: its strength comes from the cat's buff at its stars, the ad reward,
        /// or the power-up (raised by AbilityPotency).
        /// </summary>
        public StatBonus ToStatBonus()
        {
            double value = 0;
            // Checked in the order ad reward, power-up, cat; with none of them the value stays 0.
            if (adRewardData != null)
            {
                value = adRewardData.strength;
            }
            else if (powerupData != null)
            {
                Modifier potency = KoSingletonManager<ModifierManager>.Get.GetCachedAbilityModifier(data.id);
                // The power-up's strength is added to the flat part of the cached modifier for
                // this ability's id before its Result is read.
                potency.Flat += powerupData.strength;
                value = potency.Result;
            }
            else if (catInstance != null)
            {
                List<CatBuff> buffs = catInstance.data.catBuffs;
                for (int i = 0; i < buffs.Count; i++)
                {
                    if (buffs[i].buffID == data.id)
                    {
                        // Only the first buff matching the ability's id is used, read at no fewer
                        // than 1 star.
                        value = buffs[i].GetBuffValueByNumStars(Math.Max(1, catInstance.NumberOfBoostedStars), 0);
                        break;
                    }
                }
            }

            List<uint> targets = new List<uint>();
            // Only a self target with a cat uses the cat's guid; every other case hashes the
            // target string.
            targets.Add(data.target == ModifierManager.TARGET_SELF && catInstance != null ? catInstance.guid : HashedString.StringToUInt(data.target));
            return new StatBonus
            {
                id = data.id,
                effect = data.boostData.effect,
                op = data.boostData.op,
                value = (float)value,
                source = ModifierSource.Abilities,
                targetTrait = data.targetTrait,
                targetHashes = targets,
            };
        }

        public int CompareTo(AbilityInstance other)
        {
            // Power-up id where there is one, else ability id, compared ordinally.
            return string.CompareOrdinal(powerupID ?? abilityID, other.powerupID ?? other.abilityID);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>Null when the ability (or its power-up) is no longer in the data.</summary>
        public static AbilityInstance FromString(string text)
        {
            AbilityInstance instance = JsonConvert.DeserializeObject<AbilityInstance>(text);
            if (instance == null)
            {
                return null;
            }
            ModifierManager modifiers = KoSingletonManager<ModifierManager>.Get;
            // Fields are set directly: a setter given null would also clear the saved id, and the
            // check below could no longer see that the id failed to resolve.
            instance.mData = modifiers.GetBuffData(instance.abilityID) as AbilityData;
            if (instance.powerupID != null)
            {
                instance.mPowerupData = modifiers.GetPowerupDataFromID(instance.powerupID);
            }
            if (instance.adRewardID != null)
            {
                instance.mAdRewardData = CatAds.Get.GetAdRewardData(instance.adRewardID);
            }
            bool lost = instance.mData == null || (instance.powerupID != null && instance.mPowerupData == null)
                || (instance.adRewardID != null && instance.mAdRewardData == null);
            return lost ? null : instance;
        }
    }
}
