using System.Collections.Generic;
using System.Linq;

namespace Quavarel
{
    /// <summary>
    /// Which cloud group each save key belongs to. The group names are the keys the groups are
    /// stored under in the cloud; a key registered to no group goes to miscSaveKey.
    /// </summary>
    public class KoSaveGroupFactory
    {
        public string miscSaveKey = "groupMisc";

        protected Dictionary<string, string> groupOfKey = new Dictionary<string, string>();

        public void RegisterKey(string saveKey, string groupName)
        {
            groupOfKey[saveKey] = groupName;
        }

        /// <summary>The names of the groups that keys were registered to, each once.</summary>
        public List<string> GetRegisteredKeys()
        {
            return groupOfKey.Values.Distinct().ToList();
        }

        /// <summary>Splits one save into its groups.</summary>
        public Dictionary<string, KoSaveGroup> CreateGroups(Dictionary<string, string> data)
        {
            var groups = new Dictionary<string, KoSaveGroup>();
            foreach (KeyValuePair<string, string> pair in data)
            {
                string groupName;
                if (!groupOfKey.TryGetValue(pair.Key, out groupName))
                {
                    groupName = miscSaveKey;
                }
                KoSaveGroup group;
                if (!groups.TryGetValue(groupName, out group))
                {
                    group = new KoSaveGroup();
                    groups[groupName] = group;
                }
                group.data[pair.Key] = pair.Value;
            }
            return groups;
        }
    }
}
