using System;

namespace Quavarel
{
    /// <summary>
    /// A named save slot (debug save profiles) and the file it is written to.
    /// </summary>
    public class KoSaveProfile
    {
        public string name;
        public string path;
        public DateTime lastSavedTime;
    }
}
