/*
 * Fills a stage-reward popup from its initialization arguments and then sets its canvas sorting
 * order from how many popups of this type exist.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.UI;

namespace Catastrophe {
    public class StageRewardPopup : UIPopupBase {

        [SerializeField] private Image rewardImage;
        [SerializeField] private Text title;
        [SerializeField] private Text desc;
        [SerializeField] private Text noDescTitle;
        [SerializeField] private Text stageComplete;

        public override void OnInitialize(object[] args) {
            base.OnInitialize(args);
            StageRewardPopup[] popups;

            // Arguments are read by position: args[0] is the title string, args[1] the
            // stage-complete string, and an optional args[2] is the reward Sprite. With fewer than
            // two arguments, no text or image is touched.
            if (args != null && args.Length >= 2) {
                if (title) {
                    title.text = (string) args[0];
                }
                stageComplete.text = (string) args[1];
                rewardImage.gameObject.SetActive(true);

                if (args.Length > 2) {
                    rewardImage.sprite = (Sprite) args[2];
                }
            }

            popups = FindObjectsOfType<StageRewardPopup>();
            // Sorting order equals the count of live instances at this moment. For example, the
            // first popup opened alone gets 1, and a second opened later gets 2, so it draws over
            // the first.
            GetComponent<Canvas>().sortingOrder = popups.Length;
        }
    }
}
