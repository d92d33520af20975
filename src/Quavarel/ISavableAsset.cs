namespace Quavarel
{
    /// <summary>
    /// An object saved as the string its ToString returns (KoSavingContext.SaveAsset) and rebuilt by
    /// its type's public static FromString(string) (KoLoadingContext.LoadAsset).
    /// </summary>
    public interface ISavableAsset
    {
        string ToString();
    }
}
