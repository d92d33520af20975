namespace Catastrophe
{
    /// <summary>
    /// Free-form string values kept in the save by key (SerializationWrapper).
    /// </summary>
    public interface ISaveData
    {
        string GetString(string key);
        void SetString(string key, string value);
    }
}
