/*
 * Yes/no popup whose button toggles the Facebook login state and relabels itself as a login or
 * logout button after each change.
 */
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.Social;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

namespace Catastrophe {
    public class PopupFacebookConnect : KoSimpleYesNoPopup {
        [SerializeField]
        protected Text buttonLabel;

        #region Initialization
        public override void OnInitialize(object[] args) {
            base.OnInitialize(args);
            Refresh();
        }

        /// <summary>
        /// Does nothing when no label is assigned; otherwise it translates the logout key while
        /// logged in and the login key when not.
        /// </summary>
        public void Refresh() {
            if (buttonLabel) {
                buttonLabel.text = CatLocalizationManager.Get.Translate(KoFacebookAPI.IsLoggedIn ? "ui_fb_logout" : "ui_fb_login");
            }
        }
        #endregion

        #region On Click Callbacks
        public void ClickFacebookButton() {
            if (KoFacebookAPI.IsLoggedIn) {
                KoFacebookAPI.Logout();
                Refresh();
            }
            else {
                // Login completes through a callback, so the label is refreshed there, whatever
                // the login result.
                KoFacebookAPI.Login((result) => { Refresh(); });
            }
        }
        #endregion

        #region Phase Stuff
        private void OnEnable() {
            GamePhases.Get.Push(GamePhase.Popup, true);
        }
        private void OnDisable() {
            GamePhases.Get.Pop(true);
        }
        #endregion
    }
}
