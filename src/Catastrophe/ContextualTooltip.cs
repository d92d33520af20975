/*
 * Wraps the base tooltip's data. Each read of Data builds a new TooltipData with the same id and
 * icon, whose title and description have every {key} from the replacements table swapped for its
 * value. The base data object is left as it was.
 */
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// A tooltip whose text has {name} placeholders that the owner fills in (e.g. a cat's damage).
    /// </summary>
    public class ContextualTooltip : Tooltip
    {
        public Dictionary<string, string> replacements = new Dictionary<string, string>();

        public override TooltipData Data
        {
            get
            {
                TooltipData data = base.Data;
                if (data == null)
                {
                    return null;
                }
                return new TooltipData { id = data.id, iconID = data.iconID, title = Fill(data.title), desc = Fill(data.desc) };
            }
        }

        /// <summary>
        /// Keys are replaced in dictionary order, so a value that itself holds another {key} may or
        /// may not be filled in. A null text or a null table comes back unchanged.
        /// </summary>
        private string Fill(string text)
        {
            if (text != null && replacements != null)
            {
                foreach (KeyValuePair<string, string> pair in replacements)
                {
                    text = text.Replace("{" + pair.Key + "}", pair.Value);
                }
            }
            return text;
        }
    }
}
