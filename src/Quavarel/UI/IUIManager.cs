using System;

namespace Quavarel.UI
{
    /// <summary>
    /// Spawns UI entities from prototypes, keeps them sorted and despawns them.
    /// </summary>
    public interface IUIManager
    {
        int AnimationCount { get; }

        IUIPrototype GetPrototype(string id);

        UIHandle Spawn(string id, params object[] args);
        UIHandle Spawn(IUIPrototype prototype, params object[] args);
        UITHandle<T> SpawnEntityType<T>(string id, params object[] args) where T : UIEntityBase;
        UITHandle<T> SpawnEntityType<T>(IUIPrototype prototype, params object[] args) where T : UIEntityBase;

        /// <summary>Spawns once the criteria hold; the handle is returned at once.</summary>
        UIHandle SpawnWhenReady(string id, SpawnCriteria criteria, params object[] args);
        UITHandle<T> SpawnEntityTypeWhenReady<T>(string id, SpawnCriteria criteria, params object[] args) where T : UIEntityBase;

        bool IsIDSpawned(string id);
        bool IsCategorySpawned(string category);
        int GetSpawnedEntityCount(UIEntityType entityType);

        void DespawnID(string id);
        void DespawnCategory(string category);
        void DespawnHandle(UIHandle handle);
        /// <summary>Plays the animator on the entity, then despawns it.</summary>
        void DespawnHandle(UIHandle handle, UIAnimator animator);
        void HideEntity(UIHandle handle);

        UIAnimator AnimateEntity(IUIAnimation animation, Action onComplete, float speed);
        void Sort(UIHandle handle, bool toFront);
    }
}
