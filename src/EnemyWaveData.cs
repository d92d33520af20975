using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel.Managers;

/// <summary>
/// A group of enemies that spawns together (StaticData/EnemyWaves), each at its own place.
/// </summary>
[Serializable]
public class EnemyWaveData
{
    /// <summary>One enemy of the wave; its gachaLoot and blockGachaOverride, when set, replace the enemy's.</summary>
    [Serializable]
    public class EnemyEntry
    {
        public string enemyID;
        public ActorPosition position;
        public string gachaLoot;
        public bool? blockGachaOverride;
    }

    public string id;
    public bool isUsableAsDefaultWave;
    public List<EnemyEntry> enemyEntries = new List<EnemyEntry>();

    public bool HasBossEnemy()
    {
        CharacterManager characters = KoSingletonManager<CharacterManager>.Get;
        for (int i = 0; i < enemyEntries.Count; i++)
        {
            EnemyData enemy = characters.GetEnemyData(enemyEntries[i].enemyID);
            if (enemy != null && characters.IsEnemyABoss(enemy))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>A jackpot enemy carries the ChanceJackpot global mod.</summary>
    public bool HasJackpotEnemy()
    {
        CharacterManager characters = KoSingletonManager<CharacterManager>.Get;
        for (int i = 0; i < enemyEntries.Count; i++)
        {
            EnemyData enemy = characters.GetEnemyData(enemyEntries[i].enemyID);
            if (enemy != null && enemy.globalMod == ModifierManager.CHANCE_JACKPOT_ENEMY)
            {
                return true;
            }
        }
        return false;
    }
}
