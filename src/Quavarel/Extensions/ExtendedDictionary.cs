using System;
using System.Collections.Generic;

namespace Quavarel.Extensions
{
    public static class ExtendedDictionary
    {
        /// <summary>
        /// Calls action with each key and value (over a copy, so the action may change the
        /// dictionary).
        /// </summary>
        public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TKey, TValue> action)
        {
            foreach (KeyValuePair<TKey, TValue> pair in new List<KeyValuePair<TKey, TValue>>(dictionary))
            {
                action(pair.Key, pair.Value);
            }
        }

        public static void ForEachValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TValue> action)
        {
            foreach (TValue value in new List<TValue>(dictionary.Values))
            {
                action(value);
            }
        }
    }
}
