/*
 * Fills a prize frame from PIRData. Init loads the sprite and the translated title and keeps the
 * data; StateChange rewrites the amount from that data and toggles the doubled marker.
 */
using System.Collections.Generic;
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// One prize of the fairy popup: its picture, name and amount, shown doubled on request.
    /// </summary>
    public class FairyRewardFrame : MonoBehaviour
    {
        [SerializeField] protected Image icon;
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected Text amountLabel;
        [SerializeField] protected GameObject doubledRoot;

        private PIRData mData;

        public void Init(PIRData data)
        {
            mData = data;
            if (icon)
            {
                icon.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.atlasID, data.spriteID);
            }
            if (titleLabel)
            {
                titleLabel.text = CatLocalizationManager.Get.Translate(data.titleLoc);
            }
            // Every frame starts in the single amount state.
            StateChange(false);
        }

        public void StateChange(bool doubled)
        {
            // Before Init there is no data, so only the doubled marker changes.
            if (amountLabel && mData != null)
            {
                // A quantity of 50 shows as 100 when doubled, with thousands separators and no
                // decimals.
                amountLabel.text = CatLocalizationManager.Get.FormatNumber(mData.reward.Quantity * (doubled ? 2 : 1), "N0");
            }
            if (doubledRoot)
            {
                doubledRoot.SetActive(doubled);
            }
        }
    }
}
