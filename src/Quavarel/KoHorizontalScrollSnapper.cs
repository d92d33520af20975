using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// Pages a horizontal scroll rect: each child of its content is one page, and SetPage scrolls
    /// to a page and reports the change through onPageChanged.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class KoHorizontalScrollSnapper : MonoBehaviour
    {
        [Serializable]
        public class PageChangedEvent : UnityEvent<int>
        {
        }

        public PageChangedEvent onPageChanged = new PageChangedEvent();

        public int page { get; private set; }

        public void SetPage(int newPage)
        {
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            int pages = scrollRect.content ? scrollRect.content.childCount : 0;
            newPage = Mathf.Clamp(newPage, 0, Mathf.Max(0, pages - 1));
            scrollRect.horizontalNormalizedPosition = pages > 1 ? (float)newPage / (pages - 1) : 0f;
            if (newPage != page)
            {
                page = newPage;
                onPageChanged.Invoke(page);
            }
        }
    }
}
