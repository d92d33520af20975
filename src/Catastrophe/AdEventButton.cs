using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A button that plays a rewarded ad and, once it is watched to the end, sends its event
    /// (the summon screen's reroll button sends "RerollResult").
    /// </summary>
    public class AdEventButton : MonoBehaviour
    {
        [SerializeField] protected string eventName;

        public void OnClick()
        {
            CatAds.Get.ShowAd(success =>
            {
                if (success)
                {
                    KoEvents.DispatchEvent(eventName);
                }
            }, eventName);
        }
    }
}
