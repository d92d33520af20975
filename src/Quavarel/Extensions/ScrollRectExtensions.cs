/*
 * Both scroll methods find where the target's left or top edge lies in the content's local space
 * and subtract a centring offset. They divide that by the scrollable extent (content size minus
 * view size) to get a normalized position clamped to 0..1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Extensions
{
    /// <summary>
    /// Scrolls a ScrollRect so that one of its content's objects shows at the left (or top) or in
    /// the centre of the view.
    /// </summary>
    public static class ScrollRectExtensions
    {
        public static void HorizontalCenterOnObject(this ScrollRect scrollRect, Transform target, ScrollRectJustification justification)
        {
            RectTransform view = View(scrollRect);
            // The target must be a RectTransform, or this cast throws.
            RectTransform item = (RectTransform)target;
            float scrollable = scrollRect.content.rect.width - view.rect.width;
            // The pivot's local x minus the part of the width left of the pivot gives the left
            // edge. For example, pivot 0.5, width 100 and local x 250 with xMin 0 gives 200.
            float itemLeft = scrollRect.content.InverseTransformPoint(item.position).x - item.rect.width * item.pivot.x - scrollRect.content.rect.xMin;
            float offset = justification == ScrollRectJustification.CENTER ? (view.rect.width - item.rect.width) / 2f : 0f;
            // With content 1000 wide, a view of 400 and an item 100 wide at 500, CENTER gives (500
            // - 150) / 600, about 0.58. Content no wider than the view gives 0.
            scrollRect.horizontalNormalizedPosition = scrollable > 0f ? Mathf.Clamp01((itemLeft - offset) / scrollable) : 0f;
        }

        public static void HorizontalCenterOnObjectAtIndex(this ScrollRect scrollRect, int index, ScrollRectJustification justification)
        {
            // The index must be a valid child index of the content.
            HorizontalCenterOnObject(scrollRect, scrollRect.content.GetChild(index), justification);
        }

        public static void VerticalCenterOnObject(this ScrollRect scrollRect, Transform target, ScrollRectJustification justification)
        {
            RectTransform view = View(scrollRect);
            RectTransform item = (RectTransform)target;
            float scrollable = scrollRect.content.rect.height - view.rect.height;
            // The distance is measured down from the content's top.
            float itemTop = scrollRect.content.rect.yMax - (scrollRect.content.InverseTransformPoint(item.position).y + item.rect.height * (1f - item.pivot.y));
            float offset = justification == ScrollRectJustification.CENTER ? (view.rect.height - item.rect.height) / 2f : 0f;
            // A vertical position of 1 is the top, so the ratio is inverted, and content that
            // cannot scroll stays at 1.
            scrollRect.verticalNormalizedPosition = scrollable > 0f ? 1f - Mathf.Clamp01((itemTop - offset) / scrollable) : 1f;
        }

        private static RectTransform View(ScrollRect scrollRect)
        {
            return scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
        }
    }
}
