namespace Catastrophe
{
    /// <summary>
    /// Enemy families; a cat's factionScaler scales its damage against the listed ones.
    /// </summary>
    public enum EnemyFaction
    {
        None = 0,
        Dog,
        Rat,
        Bird,
    }
}
