namespace Quavarel.Managers
{
    /// <summary>
    /// A text that the overlay editor sets for one key in one language.
    /// </summary>
    public class LanguageOverlayData
    {
        public string language;
        public string key;
        public string value;
    }
}
