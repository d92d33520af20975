using System;
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// One arena slot (StaticData/Slots, in slot order): its damage and cost scalers, its price
    /// (cheap from discountLocation on) and the bonuses a cat in it earns.
    /// </summary>
    [Serializable]
    public class SlotData
    {
        public string id;
        public double damage = 1;
        public double critDPSScale = 1;
        public double upgradeCostScaler = 1;
        public double purchaseCost;
        public double cheapPurchaseCost;
        public int discountLocation;
        public List<SlotBonus> bonuses = new List<SlotBonus>();
    }
}
