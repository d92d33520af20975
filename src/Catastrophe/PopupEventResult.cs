/*
 * Shows the outcome of a quest event as a popup. OnInitialize reads a win flag, a timed-out flag,
 * a background sprite and an optional QuestData from its argument array, then switches the win or
 * loss visuals, buttons and localized texts to match. When quest data is present, it also looks up
 * the player's quest instance and previews the first reward returned for the current completion
 * count. The button callbacks store the player's choice in returnValues before closing, and
 * enabling or disabling the object pushes and pops the popup game phase.
 */
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Catastrophe {
    public class PopupEventResult : UIPopupBase, IEventListener {
        public KoLocalizableText header;
        public KoLocalizableText desc;
        public KoLocalizableText loseText;
        public Image bg;

        [SerializeField]
        private Text title;

        [SerializeField]
        private Image catWinImage;
        [SerializeField]
        private Image winHeaderImage;
        [SerializeField]
        private Image loseHeaderImage;
        [SerializeField]
        private Image loseBossImage;
        [SerializeField]
        private Image catLoseImage;

        public KoLocalizableText yesButtonText;
        public KoLocalizableText noButtonText;
        public Button yesButton;
        public Button noButton;
        public Button claimButton;
        [SerializeField]
        private GameObject goldRight;
        [SerializeField]
        private GameObject goldLeft;

        [SerializeField][Space]
        private GameObject nextRoundRewardRoot;
        [SerializeField]
        private Text nextRoundRewardLabel;
        [SerializeField]
        private Text rewardLabel;
        [SerializeField]
        private GameObject nextRoundRewardContainer;

        public GameObject anim;

        /// <summary>
        /// True for a win; set from args[0] and read throughout OnInitialize to choose between win
        /// and loss visuals.
        /// </summary>
        private bool result;
        /// <summary>
        /// Assigned only when a fourth argument is passed; while it is null, the description, loss
        /// art and reward preview steps are skipped.
        /// </summary>
        private QuestData data;


        public override void OnInitialize(object[] args) {
            result = (bool)args[0];
            bool  timedOut = (bool)args[1];

            // Both button labels are set for either outcome, but the yes and no buttons are shown
            // only on a loss; a win shows the claim button instead.
            yesButtonText.LocalizationID = result ? "event_shop" : "event_exit";
            noButtonText.LocalizationID = result ? "event_great" : "event_replay";

            yesButton.gameObject.SetActive(!result);
            noButton.gameObject.SetActive(!result);
            claimButton.gameObject.SetActive(result);

            // Timeout is tested first, so it takes precedence over the win or fail header.
            header.LocalizationID = timedOut ? "event_result_expire_head" : result ? "event_result_win_head" : "event_result_fail_head";

            goldRight.SetActive(result);
            goldLeft.SetActive(result);
            bg.gameObject.SetActive(true);
            bg.sprite = (Sprite)args[2];
            winHeaderImage.gameObject.SetActive(result);
            desc.gameObject.SetActive(result);

            loseText.gameObject.SetActive(!result);
            loseHeaderImage.gameObject.SetActive(!result);
            // Both loss images start hidden; the quest data block below may reveal one of them on
            // a loss.
            loseBossImage.gameObject.SetActive(false);
            catLoseImage.gameObject.SetActive(false);

            if (args.Length > 3)
                data = (QuestData)args[3];

            if (data != null)
            {
                desc.LocalizationID = data.winDescLoc;
                loseText.LocalizationID = data.defeatedDescLoc;

                // A boss sprite takes priority over cat sprites: with a boss id, the boss image is
                // loaded and shown on a loss; otherwise the cat loss image is shown on a loss if
                // any of the three cat ids is set.
                if (!string.IsNullOrEmpty(data.bossSpriteId)) {
                    loseBossImage.gameObject.SetActive(!result);
                    loseBossImage.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.bossAtlasId, data.bossSpriteId);
                } else if (!string.IsNullOrEmpty(data.cat3SpriteId)
                        || !string.IsNullOrEmpty(data.cat2SpriteId)
                        || !string.IsNullOrEmpty(data.catSpriteId)) {
                    catLoseImage.gameObject.SetActive(!result);
                }

                // Add Next Round Rewards
                QuestInstance questInst = PlayerInfo.Get.GetQuestInstance(data);

                // The reward lookup uses the completion count minus one, e.g. timesCompleted 3
                // gives index 2.
                var n = questInst.timesCompleted - 1;
                var rewards = questInst.GetRewards((int?)n);

                // Shown only on a win and only when at least one reward exists; just the first
                // reward is previewed.
                if (rewards.Count > 0 && result)
                {
                    nextRoundRewardRoot.SetActive(true);

                    // The preview prefab path is the category's prefab name with Preview appended,
                    // loaded from Resources and parented under the container without keeping its
                    // world position.
                    GameObject obj  = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(StringTools.ParseEnum<RewardCategory>(rewards[0].reward.Category)) + "Preview");
                    GameObject go = GameObject.Instantiate(obj) as GameObject;
                    go.transform.SetParent(nextRoundRewardContainer.transform , false);

                    QuestRewardEntry entry = go.GetComponent<QuestRewardEntry>();
                    entry.InitializeWithIAwardable(rewards[0].reward);

                    // The heading key is the event type lowercased plus _complete_reward; the
                    // amount text is read from the entry after it has been initialized with the
                    // reward.
                    nextRoundRewardLabel.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(data.eventType.ToString().ToLower() + "_complete_reward");
                    rewardLabel.text = entry.labelValue;
                } else {
                    nextRoundRewardRoot.SetActive(false);
                }
            }

            anim.SetActive(result);

            // A timed-out event overrides the earlier toggles so only the yes button remains,
            // whatever the result.
            if (timedOut){
                yesButton.gameObject.SetActive(true);
                noButton.gameObject.SetActive(false);
                claimButton.gameObject.SetActive(false);
            }

            base.OnInitialize(args);
        }

        #region BUTTON CALLBACKS

        public void YesClicked() {
            // True here and false in NoClicked let the caller tell the two choices apart;
            // ClosePopup closes without setting returnValues.
            returnValues = new List<object>() { true };
            AnimateAndClose();
        }

        public void NoClicked() {
            returnValues = new List<object>() { false };
            AnimateAndClose();
        }

        public void ClosePopup() {
            AnimateAndClose();
        }

        #endregion


        #region PHASE STUFF

        private void OnEnable() {
            // Pushed on enable and popped on disable, so the popup phase lasts exactly as long as
            // the object is active.
            GamePhases.Get.Push(GamePhase.Popup, true);
        }

        private void OnDisable() {
            GamePhases.Get.Pop(true);
        }

        #endregion
    }
}
