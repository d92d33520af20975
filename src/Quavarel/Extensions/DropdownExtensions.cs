using UnityEngine.UI;

namespace Quavarel.Extensions
{
    public static class DropdownExtensions
    {
        /// <summary>
        /// The text of the selected option.
        /// </summary>
        public static string GetValue(this Dropdown dropdown)
        {
            return dropdown.options[dropdown.value].text;
        }

        /// <summary>
        /// Selects the first option with this text; with none, the selection stays.
        /// </summary>
        public static void SetValue(this Dropdown dropdown, string text)
        {
            int index = dropdown.options.FindIndex(option => option.text == text);
            if (index >= 0)
            {
                dropdown.value = index;
            }
        }
    }
}
