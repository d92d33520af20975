using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Quavarel.Newtonsoft.Json;

namespace Quavarel
{
    /// <summary>
    /// Reads one save (a key/value dictionary, as KoSavingContext wrote it). Every Load returns the
    /// given default when the key is missing or its value is null. Systems report problems through
    /// loadResult.
    /// </summary>
    public class KoLoadingContext
    {
        protected Dictionary<string, string> data;

        public LoadResult loadResult = LoadResult.NoErrors;

        /// <summary>Game version that wrote the save; 0.0.0 when the save does not say.</summary>
        public Version savedWithVersion;

        /// <summary>Save format number that wrote the save; null when the save does not say.</summary>
        public Version saveFormatVersion;

        public KoLoadingContext(Dictionary<string, string> data)
        {
            this.data = data ?? new Dictionary<string, string>();

            string gameVersion = LoadString(KoSavingContext.GAME_VERSION_KEY);
            savedWithVersion = gameVersion != null ? new Version(gameVersion) : new Version(0u);

            string format = LoadString(KoSavingContext.SAVE_FORMAT_VERSION_KEY);
            saveFormatVersion = format != null ? new Version(uint.Parse(format, CultureInfo.InvariantCulture)) : null;
        }

        protected bool TryGet(string key, out string value)
        {
            return data.TryGetValue(key, out value) && value != null;
        }

        public T LoadObject<T>(string key, T defaultValue)
        {
            string value;
            return TryGet(key, out value) ? JsonConvert.DeserializeObject<T>(value) : defaultValue;
        }

        public double LoadDouble(string key, double defaultValue)
        {
            string value;
            return TryGet(key, out value) ? double.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public int LoadInt(string key, int defaultValue)
        {
            string value;
            return TryGet(key, out value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public float LoadFloat(string key, float defaultValue)
        {
            string value;
            return TryGet(key, out value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public string LoadString(string key, string defaultValue = null)
        {
            string value;
            return TryGet(key, out value) ? value : defaultValue;
        }

        public DateTime LoadDateTime(string key, DateTime defaultValue)
        {
            string value;
            return TryGet(key, out value) ? DateTime.FromBinary(long.Parse(value, CultureInfo.InvariantCulture)) : defaultValue;
        }

        /// <summary>
        /// Rebuilds the asset through its type's public static FromString(string).
        /// </summary>
        public T LoadAsset<T>(string key, T defaultValue) where T : ISavableAsset
        {
            string value;
            if (!TryGet(key, out value))
            {
                return defaultValue;
            }
            MethodInfo fromString = typeof(T).GetMethod("FromString", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
            return (T)fromString.Invoke(null, new object[] { value });
        }
    }
}
