using System;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// Small helpers for UI objects.
    /// </summary>
    public static class UITools
    {
        public static void EnableAnimators(GameObject go, bool enable)
        {
            foreach (Animator animator in go.GetComponentsInChildren<Animator>(true))
            {
                animator.enabled = enable;
            }
        }

        /// <summary>Whole hours, minutes and seconds of a duration (negative counts as 0).</summary>
        public static void EncodeTime(double seconds, out int hours, out int minutes, out int secs)
        {
            int days;
            EncodeTime(seconds, out days, out hours, out minutes, out secs);
            hours += days * 24;
        }

        public static void EncodeTime(double seconds, out int days, out int hours, out int minutes, out int secs)
        {
            long total = (long)Math.Max(0.0, Math.Floor(seconds));
            days = (int)(total / 86400);
            hours = (int)(total / 3600 % 24);
            minutes = (int)(total / 60 % 60);
            secs = (int)(total % 60);
        }

        /// <summary>
        /// Scrolls to a point of the content: 0 is its start (top or left), 1 its end.
        /// </summary>
        public static void SetScrollViewExtent(ScrollRect scrollRect, float extent)
        {
            if (scrollRect.vertical)
            {
                scrollRect.verticalNormalizedPosition = 1f - extent;
            }
            if (scrollRect.horizontal)
            {
                scrollRect.horizontalNormalizedPosition = extent;
            }
        }

        /// <summary>Puts every renderer under go on the sorting layer at the order.</summary>
        public static void SetSpriteLayer(GameObject go, string sortingLayerName, int sortingOrder)
        {
            KoRenderTools.SetRenderLayerAndOrder(go.GetComponentsInChildren<Renderer>(true), sortingLayerName, sortingOrder);
        }

        /// <summary>Sets the label's text; a missing label is reported with its owner's name.</summary>
        public static void SetUIText(Text label, string text, string ownerName)
        {
            if (label == null)
            {
                KoLogger.LogWarning("UI", string.Format("Missing Text on {0}", ownerName));
            }
            else if (label.text != text)
            {
                label.text = text;
            }
        }
    }
}
