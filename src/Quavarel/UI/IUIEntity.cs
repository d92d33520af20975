namespace Quavarel.UI
{
    /// <summary>
    /// The spawn contract between a UI manager and the entity on a spawned prefab.
    /// </summary>
    public interface IUIEntity
    {
        IUIPrototype Prototype { get; set; }

        void OnInitialize(UIHandle handle, IUIManager manager, object[] args);

        void OnTerminate();
    }
}
