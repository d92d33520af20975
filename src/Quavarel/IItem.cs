namespace Quavarel
{
    /// <summary>
    /// Anything KoInventoryManager can hold.
    /// </summary>
    public interface IItem
    {
    }
}
