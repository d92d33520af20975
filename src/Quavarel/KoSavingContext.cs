using System;
using System.Collections.Generic;
using System.Globalization;
using Quavarel.Newtonsoft.Json;

namespace Quavarel
{
    /// <summary>
    /// Collects the values of one save as strings by key: numbers in invariant round-trip form,
    /// dates as DateTime.ToBinary, objects as JSON, assets as their ToString. The save is stamped
    /// with the format and game version that wrote it.
    /// </summary>
    public class KoSavingContext
    {
        public const string SAVE_FORMAT_VERSION_KEY = "saveFormatVersion";
        public const string GAME_VERSION_KEY = "gameVersion";

        public Dictionary<string, string> data = new Dictionary<string, string>();

        public KoSavingContext(uint saveFormatVersion, Version gameVersion)
        {
            data[SAVE_FORMAT_VERSION_KEY] = saveFormatVersion.ToString(CultureInfo.InvariantCulture);
            data[GAME_VERSION_KEY] = gameVersion.AsString;
        }

        public void SaveObject<T>(string key, T value)
        {
            data[key] = JsonConvert.SerializeObject(value);
        }

        public void SaveDouble(string key, double value)
        {
            data[key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public void SaveInt(string key, int value)
        {
            data[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SaveFloat(string key, float value)
        {
            data[key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public void SaveString(string key, string value)
        {
            data[key] = value;
        }

        public void SaveDateTime(string key, DateTime value)
        {
            data[key] = value.ToBinary().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A null asset is stored as null and loads back as the default.</summary>
        public void SaveAsset(string key, ISavableAsset asset)
        {
            data[key] = asset != null ? asset.ToString() : null;
        }
    }
}
