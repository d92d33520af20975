namespace Quavarel
{
    /// <summary>
    /// Inventory filter that passes only items of type T; subclasses add their own test on top.
    /// </summary>
    public class RestrictType<T> : IRestriction<IItem>
    {
        public virtual bool CanUseItem(IItem item)
        {
            return item is T;
        }
    }
}
