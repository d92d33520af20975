using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// The save keys (with their values) that are stored together under one cloud key.
    /// </summary>
    public class KoSaveGroup
    {
        public Dictionary<string, string> data = new Dictionary<string, string>();
    }
}
