namespace Quavarel
{
    /// <summary>
    /// Outcome a system reports through KoLoadingContext.loadResult. ErrorOccuredClearSave makes
    /// KoSerializationManager drop the loaded values and start every system from a fresh save.
    /// </summary>
    public enum LoadResult
    {
        NoErrors,
        ErrorOccuredClearSave
    }
}
