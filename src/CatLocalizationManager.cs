using System;
using System.Collections.Generic;
using Quavarel.Managers;

/// <summary>
/// The game's localisation manager: the framework's, plus the game's amount placeholders.
/// </summary>
public class CatLocalizationManager : KoLocalizationManager
{
    public static new CatLocalizationManager Get
    {
        get { return KoSingletonManager<KoLocalizationManager>.Get as CatLocalizationManager; }
    }

    public bool IsEnglish
    {
        get { return CurrentLanguage == "English"; }
    }

    /// <summary>
    /// Adds a buff value's placeholders: {amount}, {amountx1}, {amountx10}, {amountx100},
    /// {amountd1}, {amountd2} and the same for its absolute value; with withCompound also the
    /// offset from 1 ({compound}…, e.g. 1.25 gives compoundx100 "25") and its absolute value. The
    /// key names are the given prefixes.
    /// </summary>
    public static void AddAmountReplacements(double value, ref Dictionary<string, string> replacements, string amountKey = "amount", string absAmountKey = "absAmount", string compoundKey = "compound", string absCompoundKey = "absCompound", bool withCompound = true)
    {
        AddScaled(replacements, amountKey, value);
        AddScaled(replacements, absAmountKey, Math.Abs(value));
        if (withCompound)
        {
            AddScaled(replacements, compoundKey, value - 1);
            AddScaled(replacements, absCompoundKey, Math.Abs(value - 1));
        }
    }

    private static void AddScaled(Dictionary<string, string> replacements, string key, double value)
    {
        replacements[key] = value.ToString("N0");
        replacements[key + "x1"] = value.ToString("N0");
        replacements[key + "x10"] = (value * 10).ToString("N0");
        replacements[key + "x100"] = (value * 100).ToString("N0");
        replacements[key + "d1"] = value.ToString("0.0");
        replacements[key + "d2"] = value.ToString("0.00");
    }
}
