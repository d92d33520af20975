namespace Catastrophe
{
    /// <summary>
    /// Prefabs loaded by name; the value's name is the prefab's name.
    /// </summary>
    public enum PrefabID
    {
        CollectableCoin = 0,
        CollectableDiamond,
        CollectablePumpkin,
        CoinStacks2,
        CoinStackSensor,
        EnemyCoinEffect,
        BossCoinEffect,
        JackpotCoinEffectBronze,
        JackpotCoinEffectSilver,
        JackpotCoinEffectGold,
        HitFX,
        SpawnFX,
        RewardBox,
        CatBox01,
    }
}
