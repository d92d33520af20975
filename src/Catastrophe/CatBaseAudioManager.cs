/*
 * Holds the music and sound-effect switches, both starting on; the setters only store the new
 * value and notify nothing.
 */
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// Whether music and sound effects are on.
    /// </summary>
    public class CatBaseAudioManager : KoSingletonManager<CatBaseAudioManager>
    {
        public bool isMusicOn { get; private set; } = true;
        public bool isSFXOn { get; private set; } = true;

        public void setMusicState(bool on)
        {
            isMusicOn = on;
        }

        public void setSFXState(bool on)
        {
            isSFXOn = on;
        }
    }
}
