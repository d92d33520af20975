using System;

namespace Quavarel.Utils
{
    /// <summary>
    /// Marks a method (void, one KoLoadingContext parameter) as the loader for saves of the given
    /// version: a save format number, or an "x.y.z" game version for saves older than format
    /// numbers. One method may carry several. KoSerializationHelper picks the method to call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class VersionedLoadMethodAttribute : Attribute
    {
        public Version Version { get; private set; }

        public VersionedLoadMethodAttribute(uint version)
        {
            Version = new Version(version);
        }

        public VersionedLoadMethodAttribute(string version)
        {
            Version = new Version(version);
        }
    }
}
