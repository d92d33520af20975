using System;

namespace Quavarel.Unity.Ads
{
    /// <summary>
    /// The framework's wrapper of the ironSource rewarded-video network. One video plays at a
    /// time; its callback gets true when the video was watched to the reward.
    /// </summary>
    public class KoIronSourceAPI
    {
        public const string LOG_CATEGORY = "Ads";

        private static KoIronSourceAPI sInstance;

        private Action<bool> mOnFinished;
        private bool mRewarded;

        private KoIronSourceAPI()
        {
            IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewarded;
            IronSourceEvents.onRewardedVideoAdClosedEvent += OnClosed;
        }

        public static KoIronSourceAPI Get
        {
            get { return sInstance ?? (sInstance = new KoIronSourceAPI()); }
        }

        public bool isRewardedVideoAvailable
        {
            get { return IronSource.Agent.isRewardedVideoAvailable(); }
        }

        /// <summary>
        /// Plays a rewarded video at the placement (the default one when null); onFinished runs
        /// when it closes.
        /// </summary>
        public void ShowRewardedVideo(Action<bool> onFinished, string placementName)
        {
            mOnFinished = onFinished;
            mRewarded = false;
            if (placementName == null)
            {
                IronSource.Agent.showRewardedVideo();
            }
            else
            {
                IronSource.Agent.showRewardedVideo(placementName);
            }
        }

        private void OnRewarded(IronSourcePlacement placement)
        {
            KoLogger.Log(LOG_CATEGORY, "[KoIronSourceAPI] Rewarded at placement " + placement.getPlacementName());
            mRewarded = true;
        }

        private void OnClosed()
        {
            Action<bool> onFinished = mOnFinished;
            mOnFinished = null;
            if (onFinished != null)
            {
                onFinished(mRewarded);
            }
        }
    }
}
