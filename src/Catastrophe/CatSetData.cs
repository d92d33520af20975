using System;
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// A collection of cats (StaticData/CatSets); once every one has fought in a slot, its bonuses
    /// apply.
    /// </summary>
    [Serializable]
    public class CatSetData
    {
        public string id;
        public List<ActorID> catIDs = new List<ActorID>();
        public List<StatBonus> bonuses = new List<StatBonus>();
    }
}
