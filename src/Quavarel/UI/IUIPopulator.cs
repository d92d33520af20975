using System.Collections.Generic;
using Catastrophe;

namespace Quavarel.UI
{
    /// <summary>
    /// Builds the main screen's game objects for MainGame: the cat list (a card per cat, an entry
    /// per empty slot, in slot order), the enemies in the arena and fire-and-forget effects.
    /// </summary>
    public interface IUIPopulator
    {
        /// <summary>A cat's card at the slot's place in the list (-1: at the end).</summary>
        ICatUI AddCat(ActorID actorID, int slotIndex, bool needsPlatform, bool startDead);
        ICatSlotUI AddCatSlot(int slotIndex);
        ICatSlotUI InsertCatSlot(int slotIndex);
        /// <summary>Removes every card and slot entry of the cat list.</summary>
        void ClearActors();

        IDogUI AddDog(ActorID resourceID, bool hasNoMods, bool revived, float size, List<ActorID> group);

        void CreateAndForgetRedirect(PrefabID prefab, ActorPosition position, float lifetime, bool parented, string layerName, int layerOrder);
        void CreateCurrencyObjectAndForget(PrefabID prefab, double amount, ActorPosition position, float lifetime, bool parented, string layerName);
        void CreateRewardAndForget(PrefabID prefab, ActorPosition position, bool parented, string layerName, string gachaLoot);
        void ClearAccomplishmentBlocks();

        /// <summary>The cat list's scroll position, as the index of the top entry.</summary>
        float GetCatListViewPos();
        void SetCatListViewPos(float topEntry);
        void FixCatListScrollPosAfterNewEntries(int newEntries, float previousTopEntry);

        /// <summary>Tap damage dealt since the last call.</summary>
        double GetTapDamage();
    }
}
