using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A stretch of locations sharing one scenery and one pool of waves (StaticData/Worlds): each
    /// wave option is a wave id and its weight.
    /// </summary>
    [Serializable]
    public class WorldData
    {
        public string id;
        public int firstLocation = 1;
        public string background;
        public List<KeyValuePair<string, float>> waveOptions = new List<KeyValuePair<string, float>>();
    }
}
