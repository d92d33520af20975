using System.Collections.Generic;
using Quavarel;

/// <summary>
/// An inventory item that hands out its rewards again on a schedule until it runs out.
/// </summary>
public interface IRepeatableReward : IItem
{
    string ID { get; }
    int UsesRemaining { get; }
    bool IsExpired { get; }

    bool IsClaimableNow();

    /// <summary>
    /// Uses one claim and returns the rewards it gives.
    /// </summary>
    IEnumerable<IAwardable> Claim();
}
