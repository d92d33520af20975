using Quavarel;

/// <summary>
/// Passes repeatable rewards whose claimable-now state equals the given one.
/// </summary>
public class RepeatableRewardClaimableRestriction : IRestriction<IItem>
{
    protected bool claimable;

    public RepeatableRewardClaimableRestriction(bool claimable)
    {
        this.claimable = claimable;
    }

    public bool CanUseItem(IItem item)
    {
        IRepeatableReward reward = item as IRepeatableReward;
        return reward != null && reward.IsClaimableNow() == claimable;
    }
}
