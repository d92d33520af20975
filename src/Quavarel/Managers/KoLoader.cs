using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Runs the registered loadables one at a time, lowest priority first, then applies the save
    /// and sends LOADING_COMPLETE. A loadable registered later loads on its own.
    /// </summary>
    public class KoLoader : KoSingletonManager<KoLoader>
    {
        public const string LOADING_COMPLETE = "loader|LOADING_COMPLETE";
        private const string LOG_CATEGORY = "Loader";

        #region Fields
        private KoPriorityQueue<Entry> mQueue = new KoPriorityQueue<Entry>();
        private HashSet<ILoadable> mRegistered = new HashSet<ILoadable>();
        private int mRegisterCount = 0;
        private bool mComplete = false;
        #endregion

        #region Properties
        public int TotalManagers { get; private set; }
        public int LoadedManagers { get; private set; }
        public int FailedManagers { get; private set; }
        public bool IsLoading { get; private set; }
        #endregion

        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(transform.root.gameObject);
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(LoadAll());
        }

        /// <summary>
        /// Queues a loadable; one already registered is ignored.
        /// </summary>
        public void Register(ILoadable loadable, int priority)
        {
            if (!mRegistered.Add(loadable))
            {
                return;
            }
            mQueue.Enqueue(new Entry { loadable = loadable, priority = priority, order = mRegisterCount++ });
            TotalManagers++;

            if (mComplete && !IsLoading)
            {
                StartCoroutine(LoadQueued());
            }
        }

        #region Coroutines
        private IEnumerator LoadAll()
        {
            IsLoading = true;
            // Waits a frame so that the loadables registering from their Start are queued too.
            yield return null;
            List<ILoadable> loaded = new List<ILoadable>();
            yield return LoadQueued(loaded);

            if (KoSingletonManager<KoSerializationManager>.Exists)
            {
                KoSingletonManager<KoSerializationManager>.Get.Load();
            }
            foreach (ILoadable loadable in loaded)
            {
                loadable.IsLoaded = true;
            }
            mComplete = true;
            IsLoading = false;
            KoEvents.DispatchEvent(LOADING_COMPLETE);
        }

        /// <summary>
        /// Loads the queued loadables; those that succeed are put in deferred when given (the
        /// first batch: they count as loaded once the save is applied, so nothing written into
        /// them before that is lost), else marked loaded at once.
        /// </summary>
        private IEnumerator LoadQueued(List<ILoadable> deferred = null)
        {
            bool wasLoading = IsLoading;
            IsLoading = true;
            while (mQueue.Count() > 0)
            {
                ILoadable loadable = mQueue.Dequeue().loadable;

                KoLogger.Log(LOG_CATEGORY, "Loading " + loadable.GetType().Name);
                yield return StartCoroutine(loadable.BeginLoad());
                while (!loadable.GetLoadResponse().loadComplete)
                {
                    yield return null;
                }

                LoadResponse response = loadable.GetLoadResponse();
                if (deferred != null && response.success)
                {
                    deferred.Add(loadable);
                }
                else
                {
                    loadable.IsLoaded = response.success;
                }
                if (response.success)
                {
                    LoadedManagers++;
                }
                else
                {
                    FailedManagers++;
                    KoLogger.LogError(LOG_CATEGORY, loadable.GetType().Name + " failed to load: " + response.message);
                }
            }
            IsLoading = wasLoading;
        }
        #endregion

        private struct Entry : IComparable<Entry>
        {
            public ILoadable loadable;
            public int priority;
            public int order;

            public int CompareTo(Entry other)
            {
                return priority != other.priority ? priority.CompareTo(other.priority) : order.CompareTo(other.order);
            }
        }
    }
}
