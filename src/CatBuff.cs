/*
 * Describes one buff a cat carries: its ID, localization keys, sprite, and an array of optional
 * values indexed by star, with the shared BuffData definition fetched lazily from ModifierManager.
 * Lookups turn a star count into a zero-based index, so N stars reads entry N-1. ShowBuff and
 * IsUsable combine that value check with BuffData flags to decide whether the buff is shown or
 * applies in a given situation. ValidateData and ValidateBuff pick a sign and a range from the
 * buff ID and the boost operator. They scan every level value, then search the first language's
 * description for placeholders that do not fit the operator, appending messages to lists the
 * caller passes in.
 */
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Newtonsoft.Json;
using Quavarel.Managers;
using Quavarel.Utils;
using Quavarel.Diagnostics;
using Catastrophe;

public struct CatBuff : ICloneable
{
    #region Fields
    // SERIALIZATION
    public string buffID;
    public string titleLoc;
    public string descriptionLoc;
    public string spriteID;
    public string atlasID;
    /// <summary>
    /// Index 0 holds the one-star value. An entry without a value makes the lookup methods return
    /// their fallback, and makes ShowBuff and IsUsable report false for that star.
    /// </summary>
    public KoNullable<double>[] buffValueAtLevel;

    // IMPLEMENTATION
    private WeakReference _buffData;
    #endregion

    #region Constructors
    /// <summary>
    /// Copies every serialized field and gives the copy its own clone of buffValueAtLevel, so
    /// replacing entries in one array does not affect the other. The BuffData cache starts empty
    /// and is fetched again on first use.
    /// </summary>
    public CatBuff(CatBuff other)
    {
        this.buffID = other.buffID;
        this.titleLoc = other.titleLoc;
        this.descriptionLoc = other.descriptionLoc;
        this.spriteID = other.spriteID;
        this.atlasID = other.atlasID;
        this.buffValueAtLevel = (KoNullable<double>[])other.buffValueAtLevel.Clone();
        this._buffData = null;
    }
    #endregion

    #region Accessors
    /// <summary>
    /// The BuffData is held through a WeakReference, so this cache does not keep it alive. When the
    /// reference is unset, collected or holds null, the getter asks ModifierManager for buffID
    /// again. If that lookup returns null, the property returns null and the fetch is repeated on
    /// every access.
    /// </summary>
    [JsonIgnore]
    public BuffData Buff
    {
        get
        {
            if (_buffData == null || !_buffData.IsAlive || _buffData.Target == null)
            {
                _buffData = new WeakReference(KoSingletonManager<ModifierManager>.Get.GetBuffData(buffID));
            }
            return _buffData.Target as BuffData;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Both Clone paths go through the copy constructor, so the boxed ICloneable copy also gets its
    /// own value array.
    /// </summary>
    object ICloneable.Clone()
    {
        return new CatBuff(this);
    }

    public CatBuff Clone()
    {
        return new CatBuff(this);
    }

    /// <summary>
    /// Turns a one-based star count into an index by subtracting one, so 3 stars reads
    /// buffValueAtLevel[2]. Zero stars is logged as a likely mix-up with an index and read as one
    /// star.
    /// </summary>
    public double GetBuffValueByNumStars(int stars, double fallback = 0)
    {
        if (stars == 0)
        {
            UnityEngine.Debug.LogError("Num Stars is zero, is this star index instead?");
            stars = 1;
        }
        return GetBuffValueByStarIndex(stars - 1, fallback);
    }

    /// <summary>
    /// Index 5 is logged and read as index 4, which covers a five-star count passed where an index
    /// is expected. Fallback is returned when the array is null, too short, or the entry has no
    /// value; index 2 on a four-entry array whose third entry is empty yields fallback.
    /// </summary>
    public double GetBuffValueByStarIndex(int index, double fallback = 0)
    {
        double result = fallback;

        if (index == 5)
        {
            UnityEngine.Debug.LogError("Star Index is 5, is this num stars instead?");
            index = 4;
        }

        if (buffValueAtLevel != null && buffValueAtLevel.Length > index)
        {
            result = buffValueAtLevel[index].HasValue ? buffValueAtLevel[index].Value : fallback;
        }

        return result;
    }

    /// <summary>
    /// Takes a star count and turns it into an index clamped at zero, so 0 and 1 stars both check
    /// entry 0. Returns true only when that entry has a value and the BuffData is found.
    /// </summary>
    public bool ShowBuff(int star)
    {
        bool doesContribute = true;

        star = UnityEngine.Mathf.Max(star - 1, 0);

        doesContribute &= buffValueAtLevel.Length >= star && buffValueAtLevel[star].HasValue;
        doesContribute &= Buff != null;

        return doesContribute;
    }

    /// <summary>
    /// Requires a value for the star count and a BuffData, then filters by flags. A dead owner also
    /// needs AllowWhileDead. When the owner is in combat and in the inventory at once, either
    /// ActiveInCombat or ActiveInInventory is enough. In only one of them, that one flag is needed,
    /// and in neither, no activity flag is checked. A living owner in combat with a buff flagged
    /// only ActiveInInventory is not usable.
    /// </summary>
    public bool IsUsable(BuffArguments arguments)
    {
        bool doesContribute = true;
        // A star count below 1 is treated as 1, so the lookup below starts at index 0.
        arguments.stars = UnityEngine.Mathf.Max(arguments.stars, 1);

        doesContribute &= buffValueAtLevel.Length >= arguments.stars && buffValueAtLevel[arguments.stars - 1].HasValue;
        doesContribute &= Buff != null;
        if (doesContribute && !arguments.isAlive)
        {
            doesContribute &= (Buff.flags & BuffFlags.AllowWhileDead) != 0;
        }
        if (doesContribute)
        {
            if (arguments.isInCombat && arguments.isInInventory)
            {
                doesContribute &= ((Buff.flags & BuffFlags.ActiveInCombat) != 0) || ((Buff.flags & BuffFlags.ActiveInInventory) != 0);
            }
            else if (arguments.isInCombat)
            {
                doesContribute &= ((Buff.flags & BuffFlags.ActiveInCombat) != 0);
            }
            else if (arguments.isInInventory)
            {
                doesContribute &= ((Buff.flags & BuffFlags.ActiveInInventory) != 0);
            }
        }

        return doesContribute;
    }

    /// <summary>
    /// Null lists are replaced with new ones so messages can be appended, and existing entries are
    /// kept. The result is true when either list holds anything afterwards, including entries that
    /// were there before the call.
    /// </summary>
    public bool ValidateData(ref List<string> errors, ref List<string> warnings, List<LanguageData> langData, string ownerStr)
    {
        if (errors == null)
        {
            errors = new List<string>();
        }
        if (warnings == null)
        {
            warnings = new List<string>();
        }

        // Each listed ID fixes whether its values are expected to be positive (true) or negative
        // (false), and buff_self_trample_scaler also passes its own 0 to 20 range. buff_do_nothing
        // is skipped. An unlisted ID is only logged and adds no message, so it leaves the return
        // value unchanged.
        switch (buffID)
        {
            case "buff_ability_soft_currency_increase_cooldown_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_all_level_cost":
                ValidateBuff(ref errors, ref warnings, langData, false, ownerStr);
                break;
            case "buff_cat_health_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_chance_jackpot":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_close_autoclickassaultrare":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_close_autoclickassaultunc":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_close_autoclickrare":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_close_autoclickunc":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_close_normal_time_offsetunc":
                ValidateBuff(ref errors, ref warnings, langData, false, ownerStr);
                break;
            case "buff_close_boss_damageunc":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_close_crit_drops_enemy_gold":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_closeassault_boss_damagerare":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_closeeconomy_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_closenorse_crit_drops_enemy_gold":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_closenorse_crit_time":
                ValidateBuff(ref errors, ref warnings, langData, false, ownerStr);
                break;
            case "buff_crit_dmg_closeassault":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_dmg_closeassaultrare":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_dmg_closeassaultunc":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_drops_enemy_gold":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_on_spawn":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_reset":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_reset_close":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_reset_closerare":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_reset_closeunc":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_crit_reset_norseclose":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_do_nothing":
                break;
            case "buff_damage_closeholiday":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_halloween":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_norse":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_norseclose":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_percent_assault":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_percent_closeassault":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_percent_closeassaultrare":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_percent_closeassaultunc":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_damage_thanksgiving":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_economy_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_freeze_crit":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_global_boss_gold_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_global_crit_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_global_jackpot_gold_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_gold_from_inv":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_halloween_crit_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_holiday_level_cost":
                ValidateBuff(ref errors, ref warnings, langData, false, ownerStr);
                break;
            case "buff_holidayclose_autoclick":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_holidayclose_crit_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_norse_close_crit_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_norse_crit_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_norse_star":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_norseclose_crit_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_prestige_currency":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_self_boss_damage":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_self_crit_mult":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_self_damage":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_self_trample_scaler":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr, 0f, 20f);
                break;
            case "buff_soft_currency":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_support_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_surrounding_levelunc":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            case "buff_thanksgiving_crit_dmg_percent":
                ValidateBuff(ref errors, ref warnings, langData, true, ownerStr);
                break;
            default:
                UnityEngine.Debug.LogError("unhandled case " + buffID);
                break;
        }

        return errors.Count > 0 || warnings.Count > 0;
    }

    public void ValidateBuff(ref List<string> errors, ref List<string> warnings, List<LanguageData> langData, bool positive, string ownerStr, float expectedMin = float.MaxValue, float expectedMax = float.MaxValue)
    {
        // float.MaxValue in either bound means that bound was not supplied, and then both bounds
        // come from the operator and the sign. A positive MultiplicationCompound buff gets 1.01 to
        // 20 and a negative one 0.01 to 0.99, while Toggle gets 1 to 1 whatever the sign. With an
        // unknown operator the error is logged and the bounds keep the values passed in.
        if (expectedMin == float.MaxValue || expectedMax == float.MaxValue)
        {
            switch (Buff.boostData.op)
            {
                case "MultiplicationIncremental":
                    expectedMin = positive ? 0.01f : -20f;
                    expectedMax = positive ? 20f : -0.01f;
                    break;
                case "MultiplicationCompound":
                    expectedMin = positive ? 1.01f : 0.01f;
                    expectedMax = positive ? 20f : 0.99f;
                    break;
                case "Addition":
                    expectedMin = positive ? 0.01f : -20f;
                    // For negative addition the range is -20 to -0.01.
                    expectedMax = positive ? 100f : -0.01f;
                    break;
                case "Toggle":
                    expectedMin = 1f;
                    expectedMax = 1f;
                    break;
                default:
                    UnityEngine.Debug.LogError("unknown operator " + Buff.boostData.op);
                    break;
            }
        }


        // Leading zero levels are skipped without a range check, and the first entry that is
        // nonzero or null ends that run. After it, a zero entry is an error and every other entry
        // is range-checked, with null entries passing both bound tests. Values 0, 0, 0.5, 0, 1
        // skip levels 1 and 2, check level 3, report level 4 as zero and check level 5.
        bool allZero = true;
        for (int i = 0; i < buffValueAtLevel.Length; ++i)
        {
            bool isCheckable = false;

            if (allZero)
            {
                if (buffValueAtLevel[i] != 0 || buffValueAtLevel[i] == null)
                {
                    allZero = false;
                    isCheckable = true;
                }
            }
            else
            {
                if (buffValueAtLevel[i] == 0 && buffValueAtLevel[i] != null)
                {
                    // Messages number levels from 1, so index i is reported as level i + 1,
                    // matching star counts.
                    errors.Add(string.Format("{0}'s buff id {1}'s level {2} buff is 0, which is unexpected except for initial levels", ownerStr, buffID, i + 1));
                }
                else
                {
                    isCheckable = true;
                }
            }

            if (isCheckable)
            {
                if (buffValueAtLevel[i] != null && buffValueAtLevel[i] < expectedMin)
                {
                    errors.Add(string.Format("{0}'s buff id {1}'s level {2} buff is {3} ({4}) which is less than the expected {5}", ownerStr, buffID, i + 1, buffValueAtLevel[i], Buff.boostData.op, expectedMin));
                }

                if (buffValueAtLevel[i] != null && buffValueAtLevel[i] > expectedMax)
                {
                    errors.Add(string.Format("{0}'s buff id {1}'s level {2} buff is {3} ({4}) which is more than the expected {5}", ownerStr, buffID, i + 1, buffValueAtLevel[i], Buff.boostData.op, expectedMax));
                }
            }
        }
        // Still true when every entry was zero or the array is empty, and that case is reported as
        // a single error.
        if (allZero)
        {
            errors.Add(string.Format("{0}'s buff id {1}'s buffs were all zeroes", ownerStr, buffID));
        }


        // Lists description placeholders that do not fit the operator: compound tokens for
        // MultiplicationIncremental and Addition, the d1 and d2 amount tokens for
        // MultiplicationCompound, and every listed amount and compound token for Toggle. An
        // unknown operator is logged and skips the description check.
        List<string> mustNotContain = null;
        switch (Buff.boostData.op)
        {
            case "MultiplicationIncremental":
                mustNotContain = new List<string> { "{compound}", "{compoundx1}", "{compoundx10}", "{compoundx100}", "{absCompound}", "{absCompoundx1}", "{absCompoundx10}", "{absCompoundx100}" };
                break;
            case "MultiplicationCompound":
                mustNotContain = new List<string> { "{absAmountd1}", "{absAmountd2}", "{amountd1}", "{amountd2}" };
                break;
            case "Addition":
                mustNotContain = new List<string> { "{compound}", "{compoundx1}", "{compoundx10}", "{compoundx100}", "{absCompound}", "{absCompoundx1}", "{absCompoundx10}", "{absCompoundx100}" };
                break;
            case "Toggle":
                mustNotContain = new List<string> { "{compound}", "{compoundx1}", "{compoundx10}", "{compoundx100}", "{absCompound}", "{absCompoundx1}", "{absCompoundx10}", "{absCompoundx100}", "{amount}", "{amountx1}", "{amountx10}", "{amountx100}", "{absAmount}", "{absAmountx1}", "{absAmountx10}", "{absAmountx100}", "{absAmountd1}", "{absAmountd2}", "{amountd1}", "{amountd2}" };
                break;
            default:
                UnityEngine.Debug.LogError("unknown operator " + Buff.boostData.op);
                break;
        }

        if (mustNotContain != null)
        {
            CheckDescription(ref errors, ref warnings, langData, mustNotContain, ownerStr);
        }
    }

    private void CheckDescription(ref List<string> errors, ref List<string> warnings, List<LanguageData> langData, List<string> mustNotContain, string ownerStr)
    {
        // Only langData[0]'s text for descriptionLoc is searched. string.Contains is a
        // case-sensitive substring test, and each forbidden token found adds its own error.
        string lookup = langData[0].lookup[descriptionLoc];
        for (int i = 0; i < mustNotContain.Count; ++i)
        {
            if (lookup.Contains(mustNotContain[i]))
            {
                errors.Add(string.Format("{0} has desc {1} containing {2} which is wrong", ownerStr, descriptionLoc, mustNotContain[i]));
            }
        }
    }
    #endregion
}
