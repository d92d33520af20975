/*
 * Holds the player's on/off options; SettingsPopup shows and sets all but
 * downloadOnCellularNetwork.
 */
namespace Quavarel
{
    /// <summary>
    /// The player's options.
    /// </summary>
    public class Settings
    {
        public bool musicToggle;
        public bool sfxToggle;
        public bool animToggle;
        public bool critToggle;
        public bool downloadOnCellularNetwork;
    }
}
