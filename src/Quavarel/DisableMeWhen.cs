using Catastrophe;
using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Deactivates its object while a condition holds: whenMainPanelIsActive, while the main panel
    /// (MainGameBehaviour.mMainPanelVisible) shows.
    /// </summary>
    public class DisableMeWhen : MonoBehaviour
    {
        public bool whenMainPanelIsActive;

        private void Update()
        {
            if (whenMainPanelIsActive && MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainPanelVisible)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
