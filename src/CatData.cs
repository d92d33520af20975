/*
 * Defines a serializable record of one cat's static stats, art, pricing, traits and buffs, plus
 * the static formulas that turn its level, rarity and stars into damage and upgrade cost. Many
 * getters are not stored: they look up rarity and type tables through singleton managers keyed by
 * defaultRarity and the derived Type. CalcNormalDamage builds on CalcSlotDamage and scales the
 * result by a player damage multiplier, and CostToUpgrade compares two adjacent levels of it.
 * Per-star initial damage is cached lazily. ValidateData checks that the cat's nearby-buff counts
 * agree, then hands each buff its own validation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.Newtonsoft.Json;
using Catastrophe;

[Serializable]
public class CatData {
	/// <summary>
	/// Tuning values shared by all cats, loaded together on the first two-argument CalcSlotDamage
	/// call. A step count of 0 is the "not yet loaded" marker, so a stored value of 0 is read again
	/// on every call.
	/// </summary>
	private static double standardDamageStepsUpEveryNLevels = 0;
	private static double standardDamageIncrease;
	private static double standardBaseDamage;

	public List<ActorTrait>			traits = new List<ActorTrait>();
	public int						maxStars;
	public string 					name;
	public string					desc;

	//Sprites
	public string					fullSpriteID;
	public string					portraitSpriteID;
	public string					silhouetteSpriteID;

	//Pricing
	public string					visibilityWindowID;
	public bool						isUnique;
	public int?						countCap;
	public string					backupGatcha;
	public int?						backupDiamonds;
	public string					caturdayPurchaseItemID;
	public string					caturdayTimeWindowID;

	//Rarity
	[JsonIgnore]
	public List<Int32>				maxLevelForStar {
		get {
			List<Int32> retVal = null;
			if (KoSingletonManager<CharacterManager>.Exists) {
				RarityData rarityData = KoSingletonManager<CharacterManager>.Get.GetCatRarityData(defaultRarity);
				if (rarityData != null) {
					retVal = rarityData.maxLevelForStar;
				}
			}
			return retVal;
		}
	}

	[JsonIgnore]
	public Color32					rarityColor {
		get {
			Color32 retVal = Color.white;
			if (KoSingletonManager<CharacterManager>.Exists) {
				RarityData rarityData = KoSingletonManager<CharacterManager>.Get.GetCatRarityData(defaultRarity);
				if (rarityData != null) {
					retVal = rarityData.rarityColor;
				}
			}
			return retVal;
		}
	}

	[JsonIgnore]
	public Color32					backgroundColor {
		get {
			Color32 retVal = Color.white;
			if (KoSingletonManager<CharacterManager>.Exists) {
				RarityData rarityData = KoSingletonManager<CharacterManager>.Get.GetCatRarityData(defaultRarity);
				if (rarityData != null) {
					retVal = rarityData.backgroundColor;
				}
			}
			return retVal;
		}
	}

	[JsonIgnore]
	public Color32					gradientColor {
		get {
			Color32 retVal = Color.white;
			if (KoSingletonManager<CharacterManager>.Exists) {
				RarityData rarityData = KoSingletonManager<CharacterManager>.Get.GetCatRarityData(defaultRarity);
				if (rarityData != null) {
					retVal = rarityData.gradientColor;
				}
			}
			return retVal;
		}
	}

	[JsonIgnore]
	public List<Double>				healthModForStar {
		get {
			List<Double> retVal = null;
			if (KoSingletonManager<CharacterManager>.Exists) {
				CatTypeData typeData = KoSingletonManager<CharacterManager>.Get.GetCatTypeData(Type);
				if (typeData != null && typeData.healthMultiplier != null) {
					typeData.healthMultiplier.TryGetValue(defaultRarity, out retVal);
				}
				
			}
			return retVal;
		}
	}
	public CatRarity 				defaultRarity;

	//Faction
	public CatFaction				faction;

	//Component Defaults
	[JsonIgnore]
	private float[] mCachedInitialNormalDamage;

	public string 					animPrefix;
	public string					attackPrefab;
	public string					attackAnim;
	public string					critPrefab;
	public string					critAnim;
	public float 					normalDamage;
	public float					attackDelay;
	public float 					multiWeight;
	public float					critMultiplier;
	public float					critChargeTime;
	public float 					superCritChance;
	public float 					superCritMult;
	public float					trampleScaler;
	public double					damageMultiplier;
	public Dictionary<EnemyFaction, Double>	factionScaler = new Dictionary<EnemyFaction, double>();
	public PreferredTarget			preferredTarget;
	public TickerInit.TickerType	tickerType;
	public ActorID					actorID;
	public ActorID					managerResourceID;
	public float					catScale;
	public float					catCardScale;
	public float					sizeRadius;
	public float					boundsLeft;
	public float					boundsRight;
	public float					boundsTop;
	public float					boundsBottom;
	public float					hoverHeight;

	//Support
	public float					nearRadius;
	public List<CatBuff>		 	catBuffs = new List<CatBuff>();
	public List<CatBonus>			bonuses = new List<CatBonus>();

	//Other
	public string					catPortraitAtlas;
	public string					analyticsName;
	public string					powerIcon;

	[JsonIgnore]
	protected KoTimeWindow			visibilityWindow;//Cached version of VisibilityWindow

	//Getters
	//
	//Support has been removed. Here until refactor is complete
	[Obsolete("Use CatBuff.maxAffectedCount instead")]
	[JsonIgnore]
	public Int32					supportCount {
		get{
			Int32					retVal = 0;
			
			for(Int32 catBuffsIterator = 0; catBuffsIterator < catBuffs.Count; catBuffsIterator++) {
			
			}
			return retVal;
		}
	}
	
	[JsonIgnore]
	public string					catBuffTitle{
		get{
			return "?";
		}
	}
	
	[JsonIgnore]
	public string					catBuffDesc{
		get{
			return "?";
		}
	}
	
	[JsonIgnore]
	public string					catBuffSprite{
		get{
			return "?";
		}
	}

	//Metrics
	public static double CalcSlotDamage(int level, double slotDamageScaler) {
		if (standardDamageStepsUpEveryNLevels == 0) {
			standardDamageStepsUpEveryNLevels = KoSingletonManager<StaticVariables>.Get.GetInt("standardDamageStepsUpEveryNLevels");
			standardDamageIncrease = KoSingletonManager<StaticVariables>.Get.GetInt("standardDamageIncrease");
			standardBaseDamage = KoSingletonManager<StaticVariables>.Get.GetInt("standardBaseDamage");
		}
		return CalcSlotDamage(level, slotDamageScaler, standardDamageStepsUpEveryNLevels, standardDamageIncrease, standardBaseDamage);
	}

	/// <summary>
	/// Damage grows in bands of N levels, and each level in band k adds k*increase/base. Example
	/// with N=10, increase=2, base=4. Level 15: loops=2, completed=1, avgIncrease=4, extraLevels=5,
	/// giving (20+20)/4-0.5=9.5. Level 20 lands on a band edge, so completed=3 and extra=0, giving
	/// 60/4-0.5=14.5. Level 1 gives (0+2)/4-0.5=0. Level 0 gives -0.5. The result is then
	/// multiplied by slotDamageScaler.
	/// </summary>
	public static double CalcSlotDamage(int level, double slotDamageScaler, double standardDamageStepsUpEveryNLevels, double standardDamageIncrease, double standardBaseDamage) {
		double loops = Math.Ceiling(level / standardDamageStepsUpEveryNLevels);
		double numLoopsSoFar = loops - 1;
		double numLoopsCompleted = (numLoopsSoFar*(numLoopsSoFar+1) * 0.5);
		
		double avgIncrease = loops * standardDamageIncrease;
		
		double extraLevels = 0;
		if (level < (loops * standardDamageStepsUpEveryNLevels)) {
			extraLevels = level - (numLoopsSoFar * standardDamageStepsUpEveryNLevels);
		}
		else {
			numLoopsCompleted = loops*(loops+1) * 0.5; //The high level equation overshoots by /~2
		}
		
		//There are some subtleties to the actual forumula necessary for the cat to start accumulating damage instead of just a 'jump' in damage.
		double slotDamage = (  (numLoopsCompleted * standardDamageIncrease * standardDamageStepsUpEveryNLevels) + (extraLevels * avgIncrease)  )/standardBaseDamage;
		slotDamage -= (standardDamageIncrease/standardBaseDamage); //The damage from the formula so far is +1 from where we want it to be. But the formula works for higher level units and their bonuses so we can't just change the baseline. 
		double normalDamage = slotDamage * slotDamageScaler;
		return normalDamage;
	}
	
	/// <summary>
	/// At level 1 the slot part is 0 for any step count of at least 1, so the result is
	/// initialNormalDamage times the multiplier for this rarity and star count.
	/// </summary>
	public static double CalcNormalDamage(int level, CatRarity catRarity, int stars, double initialNormalDamage, double slotDamageScaler) {
		//This value needs to get rounded for some reason.. If I delete it, the damage doesn't match the spreadsheet. I've guessing it's a floating point instability problem.. Or maybe an order of ops thing.
		//UPDATE - Without it, the green melee cat's click damage goes from 9 to 9...9999999999991 for some reason
		double slotDamage = (CalcSlotDamage(level, slotDamageScaler) * initialNormalDamage);
		slotDamage = Math.Round(slotDamage);
		double damageMultiplier = KoSingletonManager<PlayerInfo>.Get.GetDamageMultiplier(catRarity, stars);
		double normalDamage =  (initialNormalDamage + slotDamage) * damageMultiplier;
		
		return normalDamage;
	}

	/// <summary>
	/// The cost is the damage gained by going from currLevel to currLevel+1, priced per point. The
	/// price is looked up at currLevel, not at the target level.
	/// </summary>
	public static double CostToUpgrade(int currLevel, CatRarity catRarity, int numStars, double normalDamage, double slotScaler) {
		double currLevelDmg = CalcNormalDamage(currLevel, catRarity, numStars, normalDamage, slotScaler);
		double nextLevelDmg = CalcNormalDamage(currLevel+1, catRarity, numStars, normalDamage, slotScaler);
		double damageIncrease = (nextLevelDmg - currLevelDmg);
		double cost = damageIncrease * KoSingletonManager<PlayerInfo>.Get.GetDamageCostPerPoint(catRarity, currLevel);
		return cost;
	}

	//Getters
	[JsonIgnore]
	public KoTimeWindow				VisibilityWindow{ get{
		if (visibilityWindow == null && !string.IsNullOrEmpty(visibilityWindowID)) {
			visibilityWindow = CatPurchaseManager.Get.GetTimeWindow(visibilityWindowID);
		}
		return visibilityWindow;
	}}

	[JsonIgnore]
	public float					CritTime{ get{
		return critChargeTime;
	}}
	
	[JsonIgnore]
	public bool						IsFlying{ get{
		return HasTrait(ActorTrait.Flying);
	}}
	
	[JsonIgnore]
	public CatType					Type{get{
		CatType catType = CatType.None;
		if(traits != null){			
			if(traits.Contains(ActorTrait.Type_Assault)){
				catType = CatType.Assault;
			}else if(traits.Contains(ActorTrait.Type_Economy)){
				catType = CatType.Economy;
			}else{
				catType = CatType.Support;
			}
		}
		return catType;
	}}
	
	[JsonIgnore]
	public CatFaction				Faction{get{
		if(traits != null && faction == CatFaction.None){
			if(traits.Contains(ActorTrait.Faction_Halloween)){
				faction = CatFaction.Halloween;
			}else if(traits.Contains(ActorTrait.Faction_Norse)){
				faction = CatFaction.Norse;
			}else if(traits.Contains(ActorTrait.Faction_Military)){
				faction = CatFaction.Military;
			}else if(traits.Contains(ActorTrait.Faction_Thanksgiving)){
				faction = CatFaction.Thanksgiving;
			}else if(traits.Contains(ActorTrait.Faction_Holiday)){
				faction = CatFaction.Holiday;
			}else if(traits.Contains(ActorTrait.Faction_Media)){
				faction = CatFaction.Media;
			}else if(traits.Contains(ActorTrait.Faction_Prestige)){
				faction = CatFaction.Prestige;
			}else{
				faction = CatFaction.None;
			}
		}
		return faction;
	}}
	
	//Functions
	public float					InitialNormalDamage(int numStars){
		int level = 1;
		double slotScale = 1;
		return (float)CalcNormalDamage(level, defaultRarity, numStars, normalDamage, slotScale);

	}
	
	/// <summary>
	/// The array is sized from maxStars on first use, so numStars must be between 0 and the
	/// maxStars value at that time, or indexing throws. A computed value of 0 is recomputed on
	/// every call. Stored values are kept even if normalDamage or the player multiplier later
	/// changes.
	/// </summary>
	public float					CachedInitialNormalDamage(int numStars){
		if (mCachedInitialNormalDamage == null) {
			mCachedInitialNormalDamage = new float[maxStars+1]; //Cheeky little optimization. The cat will never get more than maxStars or ever less than 0. 
		}
		float damage = mCachedInitialNormalDamage[numStars];
		if (damage == 0) {
			damage = InitialNormalDamage(numStars);
			mCachedInitialNormalDamage[numStars] = damage;
		}

		return damage;
	}
	
	/// <summary>
	/// Damage per attack divided by the attack delay.
	/// </summary>
	public float					InitialNormalDPS(int numStars){
		return CachedInitialNormalDamage(numStars)/attackDelay;
	}

	public float					InitialCritDamage(int numStars){
		return CachedInitialNormalDamage(numStars)*critMultiplier;
	}
	
	/// <summary>
	/// Uses the cached normal damage, not InitialCritDamage, divided by the crit charge time.
	/// </summary>
	public float					InitialCritDPS(int numStars){
		return CachedInitialNormalDamage(numStars)/critChargeTime;
	}

	public bool						HasTrait(ActorTrait trait){
		return traits.Contains(trait);
	}
	
	/// <summary>
	/// Casts the faction straight to a trait. This works only where each CatFaction value shares
	/// its number with the matching ActorTrait member.
	/// </summary>
	public bool						IsFaction(CatFaction faction){
		return HasTrait((ActorTrait)faction);
	}
	
	/// <summary>
	/// Same numeric cast as IsFaction, for CatType values.
	/// </summary>
	public bool						IsType(CatType catType){
		return HasTrait((ActorTrait)catType);
	}
	
	/// <summary>
	/// Unlike Type, this returns Support only when the trait is actually present, and returns None
	/// otherwise.
	/// </summary>
	public ActorTrait				FindTypeTrait(){
		if(HasTrait(ActorTrait.Type_Assault)){
			return ActorTrait.Type_Assault;
		}else if(HasTrait(ActorTrait.Type_Economy)){
			return ActorTrait.Type_Economy;
		}else if(HasTrait(ActorTrait.Type_Support)){
			return ActorTrait.Type_Support;
		}else{
			return ActorTrait.None;
		}
	}

	/// <summary>
	/// Base health is the "CatHealth" curve value at the given level, optionally scaled by the star
	/// multiplier.
	/// </summary>
	public Double GetUnmodifiedHealth(int star, int level) {
		Double retVal = 0;
		retVal = KoSingletonManager<ModifierManager>.Get.GetCurveValue("CatHealth", level);
		// star is 1-based into healthModForStar. Star 0 keeps the bare curve value. A star past
		// the list end is also left unscaled. A missing list leaves every star unscaled.
		List<Double> healthMods = healthModForStar;
		if (star > 0 && healthMods != null && star-1 < healthMods.Count) {
			retVal *= healthMods[star-1];
		}
		return retVal;
	}
	
	/// <summary>
	/// Starts at true and ANDs in each condition, so any single failure makes the result false. A
	/// null visibility window or Caturday window means no time restriction. When countCap is set,
	/// the player's current unit count for this actorID must be below it. The purchase item and
	/// window are fetched before any check.
	/// </summary>
	public Boolean					IsPurchasableOnCaturdays(){
		bool purchasable = true;
		KoPurchaseItem purchaseItem = CatPurchaseManager.Get.GetPurchaseItem(caturdayPurchaseItemID);
		KoTimeWindow catPurchaseTimeWindow = CatPurchaseManager.Get.GetTimeWindow(caturdayTimeWindowID);
		purchasable &= !isUnique;
		purchasable &= VisibilityWindow == null || VisibilityWindow.IsActive(DateTime.Now);
		if(countCap != null){
			purchasable &= ( KoSingletonManager<PlayerInfo>.Get.GetTotalCatUnits(actorID, true, true) < countCap.Value);
		}
		purchasable &= purchaseItem != null;
		purchasable &= (catPurchaseTimeWindow == null || catPurchaseTimeWindow.IsActive(DateTime.Now));
		
		return purchasable;
	}

	//Support
	public List<CatBuff>			GetCatBuffsBeforeModifications(BuffArguments arguments) {
		List<CatBuff> retVal = new List<CatBuff>();
		if (catBuffs != null && catBuffs.Count > 0) {
			for (int i = 0; i < catBuffs.Count; i ++) {
				CatBuff testBuff = catBuffs[i];
				if (testBuff.IsUsable(arguments)) {
					retVal.Add(new CatBuff(testBuff)); //Duplicating buff so we maintain the values before modification
				}
			}
		}
		return retVal;
	}

	/// <summary>
	/// Collects distinct (boostID, target) pairs in order of first appearance. KeyValuePair
	/// equality compares both parts, so the same boostID with two targets gives two entries.
	/// </summary>
	public List<KeyValuePair<string,string>> GetUniqueCatBonusIDs() {
		List<KeyValuePair<string,string>> retVal = new List<KeyValuePair<string, string>>();
		
		for (int i = 0; i < bonuses.Count; i++) {
			CatBonus cat = bonuses[i];

			KeyValuePair<string,string> catBonusId = new KeyValuePair<string, string>(cat.boostID, cat.target);
			if (!retVal.Contains(catBonusId)) {
				retVal.Add(catBonusId);
			}
		}
		return retVal;
	}
	
	
	/// <summary>
	/// Matches both boostID and target exactly, and returns the stored bonus objects themselves in
	/// list order.
	/// </summary>
	public List<CatBonus> GetAllCatBonusesByID(string boostID, string target) {
		List<CatBonus> retVal = new List<CatBonus>();
		for (int i = 0; i < bonuses.Count; i ++) {
			CatBonus cat = bonuses[i];
			if (cat.boostID == boostID && cat.target == target) {
				retVal.Add(cat);
			}
		}
		return retVal;
	}

	/// <summary>
	/// Validate the specified cat data
	/// returns true if json had some kind of parsing and/or consistency issues
	/// </summary>
	/// <param name="errors">Errors.</param>
	/// <param name="warnings">Warnings.</param>
	/// <param name="ownerStr">Owner string.</param>
	public bool ValidateData(ref List<string> errors, ref List<string> warnings, string ownerStr) {
		// Null lists are replaced so callers may pass null. Existing entries are kept and count
		// toward the return value.
		if (errors == null) { errors = new List<string>(); }
		if (warnings == null) { warnings = new List<string>(); }

		//check mutual exclusivity, i.e. all cat buffs tell me that only X should be around you but all cat buffs say something different
		//you must have consistency in presentation through dev by always deriving information from single source and not 
		if (catBuffs.Count > 1) {

			// Only buffs whose data sets at least one per-level affected count take part. Each one
			// is reduced to a "counts x trait" string, and every string must equal the first.
			List<CatBuff> buffsWithOptions = new List<CatBuff>();
			List<string> buffStringify = new List<string>();
			for (int i = 0; i < catBuffs.Count; ++i) {

				BuffData buffData = KoSingletonManager<ModifierManager>.Get.GetBuffData(catBuffs[i].buffID);
				// The five per-level counts are packed as decimal digits, level 1 first, with null
				// treated as 0. Example: counts 1,2,3,null,0 give 12300, formatted as "12300x"
				// plus the target trait.
				int maxAffected = buffData.maxAffectedCountLevel1 == null ? 0 : (int)buffData.maxAffectedCountLevel1;
				maxAffected = (maxAffected * 10) + (buffData.maxAffectedCountLevel2 == null ? 0 : (int)buffData.maxAffectedCountLevel2);
				maxAffected = (maxAffected * 10) + (buffData.maxAffectedCountLevel3 == null ? 0 : (int)buffData.maxAffectedCountLevel3);
				maxAffected = (maxAffected * 10) + (buffData.maxAffectedCountLevel4 == null ? 0 : (int)buffData.maxAffectedCountLevel4);
				maxAffected = (maxAffected * 10) + (buffData.maxAffectedCountLevel5 == null ? 0 : (int)buffData.maxAffectedCountLevel5);
				if (maxAffected > 0) {
					buffsWithOptions.Add(catBuffs[i]);
					buffStringify.Add(string.Format("{0:00000}x{1}", maxAffected, buffData.targetTrait));
				}
			}

			string consistencyAssert = null;
			if (buffStringify.Count > 1) {
				bool assertConsistency = true;
				// Comparing each entry to the first one is enough to show that all of them are
				// identical.
				for (int i = 1; i < buffStringify.Count; ++i) {
					if (buffStringify[0] != buffStringify[i]) {
						assertConsistency = false;
						break;
					}
				}
				if (!assertConsistency) {
					// The message names the cat, then lists every participating buff with its
					// packed string, in the same order as buffsWithOptions.
					consistencyAssert = string.Format("{0}'s has {1} nearby cat buffs that do not have identical counts and traits", name, buffsWithOptions.Count);

					for (int i = 0; i < buffsWithOptions.Count; ++i) {
						consistencyAssert += string.Format(", {0} {1}", buffsWithOptions[i].buffID, buffStringify[i]);
					}
				}
			}

			if (!string.IsNullOrEmpty(consistencyAssert)) {
				errors.Add( consistencyAssert );
			}
		}

		//ensure sub struct validatation
		if (catBuffs.Count > 0) {
			// The language list is loaded once and shared by every buff's own validation.
			List<LanguageData> languages = KoAssetLoader.LoadJSONList<LanguageData>("StaticData/Languages", true, true); 
			for (int i = 0; i < catBuffs.Count; ++i) {
				catBuffs[i].ValidateData( ref errors, ref warnings, languages, ownerStr);
			}
		}
		// True means problems were found, whether they were added here or were already in the
		// lists.
		return errors.Count > 0 || warnings.Count > 0;
	}
}
