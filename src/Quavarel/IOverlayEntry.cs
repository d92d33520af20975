namespace Quavarel
{
    /// <summary>
    /// One editable row of a debug data overlay: its data and whether the inputs are complete.
    /// </summary>
    public interface IOverlayEntry
    {
        bool IsValid { get; }

        object Data { get; set; }
    }
}
