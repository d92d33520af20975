/*
 * Reads the whole file in a single step of BeginLoad and keeps each value as an untyped JSON
 * token, converting it to the requested type on every read. When the text is not found, the table
 * stays empty, so every later Get throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Newtonsoft.Json;

namespace Quavarel.Managers
{
    /// <summary>
    /// The game's tuning values, read at load from the JSON object in
    /// Resources/StaticData/StaticVariables (key: value). Reading a key that is not there throws
    /// KeyNotFoundException; the TryGet forms give the default instead.
    /// </summary>
    public class StaticVariables : KoLoadableManager<StaticVariables>, ILoadable, IStaticVariables
    {
        public const string ASSET_PATH = "StaticData/StaticVariables";

        /// <summary>
        /// Since conversion happens on read, one key can serve several types, e.g. 3 read as int 3
        /// or as double 3.0.
        /// </summary>
        private Dictionary<string, global::Newtonsoft.Json.Linq.JToken> mValues = new Dictionary<string, global::Newtonsoft.Json.Linq.JToken>();
        private LoadResponse mLoadResponse;

        #region ILoadable
        public IEnumerator BeginLoad()
        {
            string json = KoAssetLoader.LoadText(ASSET_PATH, true, true);
            if (json != null)
            {
                mValues = JsonConvert.DeserializeObject<Dictionary<string, global::Newtonsoft.Json.Linq.JToken>>(json);
            }
            // The load counts as complete either way; success and the message report whether the
            // text was found.
            mLoadResponse = new LoadResponse { loadComplete = true, success = json != null, message = json != null ? string.Empty : "No " + ASSET_PATH };
            yield break;
        }

        public LoadResponse GetLoadResponse()
        {
            return mLoadResponse;
        }

        public void ResetData()
        {
        }
        #endregion

        #region Getters
        public bool GetBool(string key)
        {
            return Get<bool>(key);
        }

        public int GetInt(string key)
        {
            return Get<int>(key);
        }

        public float GetFloat(string key)
        {
            return Get<float>(key);
        }

        public double GetDouble(string key)
        {
            return Get<double>(key);
        }

        public string GetString(string key)
        {
            return Get<string>(key);
        }

        public T GetEnum<T>(string key) where T : struct
        {
            // Enum.Parse matches the stored string to a member name, case-sensitively, and throws
            // ArgumentException when none matches.
            return (T)Enum.Parse(typeof(T), GetString(key));
        }

        public List<T> GetList<T>(string key)
        {
            return Get<List<T>>(key);
        }

        public bool TryGetFloat(string key, out float value, float defaultValue)
        {
            return TryGetType(key, out value, defaultValue);
        }

        public bool TryGetType<T>(string key, out T value, T defaultValue)
        {
            global::Newtonsoft.Json.Linq.JToken token;
            bool found = mValues.TryGetValue(key, out token);
            // The return value tells only whether the key exists; a present value that cannot
            // convert to T throws instead of yielding the default.
            value = found ? token.ToObject<T>() : defaultValue;
            return found;
        }

        private T Get<T>(string key)
        {
            return mValues[key].ToObject<T>();
        }
        #endregion
    }
}
