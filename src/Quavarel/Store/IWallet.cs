namespace Quavarel.Store
{
    /// <summary>
    /// Amounts of currency looked up by key; the Impose methods only move the amount one way.
    /// </summary>
    public interface IWallet<TLookup>
    {
        double this[TLookup key] { get; set; }

        bool ContainsCurrency(TLookup key);

        bool ImposeAddPositiveCurrency(TLookup key, double amount);

        bool ImposeAddNegativeCurrency(TLookup key, double amount);
    }
}
