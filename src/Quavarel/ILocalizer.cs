using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Turns text keys into the current language's text.
    /// </summary>
    public interface ILocalizer
    {
        string Translate(string key, Dictionary<string, string> replacements = null, Dictionary<string, double> numbers = null, HashSet<string> modifiers = null);

        bool HasKey(string key);

        string FormatNumber(double value, string format);
    }
}
