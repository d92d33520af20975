/*
 * Declares the calls a cat card makes on its handler; only ClickForUpgrade's bool and
 * ClickForCatEject's out cat hand a result back, every other call returns nothing.
 */
namespace Catastrophe
{
    /// <summary>
    /// What a cat card's buttons ask of its Ticker.
    /// </summary>
    public interface ITickerButtonHandler
    {
        Ticker GetTicker();
        void ClickToSelect();
        void ClickForProfit();
        void ClickForTapAction();
        bool ClickForUpgrade(Quavarel.PurchaseScaleMode scaleMode, bool autoRepeat);
        void ClickForBonusPanel();
        void ClickForCloseBonusPanel();
        void ClickForCatEject(out CatInstance ejectedCatInstance);
        void ClickForRevive(bool deductCurrency);
        void NeedAllPurchaseScale(bool needAll);
    }
}
