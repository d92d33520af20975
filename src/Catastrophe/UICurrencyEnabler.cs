/*
 * Makes a button interactable only while the player's currency covers a cost delivered by a
 * configurable event.
 */
using Quavarel.Managers;
using UnityEngine.UI;

namespace Catastrophe
{
    public class UICurrencyEnabler : Quavarel.KoBaseMonoBehaviour, Quavarel.IEventListener
    {
        public string costEventName;
        public UnityEngine.UI.Button uiButton;
        public CurrencyType currencyType;

        private double cost;

        protected override void Start()
        {
            Quavarel.KoEvents.RegisterEventListener(costEventName, this, EventListener);
        }

        protected override void OnDestroy()
        {
            Quavarel.KoEvents.RemoveListener(this);
        }

        public void EventListener(Quavarel.EventParamsInfo epi)
        {
            // The cost is the event's first parameter, 0 if absent; before any event the cost is
            // 0.
            cost = epi.GetParameter<double>(0, 0);
        }

        public void Update()
        {
            // Checked every frame, so the button follows currency changes without needing another
            // event.
            bool enabled = cost <= KoSingletonManager<PlayerInfo>.Get.GetCurrency(currencyType);
            uiButton.interactable = enabled;
        }
    }
}
