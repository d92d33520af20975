using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// One language's string table (Resources/StaticData/Languages): key to text.
    /// </summary>
    public class LanguageData
    {
        public string language;
        public Dictionary<string, string> lookup = new Dictionary<string, string>();
    }
}
