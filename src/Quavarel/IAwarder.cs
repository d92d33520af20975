namespace Quavarel
{
    /// <summary>
    /// Gives rewards; returns false when the reward could not be given.
    /// </summary>
    public interface IAwarder
    {
        bool Award(IAwardable award, int flags = 0);
    }
}
