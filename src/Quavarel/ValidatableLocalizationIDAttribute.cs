using System;

namespace Quavarel
{
    /// <summary>
    /// Marks a string field that holds a localization key, so tools can check the key exists.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValidatableLocalizationIDAttribute : Attribute
    {
    }
}
