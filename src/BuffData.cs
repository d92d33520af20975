using System;
using Catastrophe;
using Quavarel.Newtonsoft.Json;

/// <summary>
/// A buff a cat can grant: which boost it applies (boostID, resolved into boostData on load), what
/// it targets ("Self", "Global", "Close", ...) and, for close buffs, how many cats it reaches at
/// each star level.
/// </summary>
[Serializable]
public class BuffData
{
    public string id;
    public string boostID;
    public string target;
    public ActorTrait targetTrait;
    public BuffFlags flags;
    public int? maxAffectedCountLevel1;
    public int? maxAffectedCountLevel2;
    public int? maxAffectedCountLevel3;
    public int? maxAffectedCountLevel4;
    public int? maxAffectedCountLevel5;

    [JsonIgnore]
    public BoostData boostData;

    public BuffData()
    {
    }

    public BuffData(BuffData other)
    {
        id = other.id;
        boostID = other.boostID;
        target = other.target;
        targetTrait = other.targetTrait;
        flags = other.flags;
        maxAffectedCountLevel1 = other.maxAffectedCountLevel1;
        maxAffectedCountLevel2 = other.maxAffectedCountLevel2;
        maxAffectedCountLevel3 = other.maxAffectedCountLevel3;
        maxAffectedCountLevel4 = other.maxAffectedCountLevel4;
        maxAffectedCountLevel5 = other.maxAffectedCountLevel5;
        boostData = other.boostData;
    }

    /// <summary>How many cats the buff reaches at this star count (1 to 5; others clamp).</summary>
    public int? MaxAffectedCount(int stars)
    {
        switch (Math.Max(1, Math.Min(5, stars)))
        {
            case 1: return maxAffectedCountLevel1;
            case 2: return maxAffectedCountLevel2;
            case 3: return maxAffectedCountLevel3;
            case 4: return maxAffectedCountLevel4;
            default: return maxAffectedCountLevel5;
        }
    }
}
