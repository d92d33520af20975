/*
 * A popup whose back button does nothing, so the back button never closes it.
 */
using UnityEngine;

namespace Quavarel.UI
{
    public class KoUninterruptablePopup : UIPopupBase
    {
        protected override void OnBackButtonPressed()
        {
        }
    }
}
