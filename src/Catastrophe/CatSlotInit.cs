using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// One arena slot as the game starts it: its id, damage and cost scalers, and its price, which
    /// drops to the cheap price from DiscountLocation on.
    /// </summary>
    public class CatSlotInit
    {
        public readonly CatSlotID thisCatSlotID;
        public readonly double damage;
        public readonly double critDPSScale;
        public readonly double upgradeCostScaler;

        public double NoralPurchaseCost { get; set; }
        public double CheapPurchaseCost { get; set; }
        public int DiscountLocation { get; set; }

        public CatSlotInit(SlotData data, int index)
        {
            thisCatSlotID = (CatSlotID)(index + 1);
            damage = data.damage;
            critDPSScale = data.critDPSScale;
            upgradeCostScaler = data.upgradeCostScaler;
            NoralPurchaseCost = data.purchaseCost;
            CheapPurchaseCost = data.cheapPurchaseCost;
            DiscountLocation = data.discountLocation;
        }

        public double PurchaseCost
        {
            get
            {
                bool discounted = KoSingletonManager<LocationManager>.Get.LocationNumber >= DiscountLocation;
                return discounted ? CheapPurchaseCost : NoralPurchaseCost;
            }
        }
    }
}
