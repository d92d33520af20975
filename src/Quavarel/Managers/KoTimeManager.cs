using System;
using System.Collections;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// The game clock. Network time is asked for at start and on "REQUEST_INTERNET_TIME"; the time
    /// server is this machine's clock, reachable whenever the engine reports a network. Each answer
    /// sends "internetTimeCallback" (whether network time is known). CachedNow is Now as of this frame.
    /// </summary>
    public class KoTimeManager : KoSingletonManager<KoTimeManager>, IEventListener
    {
        public enum TimeSource
        {
            Device,
            Network
        }

        public TimeSource defaultSource = TimeSource.Network;

        // The device clock at the engine's real-time zero: the clock runs on with the frames.
        private DateTime mDeviceClockStart = DateTime.Now;
        private static DateTime sCachedNow = DateTime.Now;

        public bool HasInternetTime { get; private set; }

        public static DateTime Now
        {
            get { return Exists ? Get.TimeFromSource(Get.defaultSource) : DateTime.Now; }
        }

        public static DateTime CachedNow
        {
            get { return sCachedNow; }
        }

        public DateTime TimeFromSource(TimeSource source)
        {
            // Network and device time both come from this machine's clock.
            return mDeviceClockStart.AddSeconds(Time.realtimeSinceStartup);
        }

        protected override void Awake()
        {
            base.Awake();
            mDeviceClockStart = DateTime.Now.AddSeconds(-Time.realtimeSinceStartup);
            KoEvents.RegisterEventListener("REQUEST_INTERNET_TIME", this, () => { StartCoroutine(RequestNetworkTime()); });
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(RequestNetworkTime());
        }

        protected override void OnDestroy()
        {
            KoEvents.RemoveListener(this);
            base.OnDestroy();
        }

        private void Update()
        {
            sCachedNow = Now;
        }

        /// <summary>
        /// Answers a frame later, as a request would.
        /// </summary>
        private IEnumerator RequestNetworkTime()
        {
            yield return null;
            HasInternetTime = Application.internetReachability != NetworkReachability.NotReachable;
            sCachedNow = Now;
            KoEvents.DispatchEvent("internetTimeCallback", HasInternetTime);
        }
    }
}
