using System.Globalization;
using Quavarel;

/// <summary>
/// One prize of a gacha source: count of the reward type's value (e.g. a CatTier2 Cat0003), drawn
/// by weight. A locked entry can only be drawn once the player has unlocked it.
/// </summary>
public class GachaEntryData
{
    public RewardCategory rewardType;
    public string value;
    public int count = 1;
    public float weight = 1;
    public bool isLocked;

    public static implicit operator KoReward(GachaEntryData entry)
    {
        return new KoReward
        {
            Category = entry.rewardType.ToString(),
            Item = entry.value,
            Value = entry.count.ToString(CultureInfo.InvariantCulture),
            Context = "Gacha"
        };
    }
}
