using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// Turns a cat's attacks into damage. SetDamageProfile queues a hit; on the next Update the hit
    /// lands on the enemies through its Ticker, and the trample share of it is added to the
    /// trample pool that hits the enemies behind.
    /// </summary>
    public class DamageDealer : ITriggerDamage
    {
        private struct Hit
        {
            public ActionID action;
            public double damage;
            public double trampleScaler;
        }

        private readonly Ticker mTicker;
        private readonly float mMultiWeight;
        private readonly List<Hit> mPending = new List<Hit>();

        /// <summary>Counts the enemies this cat has seen die.</summary>
        public int EnemyIndex { get; set; }

        public DamageDealer(Ticker ticker, float multiWeight)
        {
            mTicker = ticker;
            mMultiWeight = multiWeight;
        }

        public void SetDamageProfile(ActionID actionID, double damage, double trampleScaler, string name, bool isReady)
        {
            mPending.Add(new Hit { action = actionID, damage = damage, trampleScaler = trampleScaler });
        }

        public void CancelDamageFromAction(ActionID actionID)
        {
            mPending.RemoveAll(hit => hit.action == actionID);
        }

        /// <summary>
        /// Lands the queued hits. A multi-hit cat (multiWeight above 1) strikes in that many parts;
        /// later parts reach the enemies the first part hit.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (mPending.Count == 0)
            {
                return;
            }
            List<Hit> hits = new List<Hit>(mPending);
            mPending.Clear();
            int parts = mMultiWeight > 1 ? (int)mMultiWeight : 1;
            for (int i = 0; i < hits.Count; i++)
            {
                Hit hit = hits[i];
                mTicker.SetLastActionTriggered(hit.action);
                for (int part = 0; part < parts; part++)
                {
                    mTicker.DamageAction(hit.action, hit.damage / parts, part);
                }
                if (hit.trampleScaler > 0)
                {
                    KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.TrampleDamage, hit.damage * hit.trampleScaler);
                }
            }
        }
    }
}
