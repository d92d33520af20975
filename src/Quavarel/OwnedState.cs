namespace Quavarel
{
    /// <summary>
    /// Whether the player owns a purchasable thing.
    /// </summary>
    public enum OwnedState
    {
        Unpurchased,
        Purchased
    }
}
