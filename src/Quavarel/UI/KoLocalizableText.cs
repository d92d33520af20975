using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// Shows the translation of a localization key in the Text on the same object; the key set in
    /// the prefab is shown when the object is enabled.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class KoLocalizableText : MonoBehaviour
    {
        [SerializeField]
        private string localizationID;

        public string LocalizationID
        {
            get { return localizationID; }
            set
            {
                localizationID = value;
                Refresh();
            }
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (!string.IsNullOrEmpty(localizationID) && KoLocalizationManager.Exists)
            {
                GetComponent<Text>().text = KoLocalizationManager.Get.Translate(localizationID);
            }
        }
    }
}
