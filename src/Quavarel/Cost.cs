using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// What something costs: an amount per currency name, or a real-money purchase (iapID).
    /// </summary>
    [Serializable]
    public class Cost
    {
        public string iapID;
        public Dictionary<string, double> Currencies = new Dictionary<string, double>();

        public Cost()
        {
        }

        public Cost(Cost other)
        {
            iapID = other.iapID;
            Currencies = new Dictionary<string, double>(other.Currencies);
        }

        public double this[string currency]
        {
            get
            {
                double amount;
                return Currencies.TryGetValue(currency, out amount) ? amount : 0;
            }
            set { Currencies[currency] = value; }
        }

        /// <summary>No real-money purchase and no currency above zero.</summary>
        public bool IsFree()
        {
            if (!string.IsNullOrEmpty(iapID))
            {
                return false;
            }
            foreach (double amount in Currencies.Values)
            {
                if (amount > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Every currency amount times the scalar (buying several at once).</summary>
        public static Cost operator *(Cost cost, double scalar)
        {
            Cost scaled = new Cost { iapID = cost.iapID };
            foreach (KeyValuePair<string, double> currency in cost.Currencies)
            {
                scaled.Currencies[currency.Key] = currency.Value * scalar;
            }
            return scaled;
        }
    }
}
