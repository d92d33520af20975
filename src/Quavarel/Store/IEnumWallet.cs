namespace Quavarel.Store
{
    /// <summary>
    /// A wallet keyed by an enum, reached by the currency names that costs are written with.
    /// </summary>
    public interface IEnumWallet
    {
        double this[string currency] { get; }

        bool ImposeAddNegativeCurrency(string currency, double amount);
    }
}
