namespace Quavarel.Store
{
    /// <summary>
    /// How a bought item hands out its rewards: Regular awards them at once, RepeatableByDate puts
    /// them in the inventory as a reward claimable once a day.
    /// </summary>
    public enum KoPurchaseRewardBehaviour
    {
        None,
        Regular,
        RepeatableByDate
    }
}
