/*
 * Holds one enemy's figures. Health, gold and damage are Modifier results, fixed facts come from
 * its EnemyData, and an optional wave entry can replace its gacha loot. Update takes the frame
 * time and the cats' tickers and runs an attack clock, which Attack drains one delay at a time.
 * The chosen ticker stays the target until it dies or ForgetAboutTicker drops it.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// One enemy of the current wave: its share of the wave's health and gold (as modifiers) and
    /// the damage taken so far. Where the location lets enemies fight back, it hits one living cat
    /// every attackDelay seconds.
    /// </summary>
    public class EnemyInstance
    {
        private readonly EnemyData data;
        private float mAttackTimer;
        /// <summary>
        /// The cat it keeps hitting; null before the first attack and after that cat is forgotten.
        /// </summary>
        private Ticker mTarget;

        public Modifier healthModifier = Modifier.Identity();
        public Modifier goldModifier = Modifier.Identity();
        public Modifier damageModifier = Modifier.Identity();
        public int diamonds;
        public ActorPosition actorPosition;
        public double damageReceived;
        public bool hasPerformedDeathActions;

        public EnemyWaveData.EnemyEntry Override { get; set; }
        public IDogUI DogUI { get; set; }

        public EnemyInstance(EnemyData data)
        {
            this.data = data;
        }

        public string name { get { return data.name; } }
        public EnemyType enemyType { get { return data.enemyType; } }
        public ActorID resourceID { get { return data.resourceID; } }
        public string fullSpriteID { get { return data.fullSpriteID; } }
        public int eventCurrency { get { return data.eventCurrency; } }
        public string globalMod { get { return data.globalMod; } }
        public float sizeScale { get { return data.sizeScale; } }
        public float scaleWeight { get { return data.scaleWeight; } }

        public string gachaLoot
        {
            // The wave entry's loot wins when it names one; otherwise the enemy data's loot is
            // used.
            get { return Override != null && Override.gachaLoot != null ? Override.gachaLoot : data.gachaLoot; }
        }

        public bool? blockGachaOverride
        {
            get { return Override != null ? Override.blockGachaOverride : null; }
        }

        public double TotalHealth { get { return healthModifier.Result; } }
        /// <summary>
        /// Goes negative on overkill: 100 health after 130 damage leaves -30.
        /// </summary>
        public double HealthRemaining { get { return TotalHealth - damageReceived; } }
        /// <summary>
        /// Exactly 0 remaining counts as dead.
        /// </summary>
        public bool IsAlive { get { return HealthRemaining > 0; } }
        public double Gold { get { return goldModifier.Result; } }

        public bool IsBoss
        {
            get { return KoSingletonManager<CharacterManager>.Get.IsEnemyABoss(data); }
        }

        public bool IsInFaction(EnemyFaction faction)
        {
            return data.factions.Contains(faction);
        }

        public void Update(float deltaTime, List<Ticker> tickers)
        {
            // A delay of 0 or less means the enemy never attacks, and it also keeps the while loop
            // below from running forever.
            if (!IsAlive || data.attackDelay <= 0)
            {
                return;
            }
            LocationData location = KoSingletonManager<LocationManager>.Get.Location;
            // Bosses follow the location's boss flag and other enemies its enemy flag; while
            // attacks are off, the clock does not advance.
            if (location == null || !(IsBoss ? location.canBossesAttack : location.canEnemiesAttack))
            {
                return;
            }
            mAttackTimer += deltaTime;
            // A long frame can give several attacks: delay 2 and clock 0.5 plus deltaTime 4 makes
            // 4.5, which gives two attacks and leaves 0.5.
            while (mAttackTimer >= data.attackDelay)
            {
                mAttackTimer -= data.attackDelay;
                Attack(tickers);
            }
        }

        /// <summary>Hits the cat it already fights, or a living cat picked at random.</summary>
        private void Attack(List<Ticker> tickers)
        {
            // A new target is drawn only when there is none or the current one has died.
            if (mTarget == null || mTarget.IsDead)
            {
                List<Ticker> alive = new List<Ticker>();
                List<int> weights = new List<int>();
                for (int i = 0; i < tickers.Count; i++)
                {
                    if (!tickers[i].IsDead)
                    {
                        alive.Add(tickers[i]);
                        // A weight of 1 each gives every living cat the same chance.
                        weights.Add(1);
                    }
                }
                // With no living cat, the attack is used up and no one is hit.
                mTarget = alive.Count > 0 ? MathTools.GetRandom(alive, weights) : null;
            }
            if (mTarget != null)
            {
                mTarget.ReceiveEnemyDamage(damageModifier.Result, this);
            }
        }

        public void ForgetAboutTicker(Ticker ticker)
        {
            // Only the matching target is cleared, so the next attack picks a new one.
            if (mTarget == ticker)
            {
                mTarget = null;
            }
        }

        /// <summary>Moves the attack clock on, as if the seconds had passed.</summary>
        public void CheatAddSeconds(float seconds)
        {
            // The next Update spends the added time, and if attacks are allowed it may fire
            // several at once.
            mAttackTimer += seconds;
        }
    }
}
