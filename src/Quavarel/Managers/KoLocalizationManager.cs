using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Translates keys with the string table of Resources/StaticData/Languages: the table named
    /// after the device language, else the first. In a text, {name} is replaced by
    /// replacements[name], or by numbers[name] formatted N0 ({name:F1} gives the format); other
    /// placeholders stay. Each modifier m picks the variant key "key_m" where the table has it. An
    /// unknown key translates to itself.
    /// </summary>
    public class KoLocalizationManager : KoLoadableManager<KoLocalizationManager>, ILoadable, ILocalizer
    {
        public const string ASSET_PATH = "StaticData/Languages";

        private static readonly Regex sPlaceholder = new Regex(@"\{(\w+)(?::([^}]*))?\}");

        protected LanguageData mLanguage = new LanguageData();
        private LoadResponse mLoadResponse;

        protected string CurrentLanguage
        {
            get { return mLanguage.language; }
        }

        #region ILoadable
        public IEnumerator BeginLoad()
        {
            List<LanguageData> languages = KoAssetLoader.LoadJSONList<LanguageData>(ASSET_PATH, true, true);
            string deviceLanguage = Application.systemLanguage.ToString();
            mLanguage = languages.FirstOrDefault(l => l.language == deviceLanguage) ?? languages.FirstOrDefault() ?? new LanguageData();
            mLoadResponse = new LoadResponse { loadComplete = true, success = languages.Count > 0, message = languages.Count > 0 ? string.Empty : "No languages" };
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

        #region ILocalizer
        public string Translate(string key, Dictionary<string, string> replacements = null, Dictionary<string, double> numbers = null, HashSet<string> modifiers = null)
        {
            if (modifiers != null)
            {
                foreach (string modifier in modifiers.OrderBy(m => m))
                {
                    if (HasKey(key + "_" + modifier))
                    {
                        key = key + "_" + modifier;
                    }
                }
            }

            string text;
            if (key == null || !mLanguage.lookup.TryGetValue(key, out text))
            {
                return key;
            }

            return sPlaceholder.Replace(text, match =>
            {
                string name = match.Groups[1].Value;
                string replacement;
                double number;
                if (replacements != null && replacements.TryGetValue(name, out replacement))
                {
                    return replacement;
                }
                if (numbers != null && numbers.TryGetValue(name, out number))
                {
                    return FormatNumber(number, match.Groups[2].Success ? match.Groups[2].Value : "N0");
                }
                return match.Value;
            });
        }

        public bool HasKey(string key)
        {
            return key != null && mLanguage.lookup.ContainsKey(key);
        }

        public string FormatNumber(double value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
