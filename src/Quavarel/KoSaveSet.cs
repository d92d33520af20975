using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// The save profiles known to the player, looked up by name, and which one is active and which
    /// one the game started from.
    /// </summary>
    public class KoSaveSet
    {
        public List<KoSaveProfile> profiles = new List<KoSaveProfile>();
        public string activeSavePathName;
        public string initialSavePathName;

        /// <summary>The profile with that name, or null.</summary>
        public KoSaveProfile this[string name]
        {
            get { return profiles.Find(profile => profile.name == name); }
        }

        public KoSaveProfile ActiveSaveProfile
        {
            get { return this[activeSavePathName]; }
            set { activeSavePathName = value != null ? value.name : null; }
        }

        public KoSaveProfile InitialSaveProfile
        {
            get { return this[initialSavePathName]; }
            set { initialSavePathName = value != null ? value.name : null; }
        }
    }
}
