namespace Quavarel
{
    /// <summary>
    /// A system whose state KoSerializationManager writes into and reads from the save, as
    /// key/value pairs through the saving and loading contexts.
    /// </summary>
    public interface ISavableSystem
    {
        void Save(KoSavingContext context);
        void Load(KoLoadingContext context);
    }
}
