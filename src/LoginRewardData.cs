using System.Collections.Generic;
using Quavarel;

/// <summary>
/// What one day of a login set gives (StaticData/LoginRewards).
/// </summary>
public class LoginRewardData
{
    public string ID;
    public List<KoReward> rewards = new List<KoReward>();
}
