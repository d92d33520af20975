namespace Quavarel.UI
{
    /// <summary>
    /// A UIHandle whose entity is of a known type.
    /// </summary>
    public class UITHandle<T> : UIHandle where T : UIEntityBase
    {
        public UITHandle(IUIPrototype prototype) : base(prototype)
        {
        }

        public T Entity { get { return entity as T; } }
    }
}
