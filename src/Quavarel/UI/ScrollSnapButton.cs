using Catastrophe;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// A tab button of a scrolling shop row: a click scrolls the row to the entry at Index.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ScrollSnapButton : MonoBehaviour
    {
        public int Index { get; set; }
        public ShopScrollRowEntry rect { get; set; }

        public Button button { get { return GetComponent<Button>(); } }

        private void Awake()
        {
            button.onClick.AddListener(() => rect.GoToItem(Index));
        }
    }
}
