namespace Quavarel
{
    /// <summary>
    /// How many levels an upgrade button buys: one, ten, as many as affordable, or the next bonus.
    /// </summary>
    public enum PurchaseScaleMode
    {
        x1 = 0,
        x10,
        xMax,
        xBonus,
    }
}
