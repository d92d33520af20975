namespace Quavarel
{
    /// <summary>
    /// The outcome of KoPRManager.ClaimRewardCode.
    /// </summary>
    public enum KoRedeemCodeResult
    {
        Unknown,
        Successful,
        AlreadyClaimed,
        Expired,
        RequiresInternet,
        CouldNotFind
    }
}
