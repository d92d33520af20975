using System;

namespace Catastrophe
{
    /// <summary>
    /// One wave of a location: the health and gold its enemies share, and whether a boss wave's
    /// minions come back while the boss lives.
    /// </summary>
    [Serializable]
    public class WaveInstance
    {
        public double totalHealth;
        public double totalGold;
        public bool doMinionsRespawn;
    }
}
