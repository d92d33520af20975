/*
 * A side-bar button that moves the ticker scroll between none, part and full open by dispatching
 * scroll events. The open and full flags change only when SCREEN_FINISHED_MOVING reports the event
 * that finished, with its name as parameter 0. Click and ExpandClicked therefore act on the last
 * state that completed. The arrow graphic is mirrored through a localScale of -1 to point the
 * other way.
 */
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    public class SideBarButton : KoBaseMonoBehaviour, IEventListener
    {
        // Scroll States
        private bool open = false;      // Is the ticker scroll open or closed
        private bool full = false;      // Is the ticker scroll in FullOpen or PartOpen
        
        public GameObject catButtonArrow;

        #region MonoBehaviours
        protected override void Awake()
        {
            base.Awake();
            KoEvents.RegisterEventListener(MainGame.SCREEN_FINISHED_MOVING, this, OnScreenFinishedMoving);
        }
        #endregion

        #region Ticker scroll functions
        public void Click()
        {
            // When small tickers always show, Click toggles between part and full and never closes
            // completely; otherwise it toggles between closed and part open.
            if (MainGame.CanChangeSideBarState())
            {
                if (KoSingletonManager<GlobalUI>.Get.SmallTickersAlwaysShow)
                {
                    if(full)
                    {
                        KoEvents.DispatchEvent("SCROLL_PART_TICKERS", null);
                    }
                    else
                    {
                        KoEvents.DispatchEvent("SCROLL_FULL_TICKERS", null);
                    }
                }
                else
                {
                    if (open)
                    {
                        KoEvents.DispatchEvent("SCROLL_NO_TICKERS", null);
                    }
                    else
                    {
                        KoEvents.DispatchEvent("SCROLL_PART_TICKERS", null);
                    }
                }
            }
        }

        /// <summary>
        /// Goes to full open unless already fully open, in which case it drops back to part. Unlike
        /// Click, it does not check CanChangeSideBarState.
        /// </summary>
        public void ExpandClicked()
        {
            if (open && full)
            {
                KoEvents.DispatchEvent("SCROLL_PART_TICKERS", null);
            }
            else
            {
                KoEvents.DispatchEvent("SCROLL_FULL_TICKERS", null);
            }
        }

        private void OnScreenFinishedMoving(EventParamsInfo epi)
        {
            string eventType = epi.GetParameter<string>(0, null);
            // The arrow is re-shown for every finished move, including unrecognised event names.
            catButtonArrow.SetActive(true);

            switch(eventType)
            {
                case "SCROLL_NO_TICKERS":
                {
                    open = false;
                    full = false;
                    catButtonArrow.transform.localScale = Vector3.one;
                    break;
                }
                case "SCROLL_PART_TICKERS":
                {
                    open = true;
                    full = false;
                    // In part-open state the arrow points the way the next Click goes: normal when
                    // Click leads to full, mirrored when it leads to closed.
                    if (KoSingletonManager<GlobalUI>.Get.SmallTickersAlwaysShow)
                    {
                        catButtonArrow.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        catButtonArrow.transform.localScale = -Vector3.one;
                    }
                    break;
                }
                case "SCROLL_FULL_TICKERS":
                {
                    open = true;
                    full = true;
                    catButtonArrow.transform.localScale = -Vector3.one;
                    break;
                }
                default:
                {
                    Debug.LogErrorFormat("Unhandled case '{0}'", eventType);
                    break;
                }
            }
        }
        #endregion
    }
}
