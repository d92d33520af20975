using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Read access to the game's tuning values by key.
    /// </summary>
    public interface IStaticVariables
    {
        bool GetBool(string key);

        int GetInt(string key);

        float GetFloat(string key);

        double GetDouble(string key);

        string GetString(string key);

        List<T> GetList<T>(string key);

        bool TryGetType<T>(string key, out T value, T defaultValue);
    }
}
