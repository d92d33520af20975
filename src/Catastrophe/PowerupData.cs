using System;

namespace Catastrophe
{
    /// <summary>
    /// A power-up: the ability it triggers and the strength of that ability's bonus.
    /// </summary>
    [Serializable]
    public class PowerupData
    {
        public string id;
        public string abilityID;
        public float strength;
    }
}
