using System;
using System.Collections.Generic;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// Says which effects ("BaseDamage", "Health", ...) changed, so cached modifiers of other
    /// effects can be kept; or that everything must be rebuilt.
    /// </summary>
    public class ModifierChangedEvent
    {
        [Flags]
        public enum EventFlags
        {
            None = 0,
            ForceRebuild = 1,
        }

        public EventFlags Flags { get; private set; }
        public List<string> AffectedModifiers { get; private set; }

        private ModifierChangedEvent(EventFlags flags)
        {
            Flags = flags;
            AffectedModifiers = new List<string>();
        }

        public static ModifierChangedEvent RebuildEverything
        {
            get { return new ModifierChangedEvent(EventFlags.ForceRebuild); }
        }

        public static ModifierChangedEvent NoChange
        {
            get { return new ModifierChangedEvent(EventFlags.None); }
        }

        /// <summary>
        /// The effects a cat's buffs, its bonuses and its slot's bonuses touch.
        /// </summary>
        public static ModifierChangedEvent FromCatInstance(CatInstance catInstance)
        {
            ModifierChangedEvent changed = new ModifierChangedEvent(EventFlags.None);
            CatData data = catInstance.data;
            for (int i = 0; i < data.catBuffs.Count; i++)
            {
                BuffData buff = data.catBuffs[i].Buff;
                if (buff != null && buff.boostData != null)
                {
                    changed.Add(buff.boostData.effect);
                }
            }
            for (int i = 0; i < data.bonuses.Count; i++)
            {
                changed.AddBoost(data.bonuses[i].boostID);
            }
            if (catInstance.tickerSave != null)
            {
                IEnumerator<SlotBonus> slotBonuses = CatInventoryManager.Get.GetSlotBonuses(true, new CatInventoryManager.SlotBonusOwnerRestriction(catInstance.tickerSave.catSlot));
                while (slotBonuses.MoveNext())
                {
                    changed.AddBoost(slotBonuses.Current.boostID);
                }
            }
            return changed;
        }

        /// <summary>A cat stands for the effects it touches (see FromCatInstance).</summary>
        public static implicit operator ModifierChangedEvent(CatInstance catInstance)
        {
            return FromCatInstance(catInstance);
        }

        private void AddBoost(string boostID)
        {
            BoostData boost = KoSingletonManager<ModifierManager>.Get.GetBoostData(boostID);
            if (boost != null)
            {
                Add(boost.effect);
            }
        }

        private void Add(string effect)
        {
            if (!AffectedModifiers.Contains(effect))
            {
                AffectedModifiers.Add(effect);
            }
        }

        /// <summary>
        /// True when the effect changed, whatever the target (a Self or Close change moves the
        /// cached totals too), or when everything is rebuilt.
        /// </summary>
        public bool IsModifierAffected(string statID, string target)
        {
            return (Flags & EventFlags.ForceRebuild) != 0 || AffectedModifiers.Contains(statID);
        }
    }
}
