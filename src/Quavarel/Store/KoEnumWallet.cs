using System;

namespace Quavarel.Store
{
    /// <summary>
    /// KoWallet keyed by an enum that can also be reached by the enum's names. A name that is not
    /// one of the enum's values reads as 0 and refuses changes.
    /// </summary>
    public class KoEnumWallet<T> : KoWallet<T>, IEnumWallet where T : struct, Enum
    {
        double IEnumWallet.this[string currency]
        {
            get
            {
                T key;
                return Enum.TryParse(currency, out key) ? this[key] : 0;
            }
        }

        bool IEnumWallet.ImposeAddNegativeCurrency(string currency, double amount)
        {
            T key;
            return Enum.TryParse(currency, out key) && ImposeAddNegativeCurrency(key, amount);
        }
    }
}
