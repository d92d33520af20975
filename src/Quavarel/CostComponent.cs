using System.Collections.Generic;
using Catastrophe;
using Quavarel.Managers;
using Quavarel.Store;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// A price label: an amount in one currency, or what a store item costs.
    /// </summary>
    public class CostComponent : MonoBehaviour
    {
        public Text costLabel;
        /// <summary>Shown while the cost is in prestige currency.</summary>
        public GameObject prestigeCurrencyIcon;

        /// <summary>Shows the item's cost for this many items, after the store's discounts.</summary>
        public void SetCost(KoPurchaseItem item, int scalar)
        {
            Cost cost = KoSingletonManager<KoPurchaseManager>.Get.GetCostAfterModifiers(item, scalar);
            if (!string.IsNullOrEmpty(cost.iapID))
            {
                SetCost(0, cost.iapID, CurrencyType.Null, false);
                return;
            }
            foreach (KeyValuePair<string, double> currency in cost.Currencies)
            {
                CurrencyType type = (CurrencyType)System.Enum.Parse(typeof(CurrencyType), currency.Key);
                SetCost(currency.Value, null, type, currency.Value <= 0);
                return;
            }
            SetCost(0, null, CurrencyType.Null, true);
        }

        /// <summary>Shows the amount (or the given text instead) in the currency; 0 when free.</summary>
        public void SetCost(double amount, string text, CurrencyType currency, bool isFree)
        {
            if (prestigeCurrencyIcon != null)
            {
                prestigeCurrencyIcon.SetActive(currency == CurrencyType.Prestige);
            }
            if (costLabel != null)
            {
                costLabel.text = text ?? MathTools.CreateFriendlyNumString(isFree ? 0 : amount);
            }
        }
    }
}
