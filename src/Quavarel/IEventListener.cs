namespace Quavarel
{
    /// <summary>
    /// Marks an object that registers handlers with KoEvents; it is the key that
    /// KoEvents.RemoveListener drops all of an object's handlers by.
    /// </summary>
    public interface IEventListener
    {
    }
}
