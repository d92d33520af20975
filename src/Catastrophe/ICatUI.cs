/*
 * Declares what a cat's Ticker needs from the card and arena figure that show it. Write-only
 * properties push stats and flags to the display, while the readable ones (Level, Stars, damage,
 * health, readiness, position) also let the Ticker read them back. Cards can be grouped through
 * AddUI, RemoveUI and HasUI, and upgrade offers are set per PurchaseScaleMode.
 */
using System.Collections.Generic;
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A cat's card and arena figure as its Ticker drives them.
    /// </summary>
    public interface ICatUI
    {
        GameObject gameObject { get; }
        ITickerButtonHandler ButtonHandler { get; set; }

        string Name { set; }
        CatData CurCat { set; }
        CatType CatType { set; }
        CatRarity Rarity { set; }
        CatSlotID SlotID { set; }
        int Level { get; set; }
        int MaxLevel { set; }
        int Stars { get; set; }
        string UnlockedLabelText { set; }

        /// <summary>
        /// The damage values, NormalDPS and OutputProgress can be read back from the card, while
        /// the output amount and the timers are only pushed to it.
        /// </summary>
        double NormalDamage { get; set; }
        double CritDamage { get; set; }
        double NormalDPS { get; set; }
        double OutputAmount { set; }
        float OutputProgress { get; set; }
        double TimeRemaining { set; }
        double Timer { set; }

        /// <summary>
        /// MaxHealth, DeadTime and ReviveCost can be read back, while current health and the dead
        /// flag are only pushed.
        /// </summary>
        double MaxHealth { get; set; }
        double CurrHealth { set; }
        double DeadTime { get; set; }
        double ReviveCost { get; set; }
        bool IsDead { set; }

        bool IsUpgrade { set; }
        bool HasSlotBonuses { set; }
        bool CanPerformTutorials { set; }
        bool CatSelected { set; }
        bool IsInDuel { set; }
        bool IsAllowedToPerformTapAction { set; }
        bool ReadyForTapAction { set; }
        bool IsReady { get; }
        bool IsTickerVisible { get; }
        Vector2 FlatPosition { get; }

        void SetTickerInit(TickerInit init);
        void SetActorID(ActorID actorID);
        void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim = false);
        void StartDead(bool isDead = true);
        void Kill();
        void ShutDown();
        void RemoveFromContainer();
        void SetToBlank();
        void AddUI(ICatUI ui);
        void RemoveUI(ICatUI ui);
        bool HasUI(ICatUI catUI);

        /// <summary>
        /// The upgrade cost, the button state and the DPS gain are each given for one
        /// PurchaseScaleMode, so the offer of each scale mode is set separately.
        /// </summary>
        void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled);
        void SetUpgradeButtonEnabled(PurchaseScaleMode scaleMode, bool active);
        void SetDPSDiff(PurchaseScaleMode scaleMode, double diff);
        void UpgradePurchased();
        void AbilityAffordable(bool affordable);
        void SetupAbilites(List<CatBonus> bonuses, TickerSave save);
        void SetBonusActive(int bonusIndex, bool active);
        void SetupForSkillTutorial();
        void UpdatePowerTimer(double secondsRemaining);

        /// <summary>
        /// A card holds a damage trigger from SetUpDamageTrigger until ForgetAbout. PerformAction
        /// runs an action with such a trigger and is also handed an IActionComplete.
        /// </summary>
        void SetUpDamageTrigger(ITriggerDamage damageTrigger);
        void ForgetAbout(ITriggerDamage triggerDamage);
        void PerformAction(ActionID action, ITriggerDamage trigger, IActionComplete actionEnder);
        void PerformZeroAttacks();
        void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex);
        void SetDamagedEnemies(List<IDogUI> damagedEnemies);
        float GetCritAnimDuration();
    }
}
