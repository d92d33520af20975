/*
 * Sets a Text component's font size from a table keyed by character count, measuring the longest
 * line of the text. Each frame, including in edit mode, it measures the text. Only when that
 * length changes does it pick the entry whose characterCount is nearest, keeping the earlier entry
 * on ties.
 */
using System.Collections.Generic;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    [System.Serializable]
    public class FontSizePerCharacterCount
    {
        public int characterCount;
        public int fontSize;
    }

    [ExecuteInEditMode]
    public class TickerFontSizeController : Quavarel.KoBaseMonoBehaviour
    {
        public List<FontSizePerCharacterCount> fontSizes;
        public Text text;
        /// <summary>
        /// -1 never matches a measured length, so the first Update always looks up a size.
        /// </summary>
        int mPreviousCharacterCount = -1;

        protected override void Awake()
        {
            base.Awake();
        }

        void Update()
        {
            int count = CalcLength(text.text);

            if (mPreviousCharacterCount != count)
            {
                if (fontSizes != null)
                {
                    if (fontSizes.Count > 0)
                    {
                        // Stored only once the table has entries, so a null or empty table is
                        // retried every frame.
                        mPreviousCharacterCount = count;
                        int minDiff = int.MaxValue;
                        FontSizePerCharacterCount fspcc = null;
                        for (int i = 0; i < fontSizes.Count; i++)
                        {
                            // E.g. entries for 10 and 20 with a length of 14 give diffs of 4 and
                            // 6, so the size for 10 is used.
                            int diff = Mathf.Abs(fontSizes[i].characterCount - mPreviousCharacterCount);
                            if (diff < minDiff)
                            {
                                minDiff = diff;
                                fspcc = fontSizes[i];
                            }
                        }

                        if (fspcc != null)
                        {
                            text.fontSize = fspcc.fontSize;
                        }
                        else
                        {
                            Debug.LogError(typeof(TickerFontSizeController) + " on object " + transform.FullGOName() + " couldn't lookup");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the length of the longest line; e.g. "abc\nde" gives 3.
        /// </summary>
        int CalcLength(string txt)
        {
            int max = txt.Length;

            if (txt.Contains("\n"))
            {
                string[] split = txt.Split('\n');
                max = split[0].Length;
                for (int i = 1; i < split.Length; i++)
                {
                    max = Mathf.Max(max, split[i].Length);
                }
            }
            return max;
        }
    }
}
