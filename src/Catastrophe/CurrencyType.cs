namespace Catastrophe
{
    /// <summary>
    /// Every currency the player holds, including the timers and the pending damage that are kept
    /// as currencies.
    /// </summary>
    public enum CurrencyType
    {
        Null = 0,
        Soft,
        Hard,
        Prestige,
        Enhance,
        Event,
        AdCurrency,
        OfflineSoft,
        OfflineHard,
        TrampleDamage,
        CommonPoints,
        CommonTimer,
        CommonRechargeTimer,
        PremiumTimer,
    }
}
