/*
 * A global store of tunable values keyed by name: Get returns the stored value, or stores and
 * returns the default on first use, and Set overwrites it; both create the dictionary on demand.
 */
namespace Quavarel
{
    using System.Collections.Generic;

    public static class QuickTuner
    {
        public static Dictionary<string, object> Vars;

        public static T Get<T>(string varName, T defaultValue)
        {
            if (Vars == null)
            {
                Vars = new Dictionary<string, object>();
            }
            object o;
            T t;
            if (!Vars.TryGetValue(varName, out o))
            {
                t = defaultValue;
                Vars[varName] = t;
            }
            else
            {
                // Throws InvalidCastException when the stored value's type does not match T.
                t = (T)o;
            }
            return t;
        }

        public static void Set<T>(string varName, T newValue)
        {
            if (Vars == null)
            {
                Vars = new Dictionary<string, object>();
            }
            Vars[varName] = newValue;
        }
    }
}
