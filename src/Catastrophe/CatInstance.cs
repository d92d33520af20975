using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// One cat the player owns: its stars, the bonuses bought for it, its health, and the ticker
    /// save of the slot it fights in (null while it waits in the inventory). Only the ids and
    /// counts are saved; the CatData is looked up again from actorID.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CatInstance : IItem, ICatEntry
    {
        public enum CatBonusOwnedState
        {
            NotOwned = 0,
            Owned,
        }

        public enum BonusState
        {
            None = 0,
            Owned,
        }

        [JsonProperty] private ActorID actorID;
        [JsonProperty] public uint guid;
        [JsonProperty] private int stars = 1;
        [JsonProperty] private List<int> ownedBonusIndexes = new List<int>();
        /// <summary>Current health; negative means full, so a rising maximum keeps the cat full.</summary>
        [JsonProperty] private double health = -1;
        [JsonProperty] public bool IsLocked { get; set; }
        [JsonProperty] public bool isNew;

        public bool WasRecentlySummoned { get; set; }
        /// <summary>Stars lent by modifiers on top of the earned ones; the ticker recomputes them.</summary>
        public int ExtraStars { get; set; }
        /// <summary>Set to null when the cat leaves its slot: what its ticker cached on it goes too.</summary>
        public TickerSave tickerSave
        {
            get { return mTickerSave; }
            set { mTickerSave = value; if (value == null) mCachedModifiers.Clear(); }
        }

        private TickerSave mTickerSave;
        private CatData mData;
        private readonly Dictionary<string, CachedModifier> mCachedModifiers = new Dictionary<string, CachedModifier>();

        public CatInstance()
        {
        }

        public CatInstance(CatData data)
        {
            mData = data;
            actorID = data.actorID;
            guid = (uint)KoRandomizer.Next();
        }

        public CatData data
        {
            get
            {
                if (mData == null)
                {
                    mData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
                }
                return mData;
            }
        }

        public CatInstance Instance
        {
            get { return this; }
        }

        public string Name
        {
            get { return CatLocalizationManager.Get.Translate(data.name); }
        }

        public CatRarity Rarity
        {
            get { return data.defaultRarity; }
        }

        #region Stars and level
        /// <summary>Earned stars plus the lent ExtraStars. Setting it sets the earned stars.</summary>
        public int NumberOfBoostedStars
        {
            get { return stars + ExtraStars; }
            set { stars = value - ExtraStars; }
        }

        public int NumberOfUnboostedStars
        {
            get { return stars; }
            set { stars = value; }
        }

        /// <summary>How many one-star cats this one stands for: two cats merge into one more star.</summary>
        public int CatUnits
        {
            get { return 1 << Math.Max(0, stars - 1); }
        }

        /// <summary>The level cap for the cat's rarity at its star count.</summary>
        public int MaxLevel
        {
            get
            {
                List<int> caps = data.maxLevelForStar;
                if (caps == null || caps.Count == 0)
                {
                    return KoSingletonManager<StaticVariables>.Get.GetInt("catSlotMaxLevel");
                }
                int index = Math.Max(0, Math.Min(caps.Count, NumberOfBoostedStars) - 1);
                return caps[index];
            }
        }

        public List<ActorTrait> GetTraits()
        {
            return data.traits;
        }

        /// <summary>Collars the cat: it is kept through prestige and put into the inventory.</summary>
        public void LockCat()
        {
            IsLocked = true;
            if (!CatInventoryManager.Get.GetItemsOfType<CatInstance>().Contains(this))
            {
                CatInventoryManager.Get.AddItem(this, true);
            }
        }
        #endregion

        #region Bonuses
        public CatBonusOwnedState GetBonusIndexOwnedState(int index)
        {
            return ownedBonusIndexes.Contains(index) ? CatBonusOwnedState.Owned : CatBonusOwnedState.NotOwned;
        }

        /// <summary>Returns true when the state changed.</summary>
        public bool SetBonusIndexOwnedState(int index, CatBonusOwnedState state)
        {
            bool owned = ownedBonusIndexes.Contains(index);
            if (state == CatBonusOwnedState.Owned && !owned)
            {
                ownedBonusIndexes.Add(index);
                return true;
            }
            if (state == CatBonusOwnedState.NotOwned && owned)
            {
                ownedBonusIndexes.Remove(index);
                return true;
            }
            return false;
        }

        public BonusState GetBonusOwnedState(CatBonus bonus)
        {
            bool mine = bonus.bonusOwner == data.actorID;
            return mine && ownedBonusIndexes.Contains(bonus.index) ? BonusState.Owned : BonusState.None;
        }

        /// <summary>A bonus can be bought once the slotted cat's level reaches the bonus level.</summary>
        public bool CanPurchaseBonusIndex(int index)
        {
            if (tickerSave == null || index < 0 || index >= data.bonuses.Count || ownedBonusIndexes.Contains(index))
            {
                return false;
            }
            return tickerSave.level + tickerSave.extraLevels >= data.bonuses[index].level;
        }

        public void RemoveUpgrade(CatBonus bonus)
        {
            ownedBonusIndexes.Remove(bonus.index);
        }
        #endregion

        #region Buffs
        private BuffArguments CurrentBuffArguments()
        {
            return new BuffArguments
            {
                stars = NumberOfBoostedStars,
                isAlive = IsAlive,
                isInCombat = tickerSave != null,
                isInInventory = tickerSave == null,
            };
        }

        /// <summary>The first of the cat's buffs that has a value at its star count.</summary>
        public BuffData ActiveBuff
        {
            get
            {
                List<CatBuff> buffs = data.catBuffs;
                for (int i = 0; i < buffs.Count; i++)
                {
                    CatBuff buff = buffs[i];
                    if (buff.GetBuffValueByNumStars(Math.Max(1, NumberOfBoostedStars), 0) != 0 && buff.Buff != null)
                    {
                        return buff.Buff;
                    }
                }
                return null;
            }
        }

        /// <summary>A dead cat's buff counts only when the buff allows it.</summary>
        public bool CanUseBuff
        {
            get
            {
                BuffData buff = ActiveBuff;
                return IsAlive || (buff != null && (buff.flags & BuffFlags.AllowWhileDead) != 0);
            }
        }

        /// <summary>
        /// Copies of the buffs that apply where the cat is now (slot or inventory), alive or dead,
        /// at its boosted star count.
        /// </summary>
        public List<CatBuff> GetActiveBuffsAfterModifications()
        {
            return data.GetCatBuffsBeforeModifications(CurrentBuffArguments());
        }

        /// <summary>
        /// The cat's active non-ability buffs as stat bonuses. Self buffs target this cat's guid,
        /// Close buffs the guids of the cats near its ticker, others the hash of their target.
        /// </summary>
        public IEnumerable<StatBonus> GetActiveBuffsAsStatBonuses()
        {
            List<StatBonus> bonuses = new List<StatBonus>();
            List<CatBuff> buffs = GetActiveBuffsAfterModifications();
            for (int i = 0; i < buffs.Count; i++)
            {
                BuffData buff = buffs[i].Buff;
                if (buff == null || buff.boostData == null || (buff.flags & BuffFlags.Ability) != 0)
                {
                    continue;
                }
                bonuses.Add(new StatBonus
                {
                    id = buff.id,
                    effect = buff.boostData.effect,
                    op = buff.boostData.op,
                    value = (float)buffs[i].GetBuffValueByNumStars(NumberOfBoostedStars, 0),
                    source = ModifierSource.Cats,
                    targetTrait = buff.targetTrait,
                    targetHashes = TargetHashes(buff.target),
                });
            }
            return bonuses;
        }

        private List<uint> TargetHashes(string target)
        {
            List<uint> hashes = new List<uint>();
            if (target == ModifierManager.TARGET_SELF)
            {
                hashes.Add(guid);
            }
            else if (target == ModifierManager.TARGET_CLOSE)
            {
                Ticker ticker = tickerSave != null ? KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(this) : null;
                if (ticker != null)
                {
                    IEnumerator<Ticker.CloseCatEntry> close = ticker.GetCloseCatEntries();
                    while (close.MoveNext())
                    {
                        hashes.Add(close.Current.ticker.Cat.guid);
                    }
                }
            }
            else
            {
                hashes.Add(HashedString.StringToUInt(target));
            }
            return hashes;
        }
        #endregion

        #region Health
        /// <summary>Health from the CatHealth curve at the cat's level and stars, with its Health modifier.</summary>
        public double TotalHealth
        {
            get
            {
                int level = tickerSave != null ? tickerSave.level + tickerSave.extraLevels : 1;
                CachedModifier cached;
                Modifier mod = mCachedModifiers.TryGetValue(ModifierManager.CAT_HEALTH, out cached) ? cached.GetValue() : Modifier.Identity();
                mod.Flat += data.GetUnmodifiedHealth(NumberOfBoostedStars, level);
                return mod.Result;
            }
        }

        public double CurrentHealth
        {
            get { return health < 0 ? TotalHealth : Math.Min(health, TotalHealth); }
        }

        /// <summary>Read from the stored health alone: the maximum's Health modifier asks the abilities, which ask this.</summary>
        public bool IsAlive
        {
            get { return health != 0; }
        }

        /// <summary>Support cats heal (where enemies fight back); the others crit.</summary>
        public bool IsAllowedToCrit
        {
            get { return data.Type != CatType.Support; }
        }

        public bool IsAllowedToHeal
        {
            get
            {
                return data.Type == CatType.Support && KoSingletonManager<MainGameBehaviour>.Exists
                    && KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CanSupportCatsHeal();
            }
        }

        public void ReplaceCachedModifier(string statID, CachedModifier modifier)
        {
            mCachedModifiers[statID] = modifier;
        }

        public void DealDamage(double amount)
        {
            health = Math.Max(0, CurrentHealth - amount);
        }

        /// <summary>Heals a share of the maximum (1 = full); false when dead or already full.</summary>
        public bool Heal(float percentageOfMax)
        {
            double total = TotalHealth;
            double current = CurrentHealth;
            if (current <= 0 || current >= total)
            {
                return false;
            }
            health = current + total * percentageOfMax;
            if (health >= total)
            {
                health = -1;
            }
            return true;
        }

        public void ResetHealth()
        {
            health = -1;
        }

        public void Revive()
        {
            ResetHealth();
        }
        #endregion
    }
}
