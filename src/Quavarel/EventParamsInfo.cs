using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// The parameters an event was dispatched with: the unnamed ones by index, and named ones
    /// taken from a Dictionary&lt;string, object&gt; passed among them.
    /// </summary>
    public class EventParamsInfo
    {
        private readonly List<object> mUnnamed = new List<object>();
        private readonly Dictionary<string, object> mNamed = new Dictionary<string, object>();

        public EventParamsInfo(object[] parameters)
        {
            foreach (object parameter in parameters ?? new object[] { null })
            {
                Dictionary<string, object> named = parameter as Dictionary<string, object>;
                if (named != null)
                {
                    foreach (KeyValuePair<string, object> pair in named)
                    {
                        mNamed[pair.Key] = pair.Value;
                    }
                }
                else
                {
                    mUnnamed.Add(parameter);
                }
            }
        }

        public int UnnamedParameterCount
        {
            get { return mUnnamed.Count; }
        }

        /// <summary>
        /// The unnamed parameter at index, or null past the end.
        /// </summary>
        public object this[int index]
        {
            get { return index < mUnnamed.Count ? mUnnamed[index] : null; }
        }

        /// <summary>
        /// The unnamed parameter at index as T; numbers convert between numeric types. Missing, null
        /// or of another type gives defaultValue.
        /// </summary>
        public T GetParameter<T>(int index, T defaultValue = default(T))
        {
            return Convert(this[index], defaultValue);
        }

        public T GetParameter<T>(string name, T defaultValue = default(T))
        {
            object value;
            return mNamed.TryGetValue(name, out value) ? Convert(value, defaultValue) : defaultValue;
        }

        private static T Convert<T>(object value, T defaultValue)
        {
            if (value is T)
            {
                return (T)value;
            }
            if (value is IConvertible && typeof(T).IsPrimitive)
            {
                return (T)System.Convert.ChangeType(value, typeof(T));
            }
            return defaultValue;
        }
    }
}
