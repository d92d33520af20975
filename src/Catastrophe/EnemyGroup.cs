/*
 * Sums health and gold over the wave's enemies, either all of them or only bosses, and picks
 * attack targets among the living ones. Dispose removes each UI from the screen, unlinks every
 * enemy from its UI and empties both lists.
 */
using System;
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// The enemies of the current wave and the UI that shows them (ui[i] draws enemies[i]).
    /// </summary>
    public class EnemyGroup : IDisposable
    {
        public List<EnemyInstance> enemies = new List<EnemyInstance>();
        public List<IDogUI> ui = new List<IDogUI>();
        public bool hasGivenRewards;

        public EnemyInstance FirstAliveEnemy
        {
            // List.Find gives null when no enemy is alive, so callers get null once the wave is
            // cleared.
            get { return enemies.Find(e => e.IsAlive); }
        }

        public double TotalHealth
        {
            get { return Sum(e => e.TotalHealth, false); }
        }

        public double HealthRemaining
        {
            // Negative remaining health from overkill counts as 0, so an enemy at -30 does not
            // hide another's 50; the group shows 50.
            get { return Sum(e => Math.Max(0, e.HealthRemaining), false); }
        }

        public double Gold
        {
            get { return Sum(e => e.Gold, false); }
        }

        public double TotalBossHealth
        {
            get { return Sum(e => e.TotalHealth, true); }
        }

        public double BossHealthRemaining
        {
            get { return Sum(e => Math.Max(0, e.HealthRemaining), true); }
        }

        /// <summary>The biggest scale weight among the enemies, which sizes the group on screen.</summary>
        public double LargestScaledWeight
        {
            get
            {
                // Starting at 0 means an empty group gives 0 and negative weights never win.
                double largest = 0;
                for (int i = 0; i < enemies.Count; i++)
                {
                    largest = Math.Max(largest, enemies[i].scaleWeight);
                }
                return largest;
            }
        }

        private double Sum(Func<EnemyInstance, double> value, bool bossesOnly)
        {
            double total = 0;
            for (int i = 0; i < enemies.Count; i++)
            {
                // With bossesOnly false every enemy counts; with true only those that IsBoss
                // accepts.
                if (!bossesOnly || enemies[i].IsBoss)
                {
                    total += value(enemies[i]);
                }
            }
            return total;
        }

        /// <summary>All living enemies, or just the first living one.</summary>
        public List<EnemyInstance> GetEnemiesForTarget(PreferredTarget target)
        {
            List<EnemyInstance> targets = new List<EnemyInstance>();
            for (int i = 0; i < enemies.Count; i++)
            {
                if (enemies[i].IsAlive)
                {
                    targets.Add(enemies[i]);
                    // NoPreference stops at the first living enemy, so the list holds at most one;
                    // any other value collects every living enemy.
                    if (target == PreferredTarget.NoPreference)
                    {
                        break;
                    }
                }
            }
            return targets;
        }

        /// <summary>Takes the group's enemies off the screen and drops them.</summary>
        public void Dispose()
        {
            if (ui != null)
            {
                for (int i = 0; i < ui.Count; i++)
                {
                    if (ui[i] != null)
                    {
                        // For a DogUI whose death animation already runs, this call does nothing,
                        // since RemoveFromContainer only acts while it is still in the arena.
                        ui[i].RemoveFromContainer();
                    }
                }
                ui.Clear();
            }
            for (int i = 0; i < enemies.Count; i++)
            {
                // Clearing each link stops an enemy that is still held elsewhere from pointing at
                // a UI that was just removed.
                enemies[i].DogUI = null;
            }
            enemies.Clear();
        }
    }
}
