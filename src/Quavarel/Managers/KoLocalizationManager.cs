/*
 * Loads the language tables once through BeginLoad and then answers Translate calls from the
 * chosen table. Translate first adds modifier suffixes to the key, then looks up the text, then
 * fills its placeholders. Until BeginLoad runs, lookups go to an empty LanguageData.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Translates keys with the device language's table of StaticData/Languages (else the first);
    /// {name} or {name:format} placeholders take replacements or numbers; unknown keys stay as they are.
    /// </summary>
    public class KoLocalizationManager : KoLoadableManager<KoLocalizationManager>, ILoadable, ILocalizer
    {
        public const string ASSET_PATH = "StaticData/Languages";

        /// <summary>
        /// Group 1 is the placeholder name and the optional group 2 is the format after the colon,
        /// so "{count:N2}" gives the name count and the format N2.
        /// </summary>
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
            // Picks the device language's table if there is one, then the first table, then an
            // empty LanguageData.
            mLanguage = languages.FirstOrDefault(l => l.language == deviceLanguage) ?? languages.FirstOrDefault() ?? new LanguageData();
            // The load is synchronous, so it is complete at once; it succeeds only when at least
            // one table was found.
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
                // Modifiers are tried in sorted order, and a suffix is kept only if the longer key
                // exists, so suffixes stack. With key "hat" and modifiers {red, big}, "hat_big" is
                // tried first, then "hat_big_red" if "hat_big" existed, otherwise "hat_red".
                foreach (string modifier in modifiers.OrderBy(m => m))
                {
                    if (HasKey(key + "_" + modifier))
                    {
                        key = key + "_" + modifier;
                    }
                }
            }

            string text;
            // An unknown key comes back unchanged, and a null key comes back as null.
            if (key == null || !mLanguage.lookup.TryGetValue(key, out text))
            {
                return key;
            }

            return sPlaceholder.Replace(text, match =>
            {
                string name = match.Groups[1].Value;
                string replacement;
                double number;
                // When a name is in both dictionaries, the replacement wins; a placeholder found
                // in neither is left as it was.
                if (replacements != null && replacements.TryGetValue(name, out replacement))
                {
                    return replacement;
                }
                if (numbers != null && numbers.TryGetValue(name, out number))
                {
                    // The default format is N0, so 1234.6 becomes "1,235".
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
            // The invariant culture keeps the separators the same whatever the device locale.
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
