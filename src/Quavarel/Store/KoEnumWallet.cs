using System;

namespace Quavarel.Store
{
    /// <summary>
    /// KoWallet keyed by an enum that can also be reached by the enum's names. A name that is not
    /// one of the enum's values reads as 0 and refuses changes. A spend by name (the purchase
    /// manager's) sends "earnedCurrency", which the HUD and the wallets follow.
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
            bool spent = Enum.TryParse(currency, out key) && ImposeAddNegativeCurrency(key, amount);
            if (spent)
            {
                KoEvents.DispatchEvent("earnedCurrency", key, amount);
            }
            return spent;
        }
    }
}
