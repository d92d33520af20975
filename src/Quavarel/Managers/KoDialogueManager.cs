/*
 * Triggered dialogues wait in a queue, and Update advances at most one step per frame. It either
 * shows the running dialogue's next line once the previous popup is gone, or starts the first
 * queued dialogue whose required dialogues are completed. Finishing a dialogue records it in the
 * volatile completions first, then saves, then dispatches the completed event. Save merges those
 * completions into completedDialogueHashes before writing them, and Load joins the local and cloud
 * lists into that same list.
 */
using System.Collections.Generic;
using Quavarel.UI;

namespace Quavarel.Managers
{
    /// <summary>
    /// Runs scripted dialogues. A triggered dialogue waits until the game allows spawning and the
    /// dialogues it requires are completed, then shows its lines one popup at a time; when the
    /// last one closes it is completed and the game saved. Completions of this session are kept apart (volatile)
    /// until they are merged into the saved list by CheckForCompletedDialogues.
    /// </summary>
    [AutoImport(typeof(KoSerializationManager))]
    public abstract class KoDialogueManager : KoSingletonManager<KoDialogueManager>, ISavableSystem
    {
        public const string LOG_CATEGORY = "Dialogue";
        public const string DIALOGUE_STARTED = "dialogueEntityStarted";
        public const string DIALOGUE_COMPLETED = "dialogueCompletedAndSaved";
        const string SAVE_KEY_COMPLETED = "KoDialogueManager:completedDialogues";
        const string SAVE_KEY_LAST_COMPLETED = "KoDialogueManager:lastCompletedDialogue";

        /// <summary>
        /// Keyed by HashedString.StringToUInt of the dialogue id. It stays null until
        /// LoadDialogueData fills it, and until then GetDialogueData finds nothing.
        /// </summary>
        protected Dictionary<uint, KoDialogueData> dialogueData;
        protected List<HashedString> completedDialogueHashes = new List<HashedString>();
        protected HashedString lastCompletedDialogueHash = new HashedString();
        /// <summary>
        /// IsDialogueCompleted reads this as well as the saved list, so a dialogue finished this
        /// session counts as completed before any merge.
        /// </summary>
        protected Dictionary<HashedString, KoDialogueData> volatileCompletedDialogues = new Dictionary<HashedString, KoDialogueData>();
        protected HashedString volatileLastCompletedDialogueHash = new HashedString();

        private readonly List<KoDialogueData> mQueue = new List<KoDialogueData>();
        private KoDialogueData mActive;
        private UIHandle mActiveHandle;
        /// <summary>
        /// Index of the next line to show, not of the one on screen, because ShowNextLine
        /// post-increments it.
        /// </summary>
        private int mActiveLine;

        public abstract IUIManager Manager { get; }
        public abstract ILocalizer LocalizationManager { get; }
        public abstract ICloudSource CloudSource { get; }

        /// <summary>
        /// Whether the game is in a state where a dialogue popup may appear.
        /// </summary>
        public abstract bool CanSpawnEntities { get; }

        public abstract Dictionary<string, string> GetReplacementDictionary(KoDialogueData dialogueData);

        protected abstract void LoadDialogueData();

        public bool IsDialogueRunning
        {
            get { return mActive != null; }
        }

        protected override void Start()
        {
            base.Start();
            LoadDialogueData();
        }

        public virtual void Update()
        {
            if (mActive != null)
            {
                // A null handle (none spawned) or a dead one (popup closed) moves on, so each line
                // waits for the previous popup to close.
                if (mActiveHandle == null || !mActiveHandle.isAlive)
                {
                    ShowNextLine();
                }
            }
            else if (mQueue.Count > 0 && CanSpawnEntities && Manager != null)
            {
                // The first queued dialogue in trigger order whose requirements hold; a blocked
                // dialogue does not hold back later ones.
                KoDialogueData next = mQueue.Find(AreRequirementsMet);
                if (next != null)
                {
                    mQueue.Remove(next);
                    mActive = next;
                    mActiveLine = 0;
                    mActiveHandle = null;
                    KoEvents.DispatchEvent(DIALOGUE_STARTED, next.id);
                    ShowNextLine();
                }
            }
        }

        /// <summary>
        /// Queues the dialogue unless it is unknown, completed, queued or running.
        /// </summary>
        public void TriggerDialogue(string id)
        {
            KoDialogueData data = GetDialogueData(id);
            if (data == null)
            {
                KoLogger.LogWarning(LOG_CATEGORY, string.Format("[KoDialogueManager] TriggerDialogue: Unknown dialogue \"{0}\"", id));
            }
            else if (!IsDialogueCompleted(id) && mActive != data && !mQueue.Contains(data))
            {
                mQueue.Add(data);
            }
        }

        public KoDialogueData GetActiveDialogueData()
        {
            return mActive;
        }

        public bool IsDialogueCompleted(string id)
        {
            HashedString hash = id;
            // A null id is not guarded here, unlike GetDialogueData.
            return completedDialogueHashes.Contains(hash) || volatileCompletedDialogues.ContainsKey(hash);
        }

        /// <summary>
        /// Completes every known dialogue at once and drops the queued and running ones.
        /// </summary>
        public void MarkAllDialoguesAsComplete()
        {
            mQueue.Clear();
            // Only a live popup is despawned; a closed one needs nothing.
            if (mActiveHandle != null && mActiveHandle.isAlive)
            {
                Manager.DespawnHandle(mActiveHandle);
            }
            mActive = null;
            mActiveHandle = null;

            if (dialogueData != null)
            {
                foreach (KoDialogueData data in dialogueData.Values)
                {
                    // Unlike ShowNextLine, this neither saves nor dispatches DIALOGUE_COMPLETED.
                    // The last-completed hash ends as whichever entry the dictionary enumerates
                    // last.
                    Complete(data);
                }
            }
            CheckForCompletedDialogues();
        }

        /// <summary>
        /// Merges this session's completions into the saved list.
        /// </summary>
        public void CheckForCompletedDialogues()
        {
            foreach (KeyValuePair<HashedString, KoDialogueData> pair in volatileCompletedDialogues)
            {
                // The linear Contains keeps the saved list free of duplicates.
                if (!completedDialogueHashes.Contains(pair.Key))
                {
                    completedDialogueHashes.Add(pair.Key);
                }
            }
            // A null string means nothing has been completed yet, so the saved last-completed hash
            // is kept.
            if (volatileLastCompletedDialogueHash.AsString != null)
            {
                lastCompletedDialogueHash = volatileLastCompletedDialogueHash;
            }
            volatileCompletedDialogues.Clear();
        }

        public virtual void Save(KoSavingContext context)
        {
            // Merging first makes this session's completions part of what is written.
            CheckForCompletedDialogues();
            List<string> completed = completedDialogueHashes.ConvertAll(hash => hash.AsString);
            context.SaveObject(SAVE_KEY_COMPLETED, completed);
            context.SaveString(SAVE_KEY_LAST_COMPLETED, lastCompletedDialogueHash.AsString);

            if (CloudSource != null)
            {
                // The cloud gets the same JSON text that was just written to the local save, under
                // the same key.
                CloudSource.PushSaveAtPath(SAVE_KEY_COMPLETED, context.data[SAVE_KEY_COMPLETED]);
            }
        }

        public virtual void Load(KoLoadingContext context)
        {
            List<string> completed = context.LoadObject(SAVE_KEY_COMPLETED, new List<string>());
            if (CloudSource != null)
            {
                string cloud;
                if (CloudSource.GetSaveData().TryGetValue(SAVE_KEY_COMPLETED, out cloud) && !string.IsNullOrEmpty(cloud))
                {
                    // The local and cloud lists are joined; the loop below removes repeats. For
                    // example, local [a, b] and cloud [b, c] give a, b, b, c, which the loop turns
                    // into a, b, c.
                    completed.AddRange(Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(cloud));
                }
            }
            completedDialogueHashes = new List<HashedString>();
            foreach (string id in completed)
            {
                if (!completedDialogueHashes.Contains(id))
                {
                    completedDialogueHashes.Add(id);
                }
            }
            // The last-completed dialogue comes from the local save only, never from the cloud.
            lastCompletedDialogueHash = new HashedString(context.LoadString(SAVE_KEY_LAST_COMPLETED, null));
        }

        protected KoDialogueData GetDialogueData(string id)
        {
            KoDialogueData data = null;
            if (dialogueData != null && id != null)
            {
                dialogueData.TryGetValue(HashedString.StringToUInt(id), out data);
            }
            return data;
        }

        bool AreRequirementsMet(KoDialogueData data)
        {
            // A null requirement list means there are no requirements, and TrueForAll on an empty
            // list is true as well.
            return data.requiredDialogues == null || data.requiredDialogues.TrueForAll(IsDialogueCompleted);
        }

        /// <summary>
        /// Shows the active dialogue's next line, or completes it after the last.
        /// </summary>
        void ShowNextLine()
        {
            if (mActive.lineIDs != null && mActiveLine < mActive.lineIDs.Count)
            {
                Dictionary<string, string> replacements = GetReplacementDictionary(mActive);
                string title = LocalizationManager.Translate(mActive.titleID, replacements);
                string line = LocalizationManager.Translate(mActive.lineIDs[mActiveLine++], replacements);
                mActiveHandle = Manager.Spawn(mActive.prototypeID, title, line);
            }
            else
            {
                KoDialogueData finished = mActive;
                // Clearing the active state before Complete and Save makes IsDialogueRunning false
                // during the save. Complete must come before Save so that Save's merge includes
                // this dialogue.
                mActive = null;
                mActiveHandle = null;
                Complete(finished);
                KoSingletonManager<KoSerializationManager>.Get.Save();
                KoEvents.DispatchEvent(DIALOGUE_COMPLETED, finished.id);
            }
        }

        void Complete(KoDialogueData data)
        {
            HashedString hash = data.id;
            // Writing by key means a dialogue completed twice keeps a single entry.
            volatileCompletedDialogues[hash] = data;
            volatileLastCompletedDialogueHash = hash;
        }
    }
}
