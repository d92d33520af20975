namespace Catastrophe
{
    /// <summary>
    /// An empty arena slot on screen: its purchase offer, driven by a CatSlotUpdate.
    /// </summary>
    public interface ICatSlotUI
    {
        CatSlotUpdate ButtonHandler { get; set; }
        bool Owned { get; set; }
        bool Visible { get; set; }
        int DiscountLocation { set; }
        double PurchaseCost { set; }
        bool CanPurchase { set; }
        void RemoveFromContainer();
    }
}
