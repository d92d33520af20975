/*
 * An action type whose progress is the number of seconds since the listener started, measured on
 * the time tracker's adjusted clock. A coroutine hosted on the time tracker re-checks the state
 * and fires the update callback once a second until the listener completes or is disposed. Dispose
 * stops that coroutine.
 */
using System;
using System.Collections;

using UnityEngine;

namespace Quavarel.Utils.ActionTypes
{
    [AutoImport(typeof(KoActionListener))]
    public sealed class KoTimeActionType : KoActionTypeBase
    {
        public override int ActionType { get { return (int)KoActionListener.BaseActionListenerTypes.Time; } }

        Coroutine heartbeat;

        public override void Initialize(KoActionListener actionListener, double initialValue, Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            base.Initialize(actionListener, initialValue, changeSatisfactionState, goalUpdatedFunc);

            heartbeat = Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.StartCoroutine(TimeHeartbeat());
        }

        public override double GetProgressedValue()
        {
            return (Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.AdjustedTime - ActionListener.TimeStarted).TotalSeconds;
        }

        public override void Dispose()
        {
            if (Managers.KoSingletonManager<KoContinuousTimeTracker>.Exists)
            {
                Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.StopCoroutine(heartbeat);
            }

            base.Dispose();
        }

        IEnumerator TimeHeartbeat()
        {
            WaitForSeconds waitSeconds = new WaitForSeconds(1);

            // Dispose sets ActionListener to null, which also ends this loop.
            while (ActionListener != null && (!ActionListener.IsCompleted && !ActionListener.IsDisposed))
            {
                // The wait comes before each check, so the first re-evaluation happens one second
                // after Initialize; the single WaitForSeconds object is reused on every pass.
                yield return waitSeconds;

                RefreshState();

                if (goalUpdatedFunc != null)
                {
                    goalUpdatedFunc.Invoke();
                }
            }
        }
    }
}
