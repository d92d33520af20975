using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A titled group in the catabase list; the cat entries go into its container.
    /// </summary>
    public class CatabaseSortEntry : MonoBehaviour
    {
        public GameObject container;
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected List<GameObject> icons = new List<GameObject>();

        /// <summary>
        /// Shows the title and the header icon of the given index.
        /// </summary>
        public void SetSortEntry(string title, int iconIndex)
        {
            if (titleLabel)
            {
                titleLabel.text = title;
            }
            for (int i = 0; i < icons.Count; i++)
            {
                icons[i].SetActive(i == iconIndex);
            }
        }
    }
}
