namespace Quavarel.UI
{
    /// <summary>
    /// An entity that hands results back to its caller once it is closed.
    /// </summary>
    public interface IUIPopup : IUIEntity
    {
        int ReturnValueCount { get; }

        T GetReturnValue<T>(int index);
    }
}
