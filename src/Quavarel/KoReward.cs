using System.Collections.Generic;
using System.Globalization;

namespace Quavarel
{
    /// <summary>
    /// One reward as the data files write it: a category, the item it names and an amount carried
    /// as the string Value. Optional MetaData holds flags such as "NotRepeatable".
    /// </summary>
    public struct KoReward : IAwardable
    {
        public string ID { get; set; }
        public string Category { get; set; }
        public string Item { get; set; }
        public string Value { get; set; }
        public string Context { get; set; }
        public Dictionary<string, string> MetaData { get; set; }

        /// <summary>
        /// Value read as a number; a missing or unparsable Value gives 0.
        /// </summary>
        public double Quantity
        {
            get
            {
                double value;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
        }

        /// <summary>
        /// The meta data value for the key, or null when there is none.
        /// </summary>
        public string GetMetaData(string key)
        {
            string value = null;
            if (MetaData != null)
            {
                MetaData.TryGetValue(key, out value);
            }
            return value;
        }
    }
}
