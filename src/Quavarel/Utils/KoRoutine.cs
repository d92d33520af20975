using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
namespace Quavarel.Utils
{
    /// <summary>
    /// Runs a hand-driven enumerator for a bounded slice of time instead of through Unity's
    /// coroutine scheduler.
    /// </summary>
    public static class KoRoutine
    {
        /// <summary>
        /// Returns true when the routine has ended (or is null) and false when the time ran out
        /// first, so callers call again next frame until it returns true. Yielded values are never
        /// waited on; yielding null counts as done, not as skip-a-frame. A budget of zero or less
        /// never advances the enumerator.
        /// </summary>
        public static bool UpdateForMS (IEnumerator koroutineFunc, int milliseconds)
        {
            bool routineFinished = true;
            if (koroutineFunc != null) {
                routineFinished = false;
                Stopwatch sw = Stopwatch.StartNew ();
                // this is a strict adherence to the frame budget or milliseconds given
                while (sw.ElapsedMilliseconds < milliseconds)
                {
                    if (koroutineFunc.MoveNext ()) {
                        // a null indicates that this specific Enumerator is finished
                        if (koroutineFunc.Current == null) {
                            routineFinished = true;
                            break;
                        }
                    } else {
                        routineFinished = true;
                        break;
                    }
                }
            }
            return routineFinished;
        }
    }
}
