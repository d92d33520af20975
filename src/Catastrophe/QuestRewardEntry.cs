/*
 * Fills one reward entry from an IAwardable. A reward that names a cat shows the cat's translated
 * name and portrait, and any other reward shows a localized line with its amount. The text is kept
 * in labelValue and copied to amountLabel. The locked, unlocked, current and progress parts are
 * left for the rewards list to set.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// One quest reward: its picture and amount, plus the parts the rewards list uses to show
    /// whether the reward is reached, being played for or locked.
    /// </summary>
    public class QuestRewardEntry : MonoBehaviour
    {
        public Image icon;
        public Image bg;
        public Sprite locked;
        public Sprite unlocked;
        public Sprite current;
        public GameObject completedRoot;
        public GameObject lockObject;
        public Slider progress;
        public Text roundOnSlider;
        public Text roundWithoutSlider;
        public Text amountLabel;

        /// <summary>What the reward gives, as shown to the player.</summary>
        public string labelValue { get; private set; }

        public void InitializeWithIAwardable(IAwardable award)
        {
            RewardCategory category;
            // A category string that names no RewardCategory is treated as NotAwardable, so it
            // still gets a label key below.
            if (!StringTools.TryParseEnum(award.Category, out category))
            {
                category = RewardCategory.NotAwardable;
            }
            int stars;
            ActorID actorID;
            // The award's fields are copied into a KoReward so the cat-reward parser can read
            // them. actorID stays ActorID.Null when the reward names no cat.
            CatRewardManager.ExtractCatFromReward(new KoReward { Category = award.Category, Item = award.Item, Value = award.Value }, out stars, out actorID);

            CatData catData = actorID != ActorID.Null ? KoSingletonManager<CharacterManager>.Get.GetCatData(actorID) : null;
            if (catData != null)
            {
                labelValue = CatLocalizationManager.Get.Translate(catData.name);
                if (icon)
                {
                    icon.sprite = KoAssetLoader.LoadSpriteFromAtlas(catData.catPortraitAtlas, catData.portraitSpriteID);
                }
            }
            else
            {
                // RainGold quantities count units of the RainGold curve at the current location: a
                // curve value of 200 with quantity 3 shows 600. Other categories show the quantity
                // as it is.
                double amount = category == RewardCategory.RainGold
                    ? KoSingletonManager<ModifierManager>.Get.GetCurveValue("RainGold", KoSingletonManager<LocationManager>.Get.LocationNumber) * award.Quantity
                    : award.Quantity;
                // Currency rewards are keyed by their item and the others by their category name,
                // lowercased, so a RainGold reward reads "reward_raingold". The amount is
                // formatted without decimals.
                labelValue = CatLocalizationManager.Get.Translate("reward_" + (category == RewardCategory.Currency ? award.Item : category.ToString()).ToLower(),
                    new Dictionary<string, string> { { "amount", CatLocalizationManager.Get.FormatNumber(amount, "N0") } });
            }
            if (amountLabel)
            {
                amountLabel.text = labelValue;
            }
        }
    }
}
