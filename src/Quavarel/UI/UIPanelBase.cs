/*
 * A panel whose back-button response is chosen per instance through backAction. Default matches no
 * case, so such panels ignore the back button instead of using the base AnimateAndClose.
 */
using UnityEngine;

namespace Quavarel.UI
{
    public class UIPanelBase : UIEntityBase, IUIPanel
    {
        public BackAction backAction;

        protected override void OnBackButtonPressed()
        {
            switch (backAction)
            {
                case BackAction.AnimateAndClose:
                    AnimateAndClose();
                    break;
                case BackAction.Close:
                    Close();
                    break;
            }
        }

        public enum BackAction
        {
            Default,
            AnimateAndClose,
            Close
        }
    }
}
