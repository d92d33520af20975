using Quavarel.Store;

namespace Quavarel
{
    /// <summary>
    /// A purchase item offered in rotation: it comes back cooldown hours after it was last bought,
    /// and is picked among the available ones by weight.
    /// </summary>
    public class CoolDownPurchaseItem : KoPurchaseItem
    {
        public double? cooldown;
        public int weight = 1;
    }
}
