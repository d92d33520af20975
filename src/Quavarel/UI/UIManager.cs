using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// Spawns UI entities under its own transform from the prototype list (a JSON list of
    /// UIPrototypeData in Resources). A spawn loads the prototype's prefab, instantiates it, sets
    /// the entity's prototype and calls OnInitialize(handle, this, args); a despawn calls
    /// OnTerminate, destroys the object and ends the handle. Spawned entities are kept in draw
    /// order (layerZ, then spawn order) as the last siblings.
    /// </summary>
    public class UIManager : KoBaseMonoBehaviour, IUIManager
    {
        private class PendingSpawn
        {
            public UIHandle handle;
            public SpawnCriteria criteria;
            public object[] args;
        }

        [SerializeField]
        protected string prototypeListPath = "UI/UIPrototypes";

        private Dictionary<string, IUIPrototype> mPrototypes;
        private readonly List<UIHandle> mHandles = new List<UIHandle>();
        private readonly List<UIHandle> mClosing = new List<UIHandle>();
        private readonly List<PendingSpawn> mPending = new List<PendingSpawn>();
        private readonly List<UIAnimator> mAnimators = new List<UIAnimator>();

        public int AnimationCount { get { return mAnimators.Count; } }

        #region Prototypes
        /// <summary>
        /// Null (and an error) for an unknown id.
        /// </summary>
        public IUIPrototype GetPrototype(string id)
        {
            if (mPrototypes == null)
            {
                mPrototypes = new Dictionary<string, IUIPrototype>();
                foreach (UIPrototypeData data in KoAssetLoader.LoadJSONList<UIPrototypeData>(prototypeListPath))
                {
                    mPrototypes[data.ID] = data;
                }
            }

            IUIPrototype prototype;
            if (id == null || !mPrototypes.TryGetValue(id, out prototype))
            {
                KoLogger.LogError(string.Format("[UIManager] GetPrototype: No prototype \"{0}\" in {1}", id, prototypeListPath));
                return null;
            }
            return prototype;
        }
        #endregion

        #region Spawning
        public UIHandle Spawn(string id, params object[] args)
        {
            return Spawn(GetPrototype(id), args);
        }

        public UIHandle Spawn(IUIPrototype prototype, params object[] args)
        {
            return SpawnEntityType<UIEntityBase>(prototype, args);
        }

        public UITHandle<T> SpawnEntityType<T>(string id, params object[] args) where T : UIEntityBase
        {
            return SpawnEntityType<T>(GetPrototype(id), args);
        }

        /// <summary>
        /// Null when the prototype is null; a handle that has already ended when the prefab or
        /// its entity is missing.
        /// </summary>
        public UITHandle<T> SpawnEntityType<T>(IUIPrototype prototype, params object[] args) where T : UIEntityBase
        {
            if (prototype == null)
            {
                return null;
            }
            UITHandle<T> handle = new UITHandle<T>(prototype);
            Create(handle, args);
            return handle;
        }

        public UIHandle SpawnWhenReady(string id, SpawnCriteria criteria, params object[] args)
        {
            return SpawnEntityTypeWhenReady<UIEntityBase>(id, criteria, args);
        }

        /// <summary>
        /// Spawns at once if nothing else waits and the criteria hold; otherwise the request waits
        /// in priority order and Update spawns it when its turn comes and the criteria hold.
        /// </summary>
        public UITHandle<T> SpawnEntityTypeWhenReady<T>(string id, SpawnCriteria criteria, params object[] args) where T : UIEntityBase
        {
            IUIPrototype prototype = GetPrototype(id);
            if (prototype == null)
            {
                return null;
            }

            UITHandle<T> handle = new UITHandle<T>(prototype);
            if (mPending.Count == 0 && criteria.IsMet(this))
            {
                Create(handle, args);
            }
            else
            {
                // Behind every request of the same or a higher priority.
                int index = mPending.FindIndex(p => p.criteria.priority < criteria.priority);
                mPending.Insert(index < 0 ? mPending.Count : index, new PendingSpawn { handle = handle, criteria = criteria, args = args });
            }
            return handle;
        }

        private void Create(UIHandle handle, object[] args)
        {
            IUIPrototype prototype = handle.prototype;
            GameObject prefab = prototype.Prefab as GameObject;
            if (!prefab)
            {
                KoLogger.LogError(string.Format("[UIManager] Spawn: Cannot load prefab of \"{0}\"", prototype.ID));
                handle.End();
                return;
            }

            GameObject instance = Instantiate(prefab, transform, false);
            UIEntityBase entity = instance.GetComponent<UIEntityBase>();
            if (!entity)
            {
                KoLogger.LogError(string.Format("[UIManager] Spawn: Prefab of \"{0}\" has no UIEntityBase", prototype.ID));
                Destroy(instance);
                handle.End();
                return;
            }

            handle.Attach(entity);
            mHandles.Add(handle);
            Sort(handle, true);
            entity.Prototype = prototype;
            entity.OnInitialize(handle, this, args ?? new object[0]);
        }
        #endregion

        #region Queries
        /// <summary>
        /// Spawned and not hidden by its canvas group (a tab put away stays spawned, hidden).
        /// </summary>
        public bool IsIDSpawned(string id)
        {
            return mHandles.Exists(h => h.prototype.ID == id && !IsHidden(h.entity));
        }

        private static bool IsHidden(UIEntityBase entity)
        {
            CanvasGroup group = entity ? entity.GetComponent<CanvasGroup>() : null;
            return group != null && group.alpha <= 0 && !group.interactable;
        }

        public bool IsCategorySpawned(string category)
        {
            return mHandles.Exists(h => h.prototype.Category == category);
        }

        public int GetSpawnedEntityCount(UIEntityType entityType)
        {
            return mHandles.FindAll(h => h.prototype.EntityType == entityType).Count;
        }

        /// <summary>
        /// Spawned entities whose prototype blocks the view (PopupBlockMode.Block).
        /// </summary>
        public int GetBlockingEntityCount()
        {
            return mHandles.FindAll(h => h.prototype.BlockMode == PopupBlockMode.Block).Count;
        }
        #endregion

        #region Despawning
        public void DespawnID(string id)
        {
            foreach (UIHandle handle in mHandles.FindAll(h => h.prototype.ID == id))
            {
                DespawnHandle(handle);
            }
        }

        public void DespawnCategory(string category)
        {
            foreach (UIHandle handle in mHandles.FindAll(h => h.prototype.Category == category))
            {
                DespawnHandle(handle);
            }
        }

        public void DespawnHandle(UIHandle handle)
        {
            if (Remove(handle))
            {
                Destroy(handle.entity.gameObject);
            }
        }

        /// <summary>
        /// The entity stays spawned (and counted) until the animator finishes.
        /// </summary>
        public void DespawnHandle(UIHandle handle, UIAnimator animator)
        {
            if (handle == null || !mHandles.Contains(handle) || mClosing.Contains(handle))
            {
                return;
            }
            mClosing.Add(handle);
            animator.onComplete += () => DespawnHandle(handle);
            Play(animator);
        }

        /// <summary>
        /// Ends the entity like a despawn but keeps its object, inactive.
        /// </summary>
        public void HideEntity(UIHandle handle)
        {
            if (Remove(handle))
            {
                handle.entity.gameObject.SetActive(false);
            }
        }

        private bool Remove(UIHandle handle)
        {
            if (handle == null || !mHandles.Remove(handle))
            {
                return false;
            }
            mClosing.Remove(handle);
            if (handle.entity)
            {
                handle.entity.OnTerminate();
            }
            handle.End();
            return handle.entity;
        }
        #endregion

        #region Animation and order
        public UIAnimator AnimateEntity(IUIAnimation animation, Action onComplete, float speed)
        {
            UIAnimator animator = new UIAnimator(animation) { speed = speed };
            animator.onComplete += onComplete;
            Play(animator);
            return animator;
        }

        private void Play(UIAnimator animator)
        {
            mAnimators.Add(animator);
            animator.Step(0f);
        }

        /// <summary>
        /// Moves the handle to its layerZ in the draw order: in front of (toFront) or behind the
        /// entities of the same layerZ.
        /// </summary>
        public void Sort(UIHandle handle, bool toFront)
        {
            if (!mHandles.Remove(handle))
            {
                return;
            }
            int index = toFront
                ? mHandles.FindIndex(h => h.layerZ > handle.layerZ)
                : mHandles.FindIndex(h => h.layerZ >= handle.layerZ);
            mHandles.Insert(index < 0 ? mHandles.Count : index, handle);

            foreach (UIHandle h in mHandles)
            {
                if (h.entity)
                {
                    h.entity.transform.SetAsLastSibling();
                }
            }
        }
        #endregion

        protected virtual void Update()
        {
            // Entities destroyed by others are no longer spawned.
            foreach (UIHandle gone in mHandles.FindAll(h => !h.entity))
            {
                mHandles.Remove(gone);
                mClosing.Remove(gone);
                gone.End();
            }

            float deltaTime = Time.unscaledDeltaTime;
            foreach (UIAnimator animator in mAnimators.ToArray())
            {
                if (animator.Step(deltaTime))
                {
                    mAnimators.Remove(animator);
                    animator.Complete();
                }
            }

            while (mPending.Count > 0 && mPending[0].criteria.IsMet(this))
            {
                PendingSpawn pending = mPending[0];
                mPending.RemoveAt(0);
                Create(pending.handle, pending.args);
            }
        }
    }
}
