namespace Quavarel
{
    /// <summary>
    /// A filter: true when the item may be used.
    /// </summary>
    public interface IRestriction<T>
    {
        bool CanUseItem(T item);
    }
}
