using System;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// Shows a message while something runs: args 0 message, 1 (optional) an
    /// Action&lt;PopupSimpleWait&gt; called when the user cancels with the back button. The popup
    /// does not close itself; whoever spawned it closes it.
    /// </summary>
    public class PopupSimpleWait : UIPopupBase
    {
        [SerializeField]
        protected Text messageLabel;

        private Action<PopupSimpleWait> mCancelCallback;

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);

            if (messageLabel)
            {
                messageLabel.text = args.Length >= 1 ? args[0] as string : string.Empty;
            }
            mCancelCallback = args.Length >= 2 ? args[1] as Action<PopupSimpleWait> : null;
        }

        protected override void OnBackButtonPressed()
        {
            if (mCancelCallback != null)
            {
                mCancelCallback(this);
            }
        }
    }
}
