using System.Collections.Generic;

/// <summary>
/// A run of daily login rewards (StaticData/LoginSets): one reward id per day, in order.
/// </summary>
public class LoginSetData
{
    public string id;
    public List<string> rewardIDs = new List<string>();
}
