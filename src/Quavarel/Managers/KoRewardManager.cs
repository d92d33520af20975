namespace Quavarel.Managers
{
    /// <summary>
    /// Gives rewards to the player; the game's subclass knows what each reward category means.
    /// </summary>
    public abstract class KoRewardManager : KoSingletonManager<KoRewardManager>, IAwarder
    {
        /// <summary>
        /// Gives the reward; false when it could not be given.
        /// </summary>
        public abstract bool Award(IAwardable award, int flags = 0);
    }
}
