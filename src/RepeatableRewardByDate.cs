using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Store;

/// <summary>
/// A purchase whose rewards can be claimed once per calendar day for the item's Scope in days,
/// counted from the purchase day (e.g. a 30 day membership). Rewards flagged "NotRepeatable" are
/// given at purchase and are not part of it.
/// </summary>
public class RepeatableRewardByDate : IRepeatableReward
{
    public string ID { get; set; }
    public DateTime PurchaseDate { get; set; }
    public DateTime LastClaimDate { get; set; }
    public int Days { get; set; }
    public int UsesRemaining { get; set; }
    public KoReward[] Content { get; set; }

    public RepeatableRewardByDate()
    {
    }

    public RepeatableRewardByDate(KoPurchaseItem item)
    {
        ID = item.ID;
        PurchaseDate = DateTime.Now;
        Days = UsesRemaining = (int)Math.Max(1, item.Scope);

        List<KoReward> content = new List<KoReward>();
        for (int i = 0; item.Rewards != null && i < item.Rewards.Count; i++)
        {
            if (item.Rewards[i].GetMetaData("NotRepeatable") != "TRUE")
            {
                content.Add(item.Rewards[i]);
            }
        }
        Content = content.ToArray();
    }

    /// <summary>
    /// Midnight after the last claimable day.
    /// </summary>
    public DateTime ExpireDate
    {
        get { return PurchaseDate.Date.AddDays(Days); }
    }

    public bool IsExpired
    {
        get { return UsesRemaining <= 0 || DateTime.Now >= ExpireDate; }
    }

    public bool IsClaimableNow()
    {
        return !IsExpired && LastClaimDate.Date < DateTime.Now.Date;
    }

    public IEnumerable<IAwardable> Claim()
    {
        LastClaimDate = DateTime.Now;
        UsesRemaining--;
        List<IAwardable> rewards = new List<IAwardable>();
        for (int i = 0; i < Content.Length; i++)
        {
            rewards.Add(Content[i]);
        }
        return rewards;
    }
}
