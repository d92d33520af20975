using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Quavarel;
using Quavarel.Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// One bonus folded into modifiers: effect names the stat, op how value applies (see
    /// ModifierManager.ApplyBonus), and targetHashes the hashed targets it reaches.
    /// </summary>
    [Serializable]
    public class StatBonus
    {
        public string id;
        public string effect;
        public string op;
        public double value;
        public ModifierSource source;
        public List<uint> targetHashes = new List<uint>();
        public ActorTrait targetTrait;

        /// <summary>Static data names its target ("Global", "Boss"); the hash is taken on load.</summary>
        [JsonProperty]
        private string target;

        [OnDeserialized]
        private void HashTarget(StreamingContext context)
        {
            if (target != null)
            {
                targetHashes = new List<uint> { HashedString.StringToUInt(target) };
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", id, effect, op, value);
        }
    }
}
