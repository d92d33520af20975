namespace Quavarel.UI
{
    /// <summary>
    /// An entity that chooses its own back-button behaviour.
    /// </summary>
    public interface IUIPanel : IUIEntity
    {
    }
}
