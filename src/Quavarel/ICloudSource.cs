using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Remote key/value storage for saves (the backend's user data). A null value pushed for a key
    /// removes that key.
    /// </summary>
    public interface ICloudSource
    {
        /// <summary>Every key/value pair currently held for this player.</summary>
        Dictionary<string, string> GetSaveData();
        void PushSaveData(Dictionary<string, string> data);
        void PushSaveAtPath(string path, string value);
    }
}
