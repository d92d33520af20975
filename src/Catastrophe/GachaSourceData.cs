using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// A pool of gacha prizes (StaticData/GachaSources) that boxes draw from.
    /// </summary>
    public class GachaSourceData
    {
        public string id;
        public List<GachaEntryData> entries = new List<GachaEntryData>();
    }
}
