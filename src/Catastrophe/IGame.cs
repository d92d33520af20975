/*
 * Exposes to a Ticker the game-wide settings it reads (the damage multiplier, the one-versus-one
 * state, and the animation and damage-number toggles). It also declares the calls a Ticker makes
 * back into the game: slot and ticker lookup, selection, ejection and spending currency.
 */
namespace Catastrophe
{
    /// <summary>
    /// The game as a Ticker (and the gacha popup) sees it.
    /// </summary>
    public interface IGame
    {
        double GlobalDamageMult { get; }
        bool IsInOneVOne { get; }
        bool ShowCatAnimations { get; }
        bool ShowDamageNumbers { get; }

        CatSlotInit FindCatSlot(CatSlotID catSlotID);
        TickerInit FindTickerInit(ActorID actorID);
        void SelectTickerAsActive(Ticker activeTicker);
        void ForgetAboutTicker(Ticker ticker);
        void ShowUpgradeIcons();
        void CatEject(CatSlotID catSlotID, bool ownSlotAfterEject, bool endOfQuestEject, bool spendHCToEject, out CatInstance ejectedCatInstance);
        void SubtractCurrency(CurrencyType currencyType, double amount, string analyticItemID = null);
    }
}
