using Catastrophe;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// One quest in the quests tab: its title and state (locked, open, running, done). Clicking it
    /// selects the quest in the tab.
    /// </summary>
    public class EventEntry : MonoBehaviour
    {
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected Text stateLabel;
        [SerializeField] protected GameObject lockedRoot;
        [SerializeField] protected GameObject inProgressRoot;

        private TabQuests mTab;

        public QuestData Event { get; private set; }

        public void Initialize(QuestData data, TabQuests tab)
        {
            Event = data;
            mTab = tab;
            Refresh();
        }

        public void Refresh()
        {
            if (Event == null)
            {
                return;
            }
            QuestData.State state = Event.GetState();
            if (titleLabel)
            {
                titleLabel.text = KoLocalizationManager.Get.Translate(Event.titleLocalizationID);
            }
            if (stateLabel)
            {
                stateLabel.text = KoLocalizationManager.Get.Translate("event_status_" + state.ToString().ToLower());
            }
            if (lockedRoot)
            {
                lockedRoot.SetActive(state == QuestData.State.Locked);
            }
            if (inProgressRoot)
            {
                inProgressRoot.SetActive(state == QuestData.State.InProgress);
            }
        }

        public void OnClick()
        {
            mTab.SelectQuest(Event);
        }

        /// <summary>
        /// The quest button: ends the running quest for the given reason, and starts the given
        /// quest unless it was the one running.
        /// </summary>
        public static void EventClickAction(QuestData data, string endReason)
        {
            QuestInstance current = KoSingletonManager<CatQuestManager>.Get.CurrentQuest;
            bool wasRunning = current && current.Data == data;
            if (current)
            {
                KoSingletonManager<CatQuestManager>.Get.EndQuest(endReason);
            }
            if (!wasRunning && data != null)
            {
                KoSingletonManager<CatQuestManager>.Get.StartQuest(data);
            }
        }
    }
}
