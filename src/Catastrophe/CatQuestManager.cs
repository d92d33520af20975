/*
 * Loads the event and challenge definitions into one read-only list, then starts, watches and ends
 * the single quest instance held on PlayerInfo. Starting a quest can first ask the player to eject
 * cats over the quest's limit. It then stores the pre-quest location and progress on the instance,
 * moves the player to the quest's start location and dispatches the start event. Location moves,
 * cat kills and a five-second heartbeat all call RefreshQuestState, which ends the quest once it
 * has expired, failed or been completed. The questInProgress flag latches so the delayed ending
 * with its result popup starts at most once, and StartQuestCoroutine sets it again.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// Runs quests (events and challenges).
    /// </summary>
    public class CatQuestManager : KoLoadableManager<CatQuestManager>, ILoadable, IEventListener
    {
        /// <summary>
        /// Event names dispatched at quest start and end; the reason constants below travel as the
        /// end event's third argument and decide how the reported count is computed in
        /// EndQuest(string).
        /// </summary>
        public const string QUEST_STARTED = "questStarted";
        public const string QUEST_ENDED = "questEnded";
        public const string QUEST_END_REASON_FORFEITED = "forfeited";
        public const string QUEST_END_REASON_QUEST_COMPLETED = "quest_completed";
        public const string QUEST_END_REASON_ROUND_COMPLETED = "round_completed";

        /// <summary>
        /// Resource paths loaded as JSON lists of QuestData; events come first in the combined
        /// list, then challenges.
        /// </summary>
        public const string EVENTS_ASSET_PATH = "StaticData/Events";
        public const string CHALLENGES_ASSET_PATH = "StaticData/Challenges";
        protected const string EVENT_PROD_TITLE_ID = "Events";
        protected const string EVENT_PROD_MINIMUM_VERSION_ID = "EventsMinimumVersion";

        // Fields

        private LoadResponse loadResponse;

        /// <summary>
        /// Latch for the delayed ending: EndQuest(bool, bool, string) starts WaitForEndQuest only
        /// while this is true and clears it at once, StartQuestCoroutine sets it again, and
        /// RefreshQuestState also requires it before paying completion rewards.
        /// </summary>
        bool questInProgress = true;

        // Properties 

        public IList<QuestData> Quests
        {
            get;
            protected set;
        }

        /// <summary>
        /// Has no field of its own and reads straight through to PlayerInfo, so setting
        /// currentQuestInstance there to null is what ends the quest for every check in this class.
        /// </summary>
        public QuestInstance CurrentQuest
        {
            get
            {
                return KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
            }
        }

        // Overrides

        public override int LoadPrority { get { return 2; } }

        // Methods

        public IEnumerator BeginLoad()
        {
            // 128 is only the initial capacity; the list grows if the two files hold more entries.
            List<QuestData> combinedQuests = new List<QuestData>(128);
            combinedQuests.AddRange(KoAssetLoader.LoadJSONList<QuestData>(EVENTS_ASSET_PATH));
            combinedQuests.AddRange(KoAssetLoader.LoadJSONList<QuestData>(CHALLENGES_ASSET_PATH));
            // Quests are the combined list of events and challenges.
            Quests = combinedQuests.AsReadOnly();

            if (Quests != null)
            {
                for (int i = 0; i < Quests.Count; ++i)
                {
                    var quest = Quests[i];
                    // Each quest's wave and enemy overlays are registered with CharacterManager
                    // once, at load.
                    CharacterManager.Get.AddOverlayData(quest.waveOverlays);
                    CharacterManager.Get.AddOverlayData(quest.enemyOverlays);

                    // An empty or unparseable preview colour falls back to black; an empty string
                    // skips the parse entirely, while a failed parse has its output overwritten
                    // here.
                    if (string.IsNullOrEmpty(Quests[i].previewTextColorString) || !ColorUtility.TryParseHtmlString(Quests[i].previewTextColorString, out Quests[i].previewTextColor))
                    {
                        Quests[i].previewTextColor = Color.black;
                    }
                }
            }

            KoLogger.Log(string.Format("[CatQuestManager] Finished loading with {0} events", Quests != null ? Quests.Count : 0));

            // Fires on every move, including the one StartQuestCoroutine dispatches right after
            // placing the player at the quest's start location.
            KoEvents.RegisterEventListener("LocationMoved", this, m =>
            {
                // The reached location's rewards for this round, each once as its repeatability
                // allows (a repeatable one on every visit).
                if (CurrentQuest)
                {
                    foreach (LocationData.LocationReward reward in KoSingletonManager<LocationManager>.Get.Location.rewards)
                    {
                        // Short-circuit order matters: Award runs only for rewards not yet
                        // claimed, and an ID is recorded only when Award returns true, so a failed
                        // award is tried again on the next visit. OneTimePerQuest IDs go to
                        // claimedLocationRewards, which carries over between rounds; other
                        // non-repeatable types go to the per-playthrough list, which is recreated
                        // at each start and cleared after a successful round.
                        if (!reward.HasBeenAwardedAlready(CurrentQuest) && CatRewardManager.Get.Award(reward) && reward.Repeatability != LocationData.LocationReward.RepeatType.Repeatable)
                        {
                            (reward.Repeatability == LocationData.LocationReward.RepeatType.OneTimePerQuest ? CurrentQuest.claimedLocationRewards : CurrentQuest.claimedLocationRewardsThisPlaythrough).Add(reward.ID);
                        }
                    }
                }
                RefreshQuestState();
            });

            KoEvents.RegisterEventListener("catKilled", this, m =>
            {
                RefreshQuestState();
            });

            // The heartbeat lets time limits and time windows end a quest even when no location or
            // kill event arrives.
            StartCoroutine(Heartbeat());

            // Everything above runs before the first yield, so loading reports success in the same
            // step it starts.
            SetLoadResponse(true);
            yield break;
        }

        public virtual void ResetData()
        {

            // After a reset GetQuestData finds nothing and returns null for every ID until
            // BeginLoad runs again.
            Quests = null;
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            // With the default arguments a call reports a successful load with an empty message.
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        protected IEnumerator Heartbeat()
        {
            // Waits until the main game exists, then refreshes every five seconds for as long as
            // this component runs.
            yield return new WaitUntil(() => { return KoSingletonManager<MainGameBehaviour>.Exists; });

            while (true)
            {
                yield return new WaitForSeconds(5);

                RefreshQuestState();
            }
        }

        /// <summary>
        /// If a quest has been completed at least once.
        /// </summary>
        /// <param name="questID"></param>
        /// <returns></returns>
        public bool HasCompletedQuest(string questID)
        {
            // An unknown ID yields null QuestData, which is passed unchanged to GetQuestInstance.
            QuestData questData = GetQuestData(questID);
            QuestInstance questInstance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(questData);
            // No instance means the quest was never started, so it counts as never completed.
            if (questInstance == null)
                return false;

            return questInstance.timesCompleted > 0;
        }

        public QuestData GetQuestData(string id)
        {
            // Linear search that returns the first quest with a matching id, or null when nothing
            // matches or Quests has been reset.
            QuestData result = null;

            if (Quests != null)
            {
                for (int i = 0; i < Quests.Count; ++i)
                {
                    if (Quests[i].id == id)
                    {
                        result = Quests[i];
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the given event
        /// </summary>
        /// <param name="questData">The questData to start</param>
        public void StartQuest(QuestData questData)
        {
            // Starting is a coroutine because it may wait on an eject popup and a five-second
            // ticker delay, so the caller gets control back before the quest is actually running.
            StartCoroutine(StartQuestCoroutine(questData));
        }

        private IEnumerator StartQuestCoroutine(QuestData questData)
        {
            bool shouldStartQuest = true;
            // Only quests that keep the game state ask about ejecting cats; a quest that resets
            // state ejects every cat itself further down.
            if (questData.doesResetGameStateOnStart == false)
            {
                yield return StartCoroutine(EjectCatCoroutine(questData, (result) =>
                {
                    // The &= keeps the start blocked whenever the callback reports false.
                    shouldStartQuest &= result;
                }));
            }

            if (shouldStartQuest)
            {
                QuestInstance questInstance = null;

                // Only one quest can run at a time; a second start while one is active only logs
                // an error.
                if (CurrentQuest == null)
                {

                    BackgroundSwitcher.SetTimeToEvent();
                    RewardCage.Dismiss();

                    // Reuses the player's instance for this quest, so timesCompleted and
                    // claimedLocationRewards carry over between rounds while the fields set below
                    // are reset each round.
                    questInstance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(questData);

                    // The values saved here are what both EndQuest overloads restore when the
                    // quest ends.
                    questInstance.startTime = System.DateTime.Now;
                    questInstance.locationBeforeEvent = KoSingletonManager<PlayerInfo>.Get.location;
                    questInstance.highestLocationReachedBeforeEvent = KoSingletonManager<LocationManager>.Get.HighestLocationReachedThisPrestige;
                    questInstance.requiresUserAdvanceAtLocationBeforeEvent = KoSingletonManager<PlayerInfo>.Get.requireUserAdvanceAtLevel;
                    questInstance.claimedLocationRewardsThisPlaythrough = new List<HashedString>();

                    // currentQuestInstance must be set before the next lines, because CurrentQuest
                    // reads it to find the start location.
                    KoSingletonManager<PlayerInfo>.Get.currentQuestInstance = questInstance;
                    KoSingletonManager<PlayerInfo>.Get.lastQuestInstance = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
                    KoSingletonManager<PlayerInfo>.Get.location = CurrentQuest.Data.startLocation;
                    KoSingletonManager<PlayerInfo>.Get.requireUserAdvanceAtLevel = 0;

                    // MAX_LOCATION_VISITED restarts at 0 inside the quest; the pre-quest highest
                    // location stored above is written back on end.
                    KoSingletonManager<KoStatManager>.Get.SetStatValue(PrestigeManager.STAT_SESSION_PRESTIGE, "MAX_LOCATION_VISITED", 0);


                    questInProgress = true;


                    // Board setup, the start event and the save run only when MainGameBehaviour
                    // exists; the starting gold below applies either way.
                    if (KoSingletonManager<MainGameBehaviour>.Exists)
                    {
                        KoSingletonManager<MainGameBehaviour>.Get.mMainGame.ApplySlotOverrides(questData.slotOverrides);
                        BackgroundSwitcher.InitializeSwitcher();

                        // Runs the LocationMoved listener above, which awards the start location's
                        // rewards and refreshes the quest state.
                        KoEvents.DispatchEvent("LocationMoved", KoSingletonManager<LocationManager>.Get.LocationNumber);

                        if (questData.doesResetGameStateOnStart)
                        {

                            KoSingletonManager<MainGameBehaviour>.Get.mMainGame.UnpurchaseAllSlots();
                            KoSingletonManager<MainGameBehaviour>.Get.mMainGame.EjectAllCats(false);
                            KoSingletonManager<GlobalUI>.Get.ScrollTickersToTop();

                            // Soft currency drops to 0 here, and startingGold below can then
                            // overwrite it.
                            KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.Soft, 0);
                        }
                        else
                        {
                            // Otherwise the existing cats are trimmed to the quest's limit and
                            // their levels clamped into its min/max range.
                            KoSingletonManager<MainGameBehaviour>.Get.mMainGame.QuestLimitEject(questData);
                            KoSingletonManager<MainGameBehaviour>.Get.mMainGame.ClampCatLevels(questData.minCatLevel, questData.maxCatLevel);
                        }


                        CatInventoryManager.Get.ReconstructBuffsAndAbilities();
                        // The round number is one past the completed rounds: a quest completed
                        // twice starts round 3.
                        var currRound = CurrentQuest.timesCompleted + 1;
                        KoEvents.DispatchEvent(QUEST_STARTED, questData.id, currRound);

                        KoSingletonManager<KoSerializationManager>.Get.Save();
                        KoSingletonManager<GlobalUI>.Get.ScrollTickersToTop();
                    }

                    if (CurrentQuest.Data.startingGold.HasValue)
                    {
                        KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.Soft,CurrentQuest.Data.startingGold.Value);
                    }

                    // When the small tickers are not always shown, they are scrolled five seconds
                    // after the start.
                    if (KoSingletonManager<GlobalUI>.Get && KoSingletonManager<GlobalUI>.Get.SmallTickersAlwaysShow == false)
                    {
                        yield return new WaitForSeconds(5);
                        KoEvents.DispatchEvent("SCROLL_PART_TICKERS", null);
                    }
                }
                else
                {
                    KoLogger.LogError("[CatQuestManager] StartEvent: There is already an event in progress");
                }
            }
        }

        /// <summary>
        /// Shows a yes/no popup when the board cannot take more cats under the quest's limits, and
        /// reports through the callback whether the start may go ahead.
        /// </summary>
        private IEnumerator EjectCatCoroutine(QuestData questData, System.Action<bool> callback)
        {
            UITHandle<PopupSimpleYesNo> EjectHandle = null;
            Dictionary<string, double> mScalerTable = new Dictionary<string, double>();
            // When the quest overrides the slot limit, that value fills "limit" in the localized
            // description.
            if (questData.worldOverride.slotLimit.HasValue)
            {
                mScalerTable["limit"] = questData.worldOverride.slotLimit.Value;
            }
            string title = CatLocalizationManager.Get.Translate("cat_limit_eject_title");
            string desc = CatLocalizationManager.Get.Translate("cat_limit_eject_desc", null, mScalerTable);
            string buttonText = CatLocalizationManager.Get.Translate("ui_eject");
            // Without MainGameBehaviour the board counts as under the limit, so no popup appears.
            bool notAtLimit = true;
            if (KoSingletonManager<MainGameBehaviour>.Exists)
            {
                notAtLimit = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CanAddMoreCats(questData);
            }

            if (!notAtLimit)
            {
                var EjectPrototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
                EjectHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(EjectPrototype, title, desc, buttonText);

                // Waits one frame at a time until the popup closes.
                while (EjectHandle.isAlive)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // Reports true when no popup was needed, otherwise the popup's first return value; at
            // the limit with the player choosing No, the quest does not start.
            if (callback != null)
                callback(notAtLimit || (EjectHandle != null && EjectHandle.Entity.GetReturnValue<bool>(0)));

            KoSingletonManager<GlobalUI>.Get.ScrollTickersToTop();
        }

        /// <summary>
        /// Strictly ends the current event.
        /// </summary>
        public void EndQuest(string reason)
        {
            // Immediate ending without a result popup: restores the pre-quest location, advance
            // requirement and highest-location stat, reports the end, then clears the quest.
            if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null)
            {
                KoSingletonManager<MainGameBehaviour>.Get.mMainGame.EjectAllCats(false);

                BackgroundSwitcher.SetTimeToEvent();
                KoSingletonManager<PlayerInfo>.Get.location = CurrentQuest.locationBeforeEvent;
                KoSingletonManager<PlayerInfo>.Get.requireUserAdvanceAtLevel = CurrentQuest.requiresUserAdvanceAtLocationBeforeEvent;
                KoSingletonManager<KoStatManager>.Get.SetStatValue(PrestigeManager.STAT_SESSION_PRESTIGE, "MAX_LOCATION_VISITED", CurrentQuest.highestLocationReachedBeforeEvent);

                // The reported count is timesCompleted, plus one for a forfeit: forfeiting after 2
                // completed rounds reports 3, while the completion reasons report 2. An unknown
                // reason is logged and reported with the unchanged count.
                var endCount = CurrentQuest.timesCompleted;
                switch (reason)
                {
                    case QUEST_END_REASON_FORFEITED:
                        endCount += 1;
                        break;
                    case QUEST_END_REASON_QUEST_COMPLETED:
                    case QUEST_END_REASON_ROUND_COMPLETED:
                        break;
                    default:
                        Logger.Error("unknown case " + reason);
                        break;
                }
                // Dispatched while CurrentQuest is still set, because its Data id is read here;
                // the instance is cleared just after.
                KoEvents.DispatchEvent(QUEST_ENDED, CurrentQuest.Data.id, endCount, reason);

                KoSingletonManager<PlayerInfo>.Get.currentQuestInstance = null;


                BackgroundSwitcher.InitializeSwitcher(true);
                CatInventoryManager.Get.ReconstructBuffsAndAbilities();
                KoSingletonManager<KoSerializationManager>.Get.Save();
            }
            else
            {
                KoLogger.LogError("[CatQuestManager] EndEvent: There is no event to end");
            }
        }

        /// <summary>
        /// Ends the current event,
        /// </summary>
        /// <param name="result">Whether the quest ended in success or failure</param>
        /// <param name="expire">Whether the quest expired</param>
        public void EndQuest(bool result, bool expire, string reason)
        {
            // Cats are ejected on every call that has a current quest, but the delayed ending
            // starts only while questInProgress is still set.
            if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null)
            {
                KoSingletonManager<MainGameBehaviour>.Get.mMainGame.EjectAllCats(false);
                if (questInProgress == true)
                {
                    questInProgress = false;
                    StartCoroutine(WaitForEndQuest(result, expire, reason));
                }
            }
            else
            {
                KoLogger.LogError("[CatQuestManager] EndEvent: There is no event to end");
            }

        }

        private IEnumerator WaitForEndQuest(bool result, bool expire, string reason)
        {
            if (CurrentQuest == null || CurrentQuest.Data == null)
            {
                print("im broke yo");
            }
            // Data and instance are held in locals before currentQuestInstance is cleared, since
            // everything after the yields uses them.
            QuestData data = CurrentQuest.Data;
            QuestInstance instance = CurrentQuest;
            KoSingletonManager<PlayerInfo>.Get.location = instance.locationBeforeEvent;
            KoSingletonManager<PlayerInfo>.Get.requireUserAdvanceAtLevel = instance.requiresUserAdvanceAtLocationBeforeEvent;
            KoSingletonManager<KoStatManager>.Get.SetStatValue(PrestigeManager.STAT_SESSION_PRESTIGE, "MAX_LOCATION_VISITED", CurrentQuest.highestLocationReachedBeforeEvent);

            // Read before any popup; for a completion RefreshQuestState has already incremented
            // it, so finishing the first round reports 1.
            var timesCompleted = instance.timesCompleted;

            if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance)
                KoSingletonManager<PlayerInfo>.Get.lastQuestInstance = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
            // Cleared before the first yield, so refreshes during the wait below no longer see
            // this quest.
            KoSingletonManager<PlayerInfo>.Get.currentQuestInstance = null;

            // The result is shown only once the combat screen is in focus, plus two more seconds.
            yield return new WaitUntil(() =>
            {
                return KoSingletonManager<GlobalUI>.Get.IsCombatScreenInFocus;
            });
            yield return new WaitForSeconds(2f);

            BackgroundSwitcher switcher = FindObjectOfType<BackgroundSwitcher>();
            var currentBG = switcher.image.sprite;
            bool toStore = false;
            bool toWaiting = true;
            UIHandle handle = null;

            // Tutorials skip the result popup and go to waiting; other quests show the popup with
            // the result, expiry flag, current background and data, polled each fixed update until
            // it closes.
            if (data != null && data.eventType != QuestData.QuestType.Tutorial)
            {
                toWaiting = false;
                var ResultPrototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_event_result");
                handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(ResultPrototype, result, expire, currentBG, data);
                while (handle.isAlive)
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            if (data != null)
            {
                KoEvents.DispatchEvent(QUEST_ENDED, data.id, timesCompleted, reason);
            }
            else
            {
                Debug.LogError("QuestData is null");
            }

            // A successful round clears the per-playthrough reward IDs, so those location rewards
            // can be claimed again in the next round.
            if (result)
            {
                instance.claimedLocationRewardsThisPlaythrough.Clear();
            }
            // The popup's first return value picks the follow-up: after success, true sends the
            // player to the store; after failure, false restarts the same quest at once.
            if (handle != null && (handle.entity as UIPopupBase).ReturnValueCount != 0)
            {
                if (result)
                {
                    if ((handle.entity as UIPopupBase).GetReturnValue<bool>(0) == true)
                    {
                        toStore = true;
                    }
                }
                else
                {
                    if ((handle.entity as UIPopupBase).GetReturnValue<bool>(0) == false)
                    {
                        KoSingletonManager<PlayerInfo>.Get.currentQuestInstance = null;
                        toWaiting = true;
                        // StartQuest runs its own coroutine, which sets questInProgress back to
                        // true.
                        StartQuest(data);
                    }
                }
            }

            // The first argument is true for a failed ending.
            BackgroundSwitcher.InitializeSwitcher(!result, toStore, toWaiting);
            CatInventoryManager.Get.ReconstructBuffsAndAbilities();
            KoSingletonManager<KoSerializationManager>.Get.Save();

            yield return new WaitForEndOfFrame();

            // Waits for the background switch to finish before unloading unused assets; a tutorial
            // ending then triggers its follow-up dialogue.
            while (switcher.IsSwitching == true)
            {
                yield return null;
            }

            Resources.UnloadUnusedAssets();

            if (data != null && data.eventType == QuestData.QuestType.Tutorial)
            {
                CatDialogueManager.Get.TriggerDialogue("dialogue_quest_001");
            }

        }

        /// <summary>
        /// Ends the current event if it has expired, failed or been completed.
        /// </summary>
        public void RefreshQuestState()
        {
            // Checks in priority order (expired, failed, completed), so each call ends the quest
            // by at most one path; completion also requires questInProgress.
            if (CurrentQuest != null && KoSingletonManager<MainGameBehaviour>.Exists)
            {
                // Expired QuestInstance?
                if (IsCurrentQuestExpiredOrCorrupt())
                {
                    KoLogger.Log("[CatQuestManager] RefreshEventState: The current event has expired and is now ending");
                    EndQuest(false, true, "expired");
                }

                // Failed QuestInstance?
                else if (CurrentQuest.IsEventFailed())
                {
                    KoLogger.Log("[CatQuestManager] RefreshEventState: The current event failed and is now ending");
                    EndQuest(false, false, "failed");
                }

                // Completed QuestInstance?
                else if (CurrentQuest.IsEventComplete() && questInProgress)
                {
                    KoLogger.Log("[CatQuestManager] RefreshEventState: The current event been completed and is now ending");
                    // Two passes over GetRewards: every reward is reported to analytics first,
                    // then every reward is awarded.
                    CurrentQuest.GetRewards().ForEach(rewardInfo =>
                    {
                        AnalyticsManager.QuestRewards(rewardInfo.reward);
                    });

                    CurrentQuest.GetRewards().ForEach(rewardInfo =>
                    {
                        CatRewardManager.Get.Award(rewardInfo.reward);
                    });

                    // Incremented before the end reason is chosen and before WaitForEndQuest reads
                    // the count.
                    CurrentQuest.timesCompleted++;
                    // If the lifetime ROUNDS_COMPLETED stat does not exist yet, the increment is
                    // the round count from all quests instead of 1; with no stat and 4 counted
                    // rounds, it goes up by 4.
                    var roundsCompleteIncr = 1.0;
                    var hasStat = KoSingletonManager<KoStatManager>.Get.HasStat("lifetime", "ROUNDS_COMPLETED");
                    if (!hasStat)
                    {
                        roundsCompleteIncr = KoSingletonManager<PlayerInfo>.Get.CountRoundsCompletedInAllQuests();
                    }

                    KoSingletonManager<KoStatManager>.Get.IncrementStat("ROUNDS_COMPLETED", roundsCompleteIncr);

                    // Below the completion limit this is a finished round, otherwise the whole
                    // quest; with a limit of 3, rounds 1 and 2 give round_completed and round 3
                    // gives quest_completed.
                    string endReason = CurrentQuest.timesCompleted < CurrentQuest.Data.FindCompletionLimit() ? QUEST_END_REASON_ROUND_COMPLETED : QUEST_END_REASON_QUEST_COMPLETED;
                    EndQuest(true, false, endReason);
                }
            }

            KoDebugger.SetLabel("Current Quest", CurrentQuest ? CurrentQuest.Data.id : "none");
        }

        public void ResetQuestProgress(IList<QuestData> data)
        {
            // Sets timesCompleted to 0 on each given quest's instance; other instance state, such
            // as claimed rewards, stays as it is.
            QuestInstance instance = null;
            for (int i = 0; i < data.Count; i++)
            {
                instance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(data[i]);
                instance.timesCompleted = 0;
            }
        }

        /// <summary>
        /// Checks whether the current event has expired or is corrupt.
        /// </summary>
        /// <returns>Whether the event has expired</returns>
        public bool IsCurrentQuestExpiredOrCorrupt()
        {
            // Missing Data counts as expired. Otherwise the time limit, measured from startTime on
            // the local clock, and the time window, checked against MainGame.GameNow, are both
            // tested, and either one alone is enough.
            bool expired = false;

            if (CurrentQuest != null)
            {

                if (CurrentQuest.Data == null)
                {
                    expired = true;
                }
                else
                {
                    if (CurrentQuest.Data.timeLimit.HasValue)
                    {
                        TimeSpan elapsedTime = System.DateTime.Now - CurrentQuest.startTime;
                        // The boundary is included: a one-hour limit expires as soon as exactly
                        // one hour has passed.
                        if (elapsedTime >= CurrentQuest.Data.timeLimit.Value)
                        {
                            KoLogger.Log("[CatQuestManager] The player has reached the time limit for their event, ending");
                            expired = true;
                        }
                    }

                    if (CurrentQuest.Data.timeWindow != null && !CurrentQuest.Data.timeWindow.IsActive(MainGame.GameNow))
                    {
                        KoLogger.Log("[CatQuestManager] The time window for the event is not active, ending");
                        expired = true;
                    }
                }
            }

            return expired;
        }
    }
}
