using Quavarel.Managers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Quavarel
{
    /// <summary>
    /// Sits on a clickable UI object; a click sends UI_CLICKED with its analyticName and this
    /// object, which the game's analytics records with where the click happened.
    /// </summary>
    public class AnalyticUINotifier : MonoBehaviour, IPointerClickHandler
    {
        public const string UI_CLICKED = "analyticUIClicked";

        public string analyticName;

        public void OnPointerClick(PointerEventData eventData)
        {
            KoEvents.DispatchEvent(UI_CLICKED, analyticName, gameObject);
        }
    }
}
