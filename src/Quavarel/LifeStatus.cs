namespace Quavarel
{
    /// <summary>
    /// Whether an actor is alive.
    /// </summary>
    public enum LifeStatus
    {
        Alive = 0,
        Dead,
    }
}
