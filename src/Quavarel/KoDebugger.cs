/*
 * Each method forwards its arguments to the DebugManager singleton only when Get returns non-null,
 * so callers may add buttons and labels unconditionally.
 */
using System;
using System.Collections.Generic;
using Quavarel.Managers;

namespace Quavarel
{
    /// <summary>
    /// Static entry to the debug menu; does nothing while no DebugManager exists.
    /// </summary>
    public static class KoDebugger
    {
        public static void AddGeneralButton(string buttonText, Action action)
        {
            // Get is called again for the forward.
            if (KoSingletonManager<DebugManager>.Get != null)
            {
                KoSingletonManager<DebugManager>.Get.AddGeneralButton(buttonText, action);
            }
        }

        /// <summary>
        /// The options, callback and addRandomOption flag pass through unchanged.
        /// </summary>
        public static void AddMultiSelectButton(string buttonText, List<string> options, Action<string> onSelect, bool addRandomOption)
        {
            if (KoSingletonManager<DebugManager>.Get != null)
            {
                KoSingletonManager<DebugManager>.Get.AddMultiSelectButton(buttonText, options, onSelect, addRandomOption);
            }
        }

        /// <summary>
        /// The name and value are forwarded as given.
        /// </summary>
        public static void SetLabel(string name, string value)
        {
            if (KoSingletonManager<DebugManager>.Get != null)
            {
                KoSingletonManager<DebugManager>.Get.SetLabel(name, value);
            }
        }
    }
}
