using System;
using Quavarel.Managers;
using UnityEngine;

namespace Quavarel.Utils
{
    /// <summary>
    /// A clock that runs on the real time since start from the game time at its Awake, so changing
    /// the device clock does not move it.
    /// </summary>
    public class KoContinuousTimeTracker : KoSingletonManager<KoContinuousTimeTracker>
    {
        private DateTime mStartTime;
        private float mStartRealtime;

        public DateTime AdjustedTime
        {
            get { return mStartTime.AddSeconds(Time.realtimeSinceStartup - mStartRealtime); }
        }

        protected override void Awake()
        {
            base.Awake();
            mStartTime = KoTimeManager.Now;
            mStartRealtime = Time.realtimeSinceStartup;
        }
    }
}
