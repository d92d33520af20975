/*
 * Fills one label per configured currency with the player's balance, reading PlayerInfo on Awake
 * and again whenever "earnedCurrency" or "COMPLETEDPURCHASE" is dispatched. BuyMore either
 * switches to the shop tab at a category or, if that tab is already spawned, asks it to scroll
 * there.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles display logic for the PlayerInfo Singleton class. Refreshes display upon a call to update.
/// </summary>
public class WalletWidget : KoBaseMonoBehaviour, IEventListener
{
    /// <summary>
    /// Inspector entry that links a currency to its label and an optional localization key.
    /// </summary>
    [System.Serializable]
    public struct Currency
    {
        public CurrencyType currencyType;
        public Text label;
        public string localizationKey;
    }

    [SerializeField]
    protected List<Currency> currencies = new List<Currency>()
        {
        new Currency()
        {
            currencyType = CurrencyType.Soft,
        },
        new Currency()
        {
            currencyType = CurrencyType.Hard,
        },
        new Currency()
        {
            currencyType = CurrencyType.AdCurrency,
        },
        new Currency()
        {
            currencyType = CurrencyType.Event,
        },
    };

    protected override void Awake()
    {
        base.Awake();
        // Listeners are registered before the first Refresh, so later balance changes also reach
        // the labels.
        KoEvents.RegisterEventListener("earnedCurrency", this, Refresh);
        KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, Refresh);
        Refresh();
    }

    /// <summary>
    /// Refresh the display with new Currency amounts.
    /// </summary>
    public void Refresh()
    {
        string currencyNumber, currencyScale;
        // A single formatter is reused for every entry in the loop.
        FriendlyNum friendlyNum = new FriendlyNum(false);
        for (int i = 0; i < currencies.Count; ++i)
        {
            var entry = currencies[i];
            if (entry.label)
            {
                // A null or empty key falls back to the generic wallet string.
                string localizationKey = "wallet_currency_generic";
                if (!string.IsNullOrEmpty(entry.localizationKey))
                {
                    localizationKey = entry.localizationKey;
                }

                // The balance is split into number and scale text, which fill the "amount" and
                // "scale" placeholders.
                friendlyNum.CreateString(PlayerInfo.Get.GetCurrency(entry.currencyType), out currencyNumber, out currencyScale);
                entry.label.text = KoLocalizationManager.Get.Translate(localizationKey, new Dictionary<string, string>()
                { 
                    {"amount",  currencyNumber},
                    {"scale", currencyScale},
                });
            }
        }
    }

    /// <summary>
    /// Push to shop tab / category.
    /// </summary>
    /// <param name="category"></param>
    public void BuyMore(int category)
    {
        // If the shop tab is not spawned, the navigation switches to it at the category. Otherwise
        // "scroll_shop" is dispatched so the open shop scrolls there.
        if (GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_shop") == false)
        {
            // category arrives as an int, so inspector button events can pass it, and it is cast
            // to ShopCategory.
            NavigationMenuManager.Get.ForceChangeTabs(NavMenuDestination.Shop, (ShopCategory)category);
        }
        else
        {
            KoEvents.DispatchEvent("scroll_shop", (ShopCategory)category);
        }
    }
}
