/*
 * Shows one ad offer and rechecks its cooldown every frame. Initialize stores the reward data and
 * fills the text and icon, then Refresh sets the button and countdown. Update refreshes only once
 * data exists, because CooldownLeft reads it.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// One rewarded video offer: what it gives and, while it cools down, the time left. Watching
    /// the ad to the end awards it.
    /// </summary>
    public class VideoAdEntry : MonoBehaviour
    {
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected Text descriptionLabel;
        [SerializeField] protected Text cooldownLabel;
        [SerializeField] protected Image icon;
        [SerializeField] protected Button watchButton;

        private AdRewardData mData;

        public void Initialize(AdRewardData data)
        {
            mData = data;
            if (titleLabel)
            {
                titleLabel.text = CatLocalizationManager.Get.Translate(data.TitleID);
            }
            if (descriptionLabel)
            {
                // The description is filled with the reward's quantity and duration through the
                // named placeholders "amount" and "duration".
                descriptionLabel.text = CatLocalizationManager.Get.Translate(data.DescriptionID, null, new Dictionary<string, double> { { "amount", data.Quantity }, { "duration", data.duration } });
            }
            if (icon && !string.IsNullOrEmpty(data.SpriteID))
            {
                icon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", data.SpriteID);
            }
            Refresh();
        }

        void Update()
        {
            if (mData != null)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Time left before the offer can be watched again; zero or less when it can.
        /// </summary>
        public TimeSpan CooldownLeft
        {
            // The configured cooldown in seconds minus the time since this offer was last
            // activated. For example, 3600 s with 1000 s elapsed leaves 2600 s.
            get { return TimeSpan.FromSeconds(mData.cooldown) - CatAds.CalcTimeSinceActivation(mData.ID); }
        }

        void Refresh()
        {
            TimeSpan left = CooldownLeft;
            bool ready = left.Ticks <= 0;
            if (watchButton)
            {
                // The button needs both the cooldown to be over and an ad loaded.
                watchButton.interactable = ready && CatAds.Get.IsAdReady;
            }
            if (cooldownLabel)
            {
                // Whole hours come from TotalHours, so they don't wrap at a day: 26 h 5 m 3 s
                // shows as "26:05:03".
                cooldownLabel.text = ready ? string.Empty : string.Format("{0:D2}:{1:D2}:{2:D2}", (int)left.TotalHours, left.Minutes, left.Seconds);
            }
        }

        public void OnClickWatch()
        {
            // Captured locally, so the callback awards the offer that was clicked even if
            // Initialize changes mData before the ad ends.
            AdRewardData data = mData;
            CatAds.Get.ShowAd(success =>
            {
                if (success)
                {
                    CatAds.Get.AwardAd(data);
                }
                // Dispatched on every ending, watched or not, with the outcome as its last
                // argument.
                KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", success);
            }, GetType().Name);
        }
    }
}
