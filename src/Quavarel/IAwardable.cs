namespace Quavarel
{
    /// <summary>
    /// Something a reward manager can give: a category (a RewardCategory name), the item it names
    /// and an amount carried as the string Value.
    /// </summary>
    public interface IAwardable
    {
        string ID { get; }
        string Category { get; }
        string Item { get; }
        string Value { get; }
        double Quantity { get; }
        string Context { get; }
    }
}
