using System;

/// <summary>
/// A buff that is on for effectDuration seconds out of every effectCooldown seconds. Entries with
/// both at zero are plain buffs.
/// </summary>
[Serializable]
public class AbilityData : BuffData
{
    public double effectCooldown;
    public double effectDuration;
}
