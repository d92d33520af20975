using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// Greys out UI graphics that stand for something unavailable.
    /// </summary>
    public static class KoImageTools
    {
        private static readonly ConditionalWeakTable<Graphic, object> sOriginalColors = new ConditionalWeakTable<Graphic, object>();

        /// <summary>
        /// Saturated shows the graphic's own colour; otherwise the grey of that colour's
        /// brightness (halved with darken). Alpha is kept.
        /// </summary>
        public static void SaturateSprite(this Graphic graphic, bool saturated, bool darken = false)
        {
            if (graphic == null)
            {
                return;
            }
            object stored;
            Color original = sOriginalColors.TryGetValue(graphic, out stored) ? (Color)stored : graphic.color;
            sOriginalColors.Remove(graphic);
            if (saturated)
            {
                graphic.color = original;
                return;
            }
            sOriginalColors.Add(graphic, original);
            float grey = (0.299f * original.r + 0.587f * original.g + 0.114f * original.b) * (darken ? 0.5f : 1f);
            graphic.color = new Color(grey, grey, grey, original.a);
        }
    }
}
