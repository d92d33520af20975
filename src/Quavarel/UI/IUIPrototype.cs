namespace Quavarel.UI
{
    /// <summary>
    /// One entry of the prototype list: what a UI manager spawns for an id.
    /// </summary>
    public interface IUIPrototype
    {
        string ID { get; }
        string Category { get; }
        UIEntityType EntityType { get; }
        /// <summary>The prefab (a GameObject) to instantiate, or null when it cannot be loaded.</summary>
        object Prefab { get; }
        PopupBlockMode BlockMode { get; }
    }
}
