using System;
using Catastrophe;
using Quavarel.UI;

namespace Quavarel
{
    /// <summary>
    /// The game's view of the UI root: the UI managers and the HUD that MainGame keeps up to date.
    /// </summary>
    public interface IGlobalUI
    {
        IUIManager FullscreenUI { get; }
        IUIManager MainUI { get; }
        IUIManager CombatUI { get; }

        IGlobalButtonHandler ButtonHandler { set; }
        CatUI SelectedCatUI { get; }
        bool HasCatBooster { get; }

        double SoftFunds { set; }
        double HardFunds { set; }
        double PrestigeFunds { set; }
        double AverageDPS { set; }
        PurchaseScaleMode PurchaseScale { set; }
        int PurchasableSlots { set; }
        int LocationNumber { set; }
        int DogNumber { set; }
        int DogCount { set; }
        float ProgressBarWidthPercent { set; }
        float BossTimeRemaining { set; }
        float DuelTimePercentage { set; }
        float DuelTimeSeconds { set; }
        HPBarMode HPMode { set; }
        double SecondsAway { set; }
        bool IsUIDisabledOrTimeStopped { set; }
        bool ShowNoInternet { set; }
        bool ShowOfflineEarningsButton { set; }

        void SetGame(MainGame game);
        void CheckCurrencyCounters();
        void BossButtonState(bool visible, bool interactable);
        void SetGroupHP(double remaining, double total, HPAnimStyle style);
        void SetIndividualHP(int barIndex, double remaining, double total, HPAnimStyle style, int enemyIndex);
        void ShowHPBar(int barIndex, bool show);
        void ShowDeadCatDialog(TickerSave deadCat);
        void OpenWelcomeBackScreen();
        /// <summary>Shows the duel intro: onStart at once, onSetupFinished when the intro ends.</summary>
        void PresentDuel(Action onStart, Action onSetupFinished, string catSpriteID, string enemySpriteID);
        /// <summary>Shows the duel outcome, then calls onOutroFinished.</summary>
        void FinishDuel(bool catWon, Action onOutroFinished);
    }
}
