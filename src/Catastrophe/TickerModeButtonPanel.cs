/*
 * Switches between two ticker modes by toggling four lists of GameObjects. The SET_TICKER_MODE
 * event selects the mode, and the end of a quest resets it to 0. Until the core tutorial is
 * complete, Start hides the groups and SetMode changes nothing. After that, SetMode shows each
 * group again and turns every object on or off by mode. Only the parent of a list's first element
 * is hidden or shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Quavarel.Utils;

namespace Catastrophe
{
    /// <summary>
    /// The container GameObject is active by default 
    /// Manage whether objects are set active or inactive based on event 
    /// </summary>
    public class TickerModeButtonPanel : Quavarel.KoBaseMonoBehaviour, Quavarel.IEventListener
    {
        public List<GameObject> activeWhenMode0;
        public List<GameObject> inactiveWhenMode0;
        public List<GameObject> activeWhenMode1;
        public List<GameObject> inactiveWhenMode1;

        protected override void Start()
        {
            base.Start();
            // Before the tutorial is done the groups are hidden, and the SetMode call below leaves
            // them that way.
            if (CatDialogueManager.Get.IsCoreTutorialComplete == false)
            {
                TurnOffButtons();
            }
            // Applies the default mode at startup.
            SetMode(0);
            Quavarel.KoEvents.RegisterEventListener("SET_TICKER_MODE", this, SetTickerMode);
            Quavarel.KoEvents.RegisterEventListener("questEnded", this, OnQuestEnded);
        }

        /// <summary>
        /// Hides the parent of each list's first element, taking the whole group out at once; null
        /// or empty lists are skipped.
        /// </summary>
        void TurnOffButtons()
        {
            if ((activeWhenMode0 != null) && (activeWhenMode0.Count > 0))
            {
                activeWhenMode0[0].transform.parent.gameObject.SetActive(false);
            }
            if ((inactiveWhenMode0 != null) && (inactiveWhenMode0.Count > 0))
            {
                inactiveWhenMode0[0].transform.parent.gameObject.SetActive(false);
            }
            if ((activeWhenMode1 != null) && (activeWhenMode1.Count > 0))
            {
                activeWhenMode1[0].transform.parent.gameObject.SetActive(false);
            }
            if ((inactiveWhenMode1 != null) && (inactiveWhenMode1.Count > 0))
            {
                inactiveWhenMode1[0].transform.parent.gameObject.SetActive(false);
            }
        }

        void OnQuestEnded(Quavarel.EventParamsInfo epi)
        {
            SetMode(0);
        }

        void SetTickerMode(Quavarel.EventParamsInfo epi)
        {
            // The mode is the event's first parameter, defaulting to 0.
            int mode = epi.GetParameter<int>(0, 0);
            SetMode(mode);
        }

        void SetMode(int mode)
        {
            // Mode changes are ignored until the core tutorial is complete.
            if (CatDialogueManager.Get.IsCoreTutorialComplete)
            {
                switch (mode)
                {
                    case 0:
                    case 1:
                        if ((activeWhenMode0 != null) && (activeWhenMode0.Count > 0))
                        {
                            // Shows the parent again in case TurnOffButtons hid it.
                            activeWhenMode0[0].transform.parent.gameObject.SetActive(true);
                            // E.g. in mode 1, the activeWhenMode0 and inactiveWhenMode1 objects
                            // turn off, and the inactiveWhenMode0 and activeWhenMode1 objects turn
                            // on.
                            bool active = (mode == 0);
                            for (int i = 0; i < activeWhenMode0.Count; i++)
                            {
                                activeWhenMode0[i].SetActive(active);
                            }
                        }
                        if ((inactiveWhenMode0 != null) && (inactiveWhenMode0.Count > 0))
                        {
                            inactiveWhenMode0[0].transform.parent.gameObject.SetActive(true);
                            bool active = (mode != 0);
                            for (int i = 0; i < inactiveWhenMode0.Count; i++)
                            {
                                inactiveWhenMode0[i].SetActive(active);
                            }
                        }

                        if ((activeWhenMode1 != null) && (activeWhenMode1.Count > 0))
                        {
                            activeWhenMode1[0].transform.parent.gameObject.SetActive(true);
                            bool active = (mode == 1);
                            for (int i = 0; i < activeWhenMode1.Count; i++)
                            {
                                activeWhenMode1[i].SetActive(active);
                            }
                        }
                        if ((inactiveWhenMode1 != null) && (inactiveWhenMode1.Count > 0))
                        {
                            inactiveWhenMode1[0].transform.parent.gameObject.SetActive(true);
                            bool active = (mode != 1);
                            for (int i = 0; i < inactiveWhenMode1.Count; i++)
                            {
                                inactiveWhenMode1[i].SetActive(active);
                            }
                        }
                        break;
                    // Any mode other than 0 or 1 is logged and leaves every object as it was.
                    default:
                        Debug.LogError("Unhandled case " + mode);
                        break;
                }
            }
        }
    }
}
