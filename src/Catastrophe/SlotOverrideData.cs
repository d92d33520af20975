using System;

namespace Catastrophe
{
    /// <summary>
    /// A quest's prices for one slot (one entry per slot, in slot order).
    /// </summary>
    [Serializable]
    public class SlotOverrideData
    {
        public CatSlotID catSlotID;
        public double purchaseCost;
        public double cheapPurchaseCost;
        public int discountLocation;
    }
}
