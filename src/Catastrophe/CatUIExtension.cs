using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// Helpers for the game's scrolling lists.
    /// </summary>
    public static class CatUIExtension
    {
        /// <summary>
        /// The index of the evenly spaced content entry nearest the middle of the view, from how
        /// far the list is scrolled (horizontally when it scrolls that way, else vertically, top first).
        /// </summary>
        public static int ObjectClosestToCenter(ScrollRect rect)
        {
            int count = rect.content != null ? rect.content.childCount : 0;
            if (count <= 1)
            {
                return 0;
            }
            float position = rect.horizontal ? rect.horizontalNormalizedPosition : 1f - rect.verticalNormalizedPosition;
            return Mathf.Clamp(Mathf.RoundToInt(position * (count - 1)), 0, count - 1);
        }
    }
}
