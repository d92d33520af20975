using System;

namespace Quavarel.Utils
{
    /// <summary>
    /// Marks a method (void, one KoSavingContext parameter) as the writer of the given save version.
    /// KoSerializationHelper saves through the newest one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class VersionedSaveMethodAttribute : Attribute
    {
        public Version Version { get; private set; }

        public VersionedSaveMethodAttribute(uint version)
        {
            Version = new Version(version);
        }
    }
}
