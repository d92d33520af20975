/*
 * Builds damage-per-second breakdown text for one cat or for every active cat, and also handles
 * slot setup, ticker list upkeep and a set of debug actions. Both report builders follow the same
 * path: rebuild a ticker's normal damage, make its hint report current for ModifierManager, read
 * NormalDPS, then turn entries of that report into translated text plus a set of unique bonus
 * lines. Ticker.globalDPSReport is shared static state; each report sets it to empty at the start,
 * appends one line per cat with positive DPS, and sets it back to null before returning.
 * CreateUpdatersAndPopulateUI walks the slot inits in order, building purchase slots for empty
 * ones and Tickers for saved cats, and so fills mTickers, mCatSlotUpdaters and mActiveTicker,
 * which the other methods change. The debug actions return a string, and among them only
 * PauseTickers returns text rather than null.
 */
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Addons.AmazonDeltaSync;
using Quavarel.Utils;

namespace Catastrophe{
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener{

        /// <summary>
        /// Returns a one-element list holding a line of unique bonus texts, a newline, and then
        /// this cat's breakdown. The cat is matched with IsThisYourSave against
        /// selectedCat.tickerSave, and only that ticker's damage is rebuilt. If no ticker matches,
        /// the list holds just an empty string. If one matches but its DPS is not above zero, the
        /// element becomes a single newline, because globalMods is only filled inside the DPS
        /// branch and so the bonus loop has nothing to add.
        /// </summary>
        public List<string> CreateCatDPSReport(CatInstance selectedCat){
            //Ensure base damage is up to date
            Ticker selectedTickerInstance = null;
            for (int i = 0; i < mTickers.Count; i++){
                Ticker candidateTicker = mTickers[i];
                if (candidateTicker.IsThisYourSave(selectedCat.tickerSave)){
                    selectedTickerInstance = candidateTicker;
                    selectedTickerInstance.ForceRebuildNormalDamage();
                    // Stops at the first match, so if several tickers claim the same save, only
                    // the earliest one in mTickers is rebuilt and reported.
                    break;
                }
            }
            List<string> retval = new List<string>() {string.Empty};
            if (selectedTickerInstance != null){
                // globalMods collects category bonus values for this cat through AddBonus and is
                // turned into text after the breakdown. uniqueMults is a HashSet, so identical
                // translated bonus lines appear only once.
                Dictionary<Ticker.HintReportVal, double> globalMods = new Dictionary<Ticker.HintReportVal, double>();
                HashSet<string> uniqueMults = new HashSet<string>();
                // Reset to empty, so during this call the shared report holds only the single line
                // appended below.
                Ticker.globalDPSReport = string.Empty;
                // The order here is kept as written: the report is made current and cleared of
                // bonuses before NormalDPS is read, and the current report is unset only after
                // every key has been read from it.
                ModifierManager.currentCatHintReport = selectedTickerInstance.catHintReport;
                ModifierManager.ClearBonusesFromReport(selectedTickerInstance.catHintReport);

                double dps = selectedTickerInstance.NormalDPS;
                Dictionary<string, string> translateParams = new Dictionary<string, string>();
                if (dps > 0.0d){
                    string numWithUnits, units;
                    // Formats dps through MathTools into two strings that are joined and stored
                    // under DPS. That entry becomes the text after '=' at the end of the cat's
                    // line.
                    MathTools.CreateFriendlyNumString(dps, out numWithUnits, out units);
                    selectedTickerInstance.catHintReport[Ticker.HintReportVal.DPS] = numWithUnits + units;

                    // The name is followed by one space here, unlike the all-cats report, where
                    // the name stands alone in its own column.
                    string catLineReport = string.Format("{0} ",
                        selectedTickerInstance.catHintReport[Ticker.HintReportVal.Name]);

                    // Level and BaseDPS are read by indexer rather than TryGetValue, so this path
                    // expects both keys to be present whenever DPS is positive.
                    translateParams["level"] = selectedTickerInstance.catHintReport[Ticker.HintReportVal.Level].ToString();
                    translateParams["dps"] = selectedTickerInstance.catHintReport[Ticker.HintReportVal.BaseDPS].ToString();
                    string dpsStart = CatLocalizationManager.Get.Translate("tooltip_dps_at_level", translateParams);


                    string catDps = string.Empty;
                    object catObj;
                    double catGlobalPerc = 0;
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.CatSelfDamage,
                        out catObj)){
                        // The stored value is multiplied by 100 and floored, so 0.256 gives 25.
                        // The entry must be a boxed double, or the unboxing cast throws
                        // InvalidCastException.
                        double catSelfPerc = System.Math.Floor((double) catObj * 100.0);
                        translateParams["amount"] = catSelfPerc.ToString();
                        string catSelfDmg = CatLocalizationManager.Get.Translate("tooltip_self_dps_perc", translateParams);
                        if (!string.IsNullOrEmpty(catSelfDmg)){
                            // The self percent is remembered only when its translation is
                            // non-empty. The global increase below subtracts it.
                            catGlobalPerc += catSelfPerc;
                            dpsStart += catSelfDmg;
                        }
                    }

                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.ModUnknown, out catObj)){
                        // An unrecognised modifier is only logged, and the breakdown goes on
                        // without it.
                        Logger.Error("Unhandled mod " + catObj);
                    }

                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.CatDMGModInc, out catObj)){
                        // This increase amount is shown as stored, without the ×100 scaling
                        // applied to self damage and category bonuses. It must also be a boxed
                        // double for the cast.
                        translateParams["amount"] = ((double) catObj).ToString();
                        catDps += " M "+CatLocalizationManager.Get.Translate("tooltip_plus_perc", translateParams);

                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.CatDMGModComp, out catObj)){
                        // The compound value is appended through its own ToString, untranslated.
                        catDps += " " + catObj;
                    }



                    //Global mods
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalDMGModInc,
                        out catObj)){
                        // Worked example: a GlobalDMGModInc of 40 with a self percent of 25 shows
                        // 15. With no self entry, or an empty self translation, catGlobalPerc
                        // stays 0 and the full 40 is shown.
                        translateParams["amount"] = ((double) catObj - catGlobalPerc).ToString();
                        catDps += CatLocalizationManager.Get.Translate("tooltip_plus_perc", translateParams);
                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalDMGModComp,
                        out catObj)){
                        catDps += " " + catObj;
                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.ModPermDMGMult, out catObj)
                    ){
                        translateParams["mult"] = catObj.ToString();
                        // The long form goes into the unique set that is printed above the
                        // breakdown, and the short form is appended inline to this cat's line.
                        // Both use the same mult parameter.
                        uniqueMults.Add(CatLocalizationManager.Get.Translate("tooltip_perm_dps_mult_long", translateParams));
                        catDps += " "+CatLocalizationManager.Get.Translate("tooltip_perm_dps_mult_short", translateParams);
                    }


                    // Speed modifiers are appended to dpsStart as raw, untranslated labels with
                    // their values, and no separator is placed between entries.
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.CatSpeedModInc, out catObj)){
                        dpsStart += "+SPD%=" + catObj;
                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.CatSpeedModComp, out catObj)){
                        dpsStart += "*SPD%=" + catObj;
                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.CatSpeedModSub, out catObj)){
                        dpsStart += "-SPD=" + catObj;
                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalSpeedModInc,
                        out catObj)){
                        dpsStart += "Global +SPD%=" + catObj;
                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalSpeedModComp,
                        out catObj)){
                        dpsStart += "Global *SPD%=" + catObj;
                    }
                    if (selectedTickerInstance.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalSpeedModSub, out catObj)){
                        dpsStart += "Global -SPD=" + catObj;
                    }


                    // Each AddBonus call passes one category key together with the shared
                    // globalMods dictionary. The switch after the breakdown has a matching case
                    // for each of these twelve keys.
                    AddBonus(selectedTickerInstance.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercAssault);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseAssault);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseAssaultRare);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseAssaultUnc);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseEconomy);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseHoliday);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseNorse);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercEconomy);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercHalloween);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercNorse);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercSupport);
                    AddBonus(selectedTickerInstance.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercThanksgiving);

                    // Line shape: the name and a space, then the level text with self and speed
                    // parts, then the damage modifiers, then '=' and the formatted DPS. The same
                    // text is saved under CatReportLineForGlobalDPS and appended to the shared
                    // report.
                    catLineReport += dpsStart + catDps;
                    string total = "=" + selectedTickerInstance.catHintReport[Ticker.HintReportVal.DPS];
                    selectedTickerInstance.catHintReport[Ticker.HintReportVal.CatReportLineForGlobalDPS] =
                        catLineReport + total;
                    retval[0] += catLineReport + total;

                    string globalDPSReport = Ticker.globalDPSReport;
                    Ticker.globalDPSReport = globalDPSReport + catLineReport + total + "\n";
                }
                // Unset on both paths, whether or not the DPS branch ran, after the last read from
                // the report.
                ModifierManager.currentCatHintReport = null;

                foreach (KeyValuePair<Ticker.HintReportVal, double> mod in globalMods){
                    string key = null;
                    // Bonus values are scaled by 100 for display, so 0.5 shows as 50.
                    translateParams["amount"] = (mod.Value*100.0).ToString();
                    switch (mod.Key){
                        case Ticker.HintReportVal.CatDMGPercAssault:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseAssault:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseAssaultRare:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_rare_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseAssaultUnc:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_uncommon_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseEconomy:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_economy", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseHoliday:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_holiday", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseNorse:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_norse", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercEconomy:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_economy", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercHalloween:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_halloween", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercNorse:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_norse", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercSupport:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_support", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercThanksgiving:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_thanksgiving", translateParams);
                            break;
                    default:
                        // Reached only if AddBonus puts a key other than the twelve listed into
                        // globalMods. key then stays null and nothing is added to the set.
                        Logger.Error("unhandled case "+ mod.Key);
                            break;
                    }
                    if (!string.IsNullOrEmpty(key)){
                        uniqueMults.Add(key);
                    }
                }
                globalMods.Clear();

                string substringMultString= string.Empty;
                foreach (string mult in uniqueMults){
                    substringMultString += mult+ " ";
                }
                // Each bonus text is followed by one space, and all of them go on a line above the
                // breakdown. Their order follows HashSet enumeration, which is not defined as
                // insertion order.
                retval[0] = substringMultString + "\n" + retval[0];
                if (retval[0].StartsWith(", ")){
                    retval[0] = retval[0].Substring(2);
                }
                
                // The shared report is set to null, so outside a report call it holds no text.
                Ticker.globalDPSReport = null;
            }

            return retval;
        }

        /// <summary>
        /// Returns four parallel columns: [0] unique bonus texts joined by spaces, [1] cat names,
        /// [2] breakdowns and [3] '=' plus the formatted DPS. Columns 1–3 each get one
        /// newline-terminated row per ticker with DPS above zero, so the nth row in each column
        /// belongs to the same cat. Tickers at or below zero add no rows and no bonus lines.
        /// </summary>
        public List<string> CreateDPSReport(){


            //Ensure base damage is up to date
            for (int i = 0; i < mTickers.Count; i++){
                var ticker = mTickers[i];
                // Every ticker is rebuilt in this first pass before the second loop reads any
                // NormalDPS or report entry.
                ticker.ForceRebuildNormalDamage();
            }
            List<string> retval = new List<string>() {string.Empty, string.Empty, string.Empty, string.Empty};
            Dictionary<Ticker.HintReportVal, double> globalMods = new Dictionary<Ticker.HintReportVal, double>();
            HashSet<string> uniqueMults = new HashSet<string>();
            // Reset once for all cats, so one line per cat with positive DPS accumulates across
            // the loop.
            Ticker.globalDPSReport = string.Empty;
            for (int i = 0; i < mTickers.Count; i++){
                var ticker = mTickers[i];
                // For each ticker, its report is made current and cleared of bonuses before
                // NormalDPS is read, the same order as in the single-cat report.
                ModifierManager.currentCatHintReport = ticker.catHintReport;
                ModifierManager.ClearBonusesFromReport(ticker.catHintReport);
                double dps = ticker.NormalDPS;
                // A fresh parameter map for each ticker keeps one cat's amount or mult entries
                // from carrying into the next cat's translations.
                Dictionary<string, string> translateParams = new Dictionary<string, string>();
                if (dps > 0.0d){
                    string numWithUnits, units;
                    MathTools.CreateFriendlyNumString(dps, out numWithUnits, out units);
                    ticker.catHintReport[Ticker.HintReportVal.DPS] = numWithUnits + units;
                    
                    // There is no trailing space after the name, because the name goes into its
                    // own column.
                    string catLineReport = string.Format("{0}",
                        ticker.catHintReport[Ticker.HintReportVal.Name]);
                    
                    translateParams["level"] = ticker.catHintReport[Ticker.HintReportVal.Level].ToString();
                    translateParams["dps"] = ticker.catHintReport[Ticker.HintReportVal.BaseDPS].ToString();
                    string dpsStart = CatLocalizationManager.Get.Translate("tooltip_dps_at_level", translateParams);
                    
                    
                    string catDps = string.Empty;
                    object catObj;
                    double catGlobalPerc = 0;
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatSelfDamage,
                        out catObj)){
                        double catSelfPerc = System.Math.Floor((double) catObj * 100.0);
                        translateParams["amount"] = catSelfPerc.ToString();
                        string catSelfDmg = CatLocalizationManager.Get.Translate("tooltip_self_dps_perc", translateParams);
                        if (!string.IsNullOrEmpty(catSelfDmg)){
                            catGlobalPerc += catSelfPerc;
                            dpsStart += catSelfDmg;
                        }
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.ModUnknown, out catObj)){
                        Logger.Error("Unhandled mod " + catObj);
                    }
                    
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatDMGModInc, out catObj)){
                        translateParams["amount"] = ((double) catObj).ToString();
                        catDps += " M "+CatLocalizationManager.Get.Translate("tooltip_plus_perc", translateParams);
                        
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatDMGModComp, out catObj)){
                        catDps += " " + catObj;
                    }
                    
                    
                    
                    //Global mods
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalDMGModInc,
                        out catObj)){
                        // As in the single-cat report, the self percent is taken off the global
                        // increase, so 40 with a self percent of 25 shows 15.
                        translateParams["amount"] = ((double) catObj - catGlobalPerc).ToString();
                        catDps += CatLocalizationManager.Get.Translate("tooltip_plus_perc", translateParams);
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalDMGModComp,
                        out catObj)){
                        catDps += " " + catObj;
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.ModPermDMGMult, out catObj)
                    ){
                        translateParams["mult"] = catObj.ToString();
                        uniqueMults.Add(CatLocalizationManager.Get.Translate("tooltip_perm_dps_mult_long", translateParams));
                        catDps += " "+CatLocalizationManager.Get.Translate("tooltip_perm_dps_mult_short", translateParams);
                    }
                    
                    
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatSpeedModInc, out catObj)){
                        dpsStart += "+SPD%=" + catObj;
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatSpeedModComp, out catObj)){
                        dpsStart += "*SPD%=" + catObj;
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatSpeedModSub, out catObj)){
                        dpsStart += "-SPD=" + catObj;
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalSpeedModInc,
                        out catObj)){
                        dpsStart += "Global +SPD%=" + catObj;
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalSpeedModComp,
                        out catObj)){
                        dpsStart += "Global *SPD%=" + catObj;
                    }
                    if (ticker.catHintReport.TryGetValue(Ticker.HintReportVal.GlobalSpeedModSub, out catObj)){
                        dpsStart += "Global -SPD=" + catObj;
                    }
                    
                    
                    AddBonus(ticker.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercAssault);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseAssault);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseAssaultRare);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseAssaultUnc);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseEconomy);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseHoliday);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercCloseNorse);
                    AddBonus(ticker.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercEconomy);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercHalloween);
                    AddBonus(ticker.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercNorse);
                    AddBonus(ticker.catHintReport, globalMods, Ticker.HintReportVal.CatDMGPercSupport);
                    AddBonus(ticker.catHintReport, globalMods,
                        Ticker.HintReportVal.CatDMGPercThanksgiving);

                    // Unlike the single-cat line, the modifiers are folded into dpsStart, so
                    // column 2 holds the whole breakdown.
                    dpsStart += catDps;
                    string total = "="+ticker.catHintReport[Ticker.HintReportVal.DPS];
                    // The stored line joins name, breakdown and total with no separators between
                    // them.
                    ticker.catHintReport[Ticker.HintReportVal.CatReportLineForGlobalDPS] =catLineReport+dpsStart+total;
                    retval[1] += catLineReport+ "\n";
                    retval[2] += dpsStart + "\n";
                    retval[3] += total + "\n";
                    string globalDPSReport = Ticker.globalDPSReport;
                    Ticker.globalDPSReport = globalDPSReport + catLineReport + dpsStart +total+ "\n";
                }
                ModifierManager.currentCatHintReport = null;

                // This runs per ticker over only that ticker's bonuses, because the dictionary is
                // cleared at the end of each iteration. The same translated text from several cats
                // lands only once in uniqueMults.
                foreach (KeyValuePair<Ticker.HintReportVal, double> mod in globalMods){
                    string key = null;
                    translateParams["amount"] = (mod.Value*100.0).ToString();
                    switch (mod.Key){
                        case Ticker.HintReportVal.CatDMGPercAssault:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseAssault:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseAssaultRare:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_rare_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseAssaultUnc:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_uncommon_assault", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseEconomy:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_economy", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseHoliday:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_holiday", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercCloseNorse:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_close_norse", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercEconomy:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_economy", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercHalloween:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_halloween", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercNorse:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_norse", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercSupport:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_support", translateParams);
                            break;
                        case Ticker.HintReportVal.CatDMGPercThanksgiving:
                            key = CatLocalizationManager.Get.Translate("tooltip_glob_dps_thanksgiving", translateParams);
                            break;
                    default:
                        Logger.Error("unhandled case "+ mod.Key);
                            break;
                    }
                    if (!string.IsNullOrEmpty(key)){
                        uniqueMults.Add(key);
                    }
                }
                globalMods.Clear();
            }

            // Only column 0 gets the joined bonus texts, each followed by a space and with no
            // newline.
            foreach (string mult in uniqueMults){
                retval[0] += mult+ " ";
            }
            if (retval[0].StartsWith(", ")){
                retval[0] = retval[0].Substring(2);
            }
            
            Ticker.globalDPSReport = null;
            return retval;
        }

        /// <summary>
        /// Forces the 'modReport_BaseDamage' tuner flag on while the full report is built, then
        /// logs columns 0–2 joined together, leaving out the totals column. Afterwards it restores
        /// the flag to the value it had before the call.
        /// </summary>
        public string LogDPSHint(){
            string DEBUG_ModLogString = "BaseDamage";
            bool selectedValue = QuickTuner.Get("modReport_" + DEBUG_ModLogString, false);
            QuickTuner.Set("modReport_" + DEBUG_ModLogString, true);
            List<string> report = CreateDPSReport();
            Logger.Info(report[0]+report[1]+report[2]);
            QuickTuner.Set("modReport_" + DEBUG_ModLogString, selectedValue);
            return null;
        }

        public string ClearFundsButton()
        {
            // Zeroes five currency types. Others, such as the timer currencies set by the FTUE
            // handlers, keep their balances.
            SetCurrency(CurrencyType.Soft, 0);
            SetCurrency(CurrencyType.Hard, 0);
            SetCurrency(CurrencyType.Prestige, 0);
            SetCurrency(CurrencyType.Event, 0);
            SetCurrency(CurrencyType.Enhance, 0);
            return null;
        }
        public string SetGold(double gold)
        {
            SetCurrency(CurrencyType.Soft, gold);
            return null;
        }
        public string SetCatToLvl(int lvl)
        {
            // Acts on the active ticker only, so mActiveTicker must already be set.
            mActiveTicker.GetTicker().Level = lvl;
            return null;
        }

        public string AddPercentSoft()
        {
            // The new soft amount is ten times the old amount plus ten, so 5 becomes 60 and 0
            // becomes 10.
            KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.Soft, KoSingletonManager<PlayerInfo>.Get.GetCurrency(CurrencyType.Soft)* 10 + 10);
            return null;
        }

        

        void AddCatSlotUpdater(CatSlotUpdate slotUpdater)
        {
            mCatSlotUpdaters.Add(slotUpdater);
        }

        void RemoveCatSlotUpdaterAtIndex(int index)
        {
            // index must lie within mCatSlotUpdaters, or List.RemoveAt throws
            // ArgumentOutOfRangeException.
            mCatSlotUpdaters.RemoveAt(index);
        }

        void RemoveAllCatSlotUpdaters()
        {
            mCatSlotUpdaters.Clear();
        }

        void AddTicker(Ticker ticker)
        {
            mTickers.Add(ticker);
            // After each addition, the new ticker count is dispatched as a SET_STAT_IF event for
            // MAX_SLOTS_ACTIVE with the GreaterThan operator. Removals dispatch nothing.
            KoEvents.DispatchEvent("SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_SLOTS_ACTIVE", mTickers.Count);
        }

        void InsertTicker(int insertTickerIndex, Ticker ticker)
        {
            // insertTickerIndex may equal Count to append at the end; any index past that makes
            // List.Insert throw. The same stat event as AddTicker follows.
            mTickers.Insert (insertTickerIndex, ticker);
            KoEvents.DispatchEvent("SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_SLOTS_ACTIVE", mTickers.Count);
        }

        void RemoveTickerAtIndex(int index)
        {
            // Removes the entry only; unlike RemoveAllTickers, it does not call ShutDown on the
            // removed ticker.
            mTickers.RemoveAt(index);
        }

        void RemoveAllTickers()
        {
            // Each ticker is shut down before the list is emptied. A null list is left as it is.
            if (mTickers != null)
            {
                for (int i = 0; i < mTickers.Count; i++)
                {
                    mTickers[i].ShutDown();
                }
                mTickers.Clear();
            }
        }
       
        

        /// <summary>
        /// Rebuilds the cat list from the slot inits in order. Empty slots get a CatSlotUpdate, and
        /// saved slots get a cat UI and, when a TickerInit is found, a Ticker. It resets
        /// mAvailableCatPositions to the full thirty positions, and each saved cat's actorPos is
        /// then passed to SetActorPosAvailable with false. It only appends to mTickers and
        /// mCatSlotUpdaters and never clears them.
        /// </summary>
        void CreateUpdatersAndPopulateUI()
        {
            // this counter is used to show some empty slots after the ones full of Cats
            mAvailableCatPositions = new List<ActorPosition>
            {
                ActorPosition.CatPos01, ActorPosition.CatPos02, ActorPosition.CatPos03, ActorPosition.CatPos04,
                ActorPosition.CatPos05, ActorPosition.CatPos06, ActorPosition.CatPos07, ActorPosition.CatPos08,
                ActorPosition.CatPos09, ActorPosition.CatPos10, ActorPosition.CatPos11, ActorPosition.CatPos12,
                ActorPosition.CatPos13, ActorPosition.CatPos14, ActorPosition.CatPos15, ActorPosition.CatPos16,
                ActorPosition.CatPos17, ActorPosition.CatPos18, ActorPosition.CatPos19, ActorPosition.CatPos20,
                ActorPosition.CatPos21, ActorPosition.CatPos22, ActorPosition.CatPos23, ActorPosition.CatPos24,
                ActorPosition.CatPos25, ActorPosition.CatPos26, ActorPosition.CatPos27, ActorPosition.CatPos28,
                ActorPosition.CatPos29, ActorPosition.CatPos30
            };

            bool firstPurchaseAvailable = true;
            // emptyCount limits how many empty slots are shown. It starts at 5 and drops by one
            // for every slot, empty or filled. Empty slots other than the purchasable one are
            // visible only while it is above zero, or whenever there are at least four ticker
            // saves.
            int emptyCount = 5;
            int firstPurchaseAvailableIndex = 0;
            // int.MinValue stands for no quest start: 'startLocation > DiscountLocation' is then
            // false for every DiscountLocation, so only saved slot levels count as unlocked.
            int startLocation = int.MinValue;
            
            if (KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null)
            {
                QuestData data = KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data;
                // Quest slot overrides are applied before any slot init is read in the loop.
                ApplySlotOverrides(data.slotOverrides);
                startLocation = data.startLocation;
            }

            bool greaterThan4Saves = KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count >= 4;
            for (int i = 0; i < mCatSlotInits.Count; i++)
            {
                CatSlotInit ticker = mCatSlotInits[i];
                TickerSave save = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(ticker.thisCatSlotID);
                bool empty = save == null;
                if (empty)
                {
                    //Just because it doesn't exist doesn't mean the level isn't higher than 1, so the next cat that gets added has to know about it
                    bool prevHasBeenUnlocked = (KoSingletonManager<PlayerInfo>.Get.GetCatSlotLevel(ticker.thisCatSlotID) > 0);
                    // A quest start beyond this slot's discount location counts the slot as
                    // already unlocked; for example, a startLocation of 8 against a
                    // DiscountLocation of 3.
                    if (startLocation > ticker.DiscountLocation)
                    {
                        prevHasBeenUnlocked = true;
                    }


                    ICatSlotUI slot = mUIPopulator.AddCatSlot(i);
                    slot.DiscountLocation = ticker.DiscountLocation;
                    CatSlotUpdate slotUpdate = new CatSlotUpdate(slot, this, ticker, mGlobalUI);
                    AddCatSlotUpdater(slotUpdate);
                    // Purchase is off by default. Only the first empty, not-yet-unlocked slot
                    // since the start or since the last filled slot gets it, and that slot is
                    // always visible. firstPurchaseAvailableIndex keeps the last such slot.
                    slotUpdate.AllowPurchase(false);
                    if (!prevHasBeenUnlocked && firstPurchaseAvailable)
                    {
                        slotUpdate.AllowPurchase(true);
                        firstPurchaseAvailable = false;
                        firstPurchaseAvailableIndex = i;
                        slotUpdate.Visible = true;
                    }
                    else
                    {
                        slotUpdate.Visible = emptyCount > 0 || greaterThan4Saves;
                    }
                    --emptyCount;
                    // Once the counter runs out, an empty slot that is unlocked or unlockable sets
                    // it back to 1, which keeps the next slot visible. Trace with no saves: slots
                    // 0–4 are shown while the counter falls 5,4,3,2,1 and reaches 0 at slot 4.
                    // Slot 5 shows only if slot 4 was unlocked or unlockable.
                    if (emptyCount <= 0)
                    {
                        if (prevHasBeenUnlocked || slotUpdate.CalcIsSlotUnlockable())
                        {
                            emptyCount = 1;
                        }
                    }
                }
                else
                {
                    // if we have a save, the cat slot isn't empty
                    SetActorPosAvailable(save.actorPos, false);
                    // A loaded cat always starts with zero user offset on both axes.
                    save.userOffsetX = 0;
                    save.userOffsetY = 0;
                    // once a slot is full of a cat, we set the purchase available to true,
                    // so that the next empty slot after it will show the purchase interface
                    firstPurchaseAvailable = true;

                    // try and find ticker init data for this ticker
                    TickerInit tickerInit = FindTickerInit(save.CatID);
                    // A cat that does not fly needs a platform; this is true when the init exists
                    // and is not flying.
                    bool needsPlatform = tickerInit != null && !tickerInit.flying;

                    // A positive DeathTimeRemaining is passed to the UI as the restart flag.
                    bool deathTimerRestart = save.DeathTimeRemaining > 0;
                    ICatUI catUI = mUIPopulator.AddCat(save.CatID, i, needsPlatform, deathTimerRestart);
                    if (tickerInit != null)
                    {
                        bool newCat = false;
                        // newCat is false because this ticker is restored from an existing save.
                        Ticker newTicker = new Ticker(catUI, this, tickerInit, ticker, mGlobalUI, mStaticVars, newCat);
                        AddTicker(newTicker);
                        catUI.SetTickerInit(tickerInit);
                        // when we add new cats, the first one becomes the active one. Doesn't need to be specified in UI because
                        // the UI defaults to selected state
                        if (mActiveTicker == null && !newTicker.IsDead)
                        {
                            // Dead cats are skipped here, so the first living saved cat in slot
                            // order becomes active.
                            SelectTickerAsActive(newTicker);
                        }
                    }
                    else
                    {
                        // Without a TickerInit, the cat UI still exists but no Ticker is created,
                        // so this cat is missing from mTickers and from the DPS reports.
                        Logger.Error(string.Format("Can't find TickerInit for {0}", save.CatID));
                    }

                    // Filled slots also use up one from the visibility counter, but no reset check
                    // runs for them.
                    --emptyCount;
                }
            }
            // The scroll position is the purchasable slot's index minus two, floored at zero, so
            // index 7 gives 5 and index 1 gives 0.
            int catListScrolVal = Mathf.Max(firstPurchaseAvailableIndex-2, 0);

            mUIPopulator.SetCatListViewPos(catListScrolVal);
            // Buffs and abilities are rebuilt only after every Ticker for the saved cats has been
            // added.
            CatInventoryManager.Get.ReconstructBuffsAndAbilities();
            
            KoEvents.DispatchEvent(CAT_DRAG_FINISHED);
            KoEvents.DispatchEvent(SCROLL_NO_TICKERS);
            KoEvents.DispatchEvent(INITIALIZE_DPS_INFO);
        }

        void RefreshSlotUI()
        {
            // Copies each quest slot override's discountLocation onto the slot init at the same
            // index, so slotOverrides must have at least as many entries as mCatSlotInits. With no
            // current quest, nothing changes and no event is sent.
            if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null)
            {
                QuestData data = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data;
                for (int i = 0; i < mCatSlotInits.Count; i++)
                {
                    CatSlotInit ticker = mCatSlotInits[i];
                    mCatSlotInits[i].DiscountLocation = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.slotOverrides[i].discountLocation;
                }
                KoEvents.DispatchEvent(UNLOCK_NUMBERS_UPDATED);
            }
        }

        
        
        
        void FTUEGiveCommonCurrency(EventParamsInfo epi)
        {
            int amt = 1;
            // Sets rather than adds, so the timer currency ends at exactly 1 whatever the balance
            // was.
            KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.CommonTimer, amt);
        }

        void FTUEGivePremiumCurrency(EventParamsInfo epi)
        {
            int amt = 1;
            KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.PremiumTimer, amt);
        }

        void FTUEGiveSoftCurrency(EventParamsInfo epi)
        {
            // Parameter 0 must be an integer string: int.Parse throws FormatException for other
            // text and ArgumentNullException for null.
            KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Soft, int.Parse(epi.GetParameter<string>(0, null)));
        }

        void FTUEGiveHardCurrency(EventParamsInfo epi)
        {
            KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Hard, int.Parse(epi.GetParameter<string>(0, null)));
        }
        void RigGacha(EventParamsInfo epi)
        {
            // ActorID.Null is passed as the fallback value when the 'id' parameter is parsed.
            TutorialOverrideGachaCatID = KoTextTools.ParseEnum(epi.GetParameter<string>("id", null), ActorID.Null);
        }
       
        string DebugResetGameState()
        {
            // The reset runs as a coroutine on the KoLoader singleton, so it can wait a frame
            // between the reset and the save.
            KoSingletonManager<KoLoader>.Get.StartCoroutine(DelayResetGame());
            return null;
        }

        /// <summary>
        /// Pauses play under the 'bossBattle' reason, then yields one frame at a time until the
        /// combat screen is in focus before spawning the boss popup. It does not unpause.
        /// </summary>
        public IEnumerator WaitForBossFightFocus()
        {
            KoSingletonManager<PlayerInfo>.Get.SetPause(true, "bossBattle");

            while (!KoSingletonManager<GlobalUI>.Get.IsCombatScreenInFocus)
            {
                yield return null;
            }
            KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<BossBattlePopup>("ui_popup_boss_fight");
        }

        IEnumerator DelayResetGame()
        {
            // One timestamp is taken so that the reset and the save use the same time.
            GameNow = KoTimeManager.Now;
            KoEvents.DispatchEvent("ResetGameState");
            KoSingletonManager<KoStatManager>.Get.ClearContents();
            ResetGameState(true, true, GameNow);
            // Waiting for the end of the frame puts the save and the scene load after the rest of
            // this frame's work.
            yield return new WaitForEndOfFrame();
            SaveGame(GameNow);
            KoSceneTools.LoadScene("main");
            Logger.Info("<b>Reset is complete</b>");
        }


        string PauseTickers()
        {
            mAdvanceTickers = !mAdvanceTickers;
            // Returns the label for the next press: 'Pause Tickers' while tickers advance, and
            // 'Unpause Tickers' while they are stopped.
            return mAdvanceTickers ? "Pause Tickers" : "Unpause Tickers";
        }

        public void OnFocus(bool hasFocus)
        {
            // Only gaining focus does anything: the away-time check is turned off and an internet
            // time request is dispatched. Losing focus does nothing here.
            if (hasFocus)
            {
                mAllowAwayTimeCheck = false;
                KoEvents.DispatchEvent("REQUEST_INTERNET_TIME");
            }
        }
        string AdvanceHours(int numHours)
        {
            // Hours are converted to seconds, so 24 hours gives 86400.
            return AdvanceSeconds((float)numHours * 3600);
        }

        string AdvanceSeconds(float seconds)
        {
            //Advance aggreggate player time
            KoSingletonManager<PlayerInfo>.Get.CheatAddSeconds(seconds);
            // mDogSpawnTime is adjusted by the negated amount after the player's aggregate time is
            // advanced.
            PlayerInfo.AdjustDateTime(ref mDogSpawnTime, -seconds);

            //Advance time on tickers
            if (mTickers != null)
            {
                for (int i = 0; i < mTickers.Count; i++)
                {
                    mTickers[i].CheatAddSeconds(seconds);
                }
            }

            //Advancde time on enemies
            if (CurrentEnemyGroup != null && CurrentEnemyGroup.enemies != null)
            {
                for (int i = 0; i < CurrentEnemyGroup.enemies.Count; i++)
                {
                    EnemyInstance en = CurrentEnemyGroup.enemies[i];
                    if (en != null)
                    {
                        en.CheatAddSeconds(seconds);
                    }
                }
            }
            return null;
        }
        public string Advance30Seconds()
        {
            // Advances by cBossBattleDuration rather than by a fixed literal.
            AdvanceSeconds(cBossBattleDuration);
            return null;
        }
        string Advance10Mins()
        {
            // 600 seconds is ten minutes.
            AdvanceSeconds(600.0f);
            return null;
        }

        string AdvanceAnHour()
        {
            AdvanceHours(1);
            return null;
        }

        string Advance4Hours()
        {
            AdvanceHours(4);
            return null;
        }

        string Advance24Hours()
        {
            AdvanceHours(24);
            return null;
        }

        string Advance48Hours()
        {
            AdvanceHours(48);
            return null;
        }

        string Advance7Days()
        {
            // 168 hours is seven days.
            AdvanceHours(168);
            return null;
        }
        string DebugSpawnBlimpCat()
        {
            KoEvents.DispatchEvent("DEBUG_SPAWN_BLIMP_CAT", null);
            return null;
        }

        string ResetAbilityCooldowns()
        {
            for (int i = 0; i < KoSingletonManager<PlayerInfo>.Get.powerupAbilities.Count; i++)
            {
                // DateTime.MinValue is the earliest representable time, so each ability's last
                // trigger is placed as far back as possible.
                KoSingletonManager<PlayerInfo>.Get.powerupAbilities[i].lastTriggeredTime = System.DateTime.MinValue;
            }
            return null;
        }
        string AddAllCritIcons()
        {
            CatController.AddAllCritIcons();
            return null;
        }


        string DisplaySwrveResource()
        {
            return null;
        }

        string LoadSwrveResource()
        {
            return null;
        }

        string ToggleDamageNumbers()
        {
            // Each call flips the flag, so two calls restore it.
            ShowDamageNumbers = !ShowDamageNumbers;
            return null;
        }

        string ToggleCatAnims()
        {
            ShowCatAnimations = !ShowCatAnimations;
            return null;
        }
    }
}
