/// <summary>
/// The owner's state that decides whether a cat's buff counts (see CatBuff.IsUsable).
/// </summary>
public class BuffArguments
{
    public int stars;
    public bool isAlive = true;
    public bool isInCombat;
    public bool isInInventory;
}
