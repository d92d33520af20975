using System;

namespace Catastrophe
{
    /// <summary>
    /// A bonus that, once bought, stays for good: the boost it applies, its target and value.
    /// </summary>
    [Serializable]
    public class PermanentBuffData
    {
        public string id;
        public string boostID;
        public string target;
        public float value;
    }
}
