namespace Quavarel
{
    /// <summary>
    /// Marks an object whose action a caller waits on to complete (a Ticker finishing its move).
    /// </summary>
    public interface IActionComplete
    {
    }
}
