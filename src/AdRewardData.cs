/*
 * Ad reward definition for IAwardable: an ability ID with strength, duration and cooldown, plus
 * the awardable identity fields, and a check that the cooldown is not shorter than the duration.
 */
using System.Collections.Generic;
using Quavarel;

public class AdRewardData : IAwardable
{
    public double cooldown = 0;
    public string abilityID;
    public double strength = 0;
    public double duration = 0;

    #region IGivableData Implementaion
    public string ID { get; set; }
    public string Category { get; set; }
    public string Item { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// Quantity is stored in the Value string: the setter writes the number's text, and the getter
    /// parses it back, giving 0 when Value is null or not a number.
    /// </summary>
    public double Quantity
    {
        get
        {
            double value = 0;
            double.TryParse(Value, out value);
            return value;
        }
        set
        {
            Value = value.ToString();
        }
    }
    public Dictionary<string, string> MetaData { get; set; }
    public string Context { get { return "Ad Reward"; } }
    public string TitleID { get; set; }
    public string DescriptionID { get; set; }
    public string SpriteID { get; set; }
    #endregion

    /// <summary>
    /// Null lists are replaced with new ones. Returns true when either list has entries, including
    /// any present before the call. Equal cooldown and duration pass; cooldown 30 with duration 60
    /// adds an error.
    /// </summary>
    public bool ValidateData(ref List<string> errors, ref List<string> warnings)
    {
        if (errors == null)
        {
            errors = new List<string>();
        }
        if (warnings == null)
        {
            warnings = new List<string>();
        }

        if (cooldown < duration)
        {
            errors.Add(string.Format("AdRewardData {0}'s cooldown is {1}, which is less than the duration {2}. It should always be more.", ID, cooldown, duration));
        }

        return errors.Count > 0 || warnings.Count > 0;
    }
}
