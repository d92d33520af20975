namespace Catastrophe
{
    /// <summary>
    /// Kind of enemy; Boss, SuperBoss and HyperBoss count as bosses.
    /// </summary>
    public enum EnemyType
    {
        Regular = 0,
        Minion,
        Boss,
        SuperBoss,
        HyperBoss,
    }
}
