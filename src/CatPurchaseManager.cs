/*
 * Manages the game's store: Initialize loads static JSON data (time windows, regular and cooldown
 * purchase items, discounts, shop items and categories, showcases) and per-IAP purchase counts
 * from PlayFab user data, and the getters look items up in those collections.
 * GetCostAfterModifiers applies the base modifiers, then any discounts whose time window is
 * active, then the scalar. PurchaseItem checks its inputs and passes the purchase to the base
 * class with PurchaseCompleteIntercept chained ahead of the caller's callback; the intercept
 * records ownership, counts IAPs and raises analytics and events. GiveItem awards rewards, raising
 * cat tiers by the GachaStar modifier for IAPs. Cats collected during a restore get stars when it
 * ends, and owned item IDs persist through Save and Load.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Quavarel;
using Catastrophe;
using Quavarel.Debugging;
using Quavarel.Extensions;
using Quavarel.Store;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;
using System.Linq.Expressions;

public class CatPurchaseManager : KoPurchaseManager, ILoadable, ISavableSystem
{
	/// <summary>
	/// Dispatched by PurchaseCompleteIntercept only for a non-IAP purchase that fails with
	/// RESULT_NOT_ENOUGH_CURRENCY, with the item, result and scalar as arguments.
	/// </summary>
	public const string NOT_ENOUGH_CURRENCY_EVENT = "notEnoughCurrency";

	public const string PURCHASE_ITEMS_ASSET_PATH = "StaticData/PurchaseItems";
	public const string CD_PURCHASE_ITEMS_ASSET_PATH = "StaticData/CooldownPurchaseItems";
	public const string SHOP_SHOWCASES_ASSET_PATH = "StaticData/ShopShowcases";
	public const string LANDING_SHOWCASES_ASSET_PATH = "StaticData/LandingShowcases";
	public const string SHOP_ITEMS_ASSET_PATH = "StaticData/ShopItems";
	public const string PURCHASE_WINDOW_ASSET_PATH = "StaticData/PurchaseWindow";
	public const string DISCOUNTS_ASSET_PATH = "StaticData/Discounts";

	public const string STORE_ITEM_ADDED_TO_INVENTORY = "storeItemAddedToInventory";

	public const string SHOP_CATEGORY_DATA_ASSET_PATH = "StaticData/ShopCategories";

	/// <summary>
	/// Values of KoPurchaseDiscount.op matched in GetCostAfterModifiers; any other value logs an
	/// error and adds no discount term.
	/// </summary>
	public const string DISCOUNT_OP_PERCENT_COMPOUND = "PercentCompound";
	public const string DISCOUNT_OP_PERCENT_INCREMENTAL = "PercentIncremental";
	public const string DISCOUNT_OP_FLAT = "Flat";

	/// <summary>
	/// After LoadShopData this holds every loaded shop item except CatBoxes ones, which are moved
	/// into summonItems.
	/// </summary>
	public List<ShopItemData> shopItems = new List<ShopItemData> ();
	public List<ShopItemData> summonItems = new List<ShopItemData> ();
	public List<ShopCategoryData> shopCategories = new List<ShopCategoryData> ();
	public List<LandingScreenShowcaseData> landingShowcaseData = new List<LandingScreenShowcaseData> ();
	/// <summary>
	/// Stored in PlayerPrefs, not the save context; an absent or unparseable value reads as
	/// ActorID.Null, and each set saves PlayerPrefs at once.
	/// </summary>
	public ActorID caturdayCatToPurchase {
		get {
			string catID = PlayerPrefs.GetString ("CaturdayCatToPurchase", Catastrophe.ActorID.Null.ToString ());
			return KoTextTools.ParseEnum<ActorID> (catID, ActorID.Null);
		}
		set {
			PlayerPrefs.SetString ("CaturdayCatToPurchase", value.ToString ());
			PlayerPrefs.Save ();
		}
	}
	/// <summary>
	/// IAP id mapped to its count of successful purchases; loaded from PlayFab user data
	/// "PurchasedIAPs" and pushed back whole on every increment.
	/// </summary>
	public Dictionary<string, int> purchasedIAPs = new Dictionary<string, int> ();

	/// <summary>
	/// Keyed by the window id through StringToUInt, the same conversion GetTimeWindow applies to
	/// lookups.
	/// </summary>
	public Dictionary<uint, KoTimeWindow> timeWindows = new Dictionary<uint, KoTimeWindow> ();
	public MultiLock refreshIAPLock = new MultiLock ();

	/// <summary>
	/// Both item maps are keyed by item.ID through StringToUInt; GetPurchaseItem tries this map
	/// before cdPurchaseItems.
	/// </summary>
	protected Dictionary<uint, KoPurchaseItem> purchaseItems = new Dictionary<uint, KoPurchaseItem> ();
	protected Dictionary<uint, CoolDownPurchaseItem> cdPurchaseItems = new Dictionary<uint, CoolDownPurchaseItem> ();
	/// <summary>
	/// Owned purchase item IDs, persisted under PURCHASED_ITEM_IDS; both writers check Contains
	/// first, so an ID appears at most once.
	/// </summary>
	protected List<string> purchasedItemIDs = new List<string> ();
	protected List<KoPurchaseDiscount> purchaseDiscounts = new List<KoPurchaseDiscount> ();

	protected override void Start ()
	{
		base.Start ();
		// The IAP component is added only when absent, and is then registered with the loader one
		// priority step after this manager's own LoadPrority.
		if (!gameObject.GetComponent<UnityIAPManager> ()) {
			gameObject.AddComponent<UnityIAPManager> ();
			KoSingletonManager<KoLoader>.Get.Register (KoIAPManager.Get, LoadPrority + 1);
		}
		KoDebugger.AddGeneralButton ("Show Caturdays", delegate {
			GlobalUI.Get.FullscreenUI.Spawn ("ui_popup_caturdays");
		});
	}

	#region ILoadable et al
	/// <summary>
	/// The "as" cast yields null when the registered purchase manager is not a CatPurchaseManager;
	/// GetAsIs does the same over the base GetAsIs.
	/// </summary>
	public static CatPurchaseManager Get {
		get { return KoSingletonManager<KoPurchaseManager>.Get as CatPurchaseManager; }
	}
	public static CatPurchaseManager GetAsIs {
		get { return KoSingletonManager<KoPurchaseManager>.GetAsIs as CatPurchaseManager; }
	}

	protected override void Initialize ()
	{
		base.Initialize ();
		// Time windows are loaded first; discounts hold only window IDs, which are resolved later
		// in GetCostAfterModifiers.
		LoadTimeWindows ();
		LoadPurchaseItems ();
		LoadDiscounts ();
		LoadShopData ();
		LoadPurchasedIAPs ();
		LoadShowcaseData ();

	}

	/// <summary>
	/// Replaces the main collections with empty ones; summonItems, purchasedIAPs and the showcase
	/// lists keep their contents.
	/// </summary>
	public override void ResetData ()
	{
		shopItems = new List<ShopItemData> ();
		purchaseItems = new Dictionary<uint, KoPurchaseItem> ();
		cdPurchaseItems = new Dictionary<uint, CoolDownPurchaseItem> ();
		timeWindows = new Dictionary<uint, KoTimeWindow> ();
		purchasedItemIDs = new List<string> ();
		purchaseDiscounts = new List<KoPurchaseDiscount> ();
		shopCategories = new List<ShopCategoryData> ();
	}

	protected const string PURCHASED_ITEM_IDS = "purchasedItemIDs";

	public override void Save (KoSavingContext context)
	{
		base.Save (context);
		context.SaveObject (PURCHASED_ITEM_IDS, purchasedItemIDs);
	}

	public override void Load (KoLoadingContext context)
	{
		base.Load (context);
		// A save without this key gives an empty list, so nothing is owned.
		purchasedItemIDs = context.LoadObject<List<string>> (PURCHASED_ITEM_IDS, new List<string> ());
		saveLoaded = true;
	}

	protected bool saveLoaded;
	protected bool hasRefreshIAPs;
	#endregion

	protected void LoadShopData ()
	{
		shopItems = KoAssetLoader.LoadJSONList<ShopItemData> (SHOP_ITEMS_ASSET_PATH);

		// When a CatBoxes item is removed, i is stepped back so the item that shifted into slot i
		// is checked too; with [A, Box, Box, B] both boxes move and [A, B] remains.
		for (int i = 0; i < shopItems.Count; i++) {
			if (shopItems [i].category == ShopCategory.CatBoxes) {
				// summonItems is appended to, not replaced, so a second call adds the boxes again.
				summonItems.Add (shopItems [i]);
				shopItems.RemoveAt (i);
				i--;
			}
		}

		shopCategories = KoAssetLoader.LoadJSONList<ShopCategoryData> (SHOP_CATEGORY_DATA_ASSET_PATH);
	}

	protected void LoadDiscounts ()
	{
		purchaseDiscounts = KoAssetLoader.LoadJSONList<KoPurchaseDiscount> (DISCOUNTS_ASSET_PATH);
	}

	protected void LoadPurchaseItems ()
	{
		// A null list only logs an error; IDs must differ after StringToUInt, because
		// Dictionary.Add throws on a repeated key.
		var items = KoAssetLoader.LoadJSONList<KoPurchaseItem> (PURCHASE_ITEMS_ASSET_PATH);
		if (items != null) {
			for (int i = 0; i < items.Count; i++) {
				var item = items [i];
				purchaseItems.Add (item.ID.StringToUInt (), item);
			}
		} else {
			Debug.LogError ("[CatPurchaseManager] LoadPurchaseItems: Unable to load assets");
		}

		var cdItems = KoAssetLoader.LoadJSONList<CoolDownPurchaseItem> (CD_PURCHASE_ITEMS_ASSET_PATH);
		if (cdItems != null) {
			for (int i = 0; i < cdItems.Count; i++) {
				var item = cdItems [i];
				cdPurchaseItems.Add (item.ID.StringToUInt (), item);
			}
		} else {
			Debug.LogError ("[CatPurchaseManager] LoadCDPurchaseItems: Unable to load assets");
		}
	}

	protected void LoadTimeWindows ()
	{
		var windows = KoAssetLoader.LoadJSONList<KoTimeWindow> (PURCHASE_WINDOW_ASSET_PATH);
		if (windows != null) {
			for (int i = 0; i < windows.Count; i++) {
				var window = windows [i];
				// Unlike the item loaders, a repeated window id is logged and the first window
				// loaded is kept.
				if (!timeWindows.ContainsKey (window.id.StringToUInt ())) {
					timeWindows.Add (window.id.StringToUInt (), window);
				} else {
					Debug.LogError (String.Format ("[CatPurchaseManager] LoadTimeWindows: The time window `{0}` has already been loaded", window.id));
				}
			}
		} else {
			Debug.LogError ("[CatPurchaseManager] LoadTimeWindows: Unable to load assets");
		}
	}

	protected void LoadPurchasedIAPs ()
	{
		try {
			// A missing "PurchasedIAPs" key or invalid JSON throws, and the catch then starts from
			// an empty dictionary.
			var temp = CatPlayFabManager.Get.userData ["PurchasedIAPs"];
			purchasedIAPs = JsonConvert.DeserializeObject<Dictionary<string, int>> (temp);
		} catch {
			purchasedIAPs = new Dictionary<string, int> ();
		}
	}

	public List<ShopShowcaseData> showcaseItems = new List<ShopShowcaseData>();
    protected void LoadShowcaseData () {
        showcaseItems = KoAssetLoader.LoadJSONList<ShopShowcaseData>(SHOP_SHOWCASES_ASSET_PATH);
        landingShowcaseData = KoAssetLoader.LoadJSONList<LandingScreenShowcaseData>(LANDING_SHOWCASES_ASSET_PATH);
    }

	public override IIAPStore IAPStore {
		get { return KoIAPManager.Get; }
	}

	public IEnumerable<ShopItemData> ShopItems {
		get {
			// With no current quest, or during a tutorial quest, only CatBoxes items are yielded;
			// in any other quest every item in shopItems is yielded.
			if (!PlayerInfo.Get.currentQuestInstance || PlayerInfo.Get.currentQuestInstance.Data.eventType == QuestData.QuestType.Tutorial) {
				for (int i = 0; i < shopItems.Count; i++) {
					if (shopItems [i].category == ShopCategory.CatBoxes) {
						yield return shopItems [i];
					}
				}
			} else {
				foreach (ShopItemData item in shopItems) {
					yield return item;
				}
			}
		}
	}

	/// <summary>
	/// Lazily yields summonItems, so the list must not change while a caller is enumerating.
	/// </summary>
	public IEnumerable<ShopItemData> SummonItems {
		get {
			using (List<ShopItemData>.Enumerator enumerator = summonItems.GetEnumerator ()) {
				while (enumerator.MoveNext ()) {
					yield return enumerator.Current;
				}
			}
		}
	}

	/// <summary>
	/// A showcase is shown when its shop item exists and is available, and it is either not yet
	/// purchased (no context, or timesPurchased of 0 or less) or sold as a consumable IAP; a
	/// non-consumable IAP bought once is hidden.
	/// </summary>
	public IEnumerable<LandingScreenShowcaseData> GetVisibleLandingShowcases () {
		for (int i = 0; i < landingShowcaseData.Count; i++) {
            LandingScreenShowcaseData landingData = landingShowcaseData [i];
            ShopItemData shopItemData = landingData.shopItem;
            
			if (shopItemData != null && shopItemData.CalculateAvailability ()) {
                var context = GetPurchaseItemContext (shopItemData.PurchaseItem);
                // Without a purchase item iapCost stays null, so only the purchase count can make
                // the showcase visible.
                var iapCost = shopItemData.PurchaseItem != null ? Get.IAPStore.GetIAPDefinition (shopItemData.PurchaseItem.UnmodifiedCost.iapID) : null;

                if (context == null || context.timesPurchased <= 0 || (iapCost != null && iapCost.productType == UnityEngine.Purchasing.ProductType.Consumable)) {
                    yield return landingData;
                }
			}
		}
	}

	public List<ShopItemData> GetSummonItems () {
		return new List<ShopItemData> ();
	}

	public override IEnumWallet SecureWallet {
		get {
			// Returns null when no PlayerInfo singleton exists yet.
			return (KoSingletonManager<PlayerInfo>.Exists) ? PlayerInfo.Get.SecureWallet : null;
		}
	}

	/// <summary>
	/// Undoes ownership: removes the ID and the whole IAP count, and resets the item's context
	/// timestamps to default(DateTime) and its counters to zero.
	/// </summary>
	public void RemoveItemFromPurchasedList(KoPurchaseItem item) {
		purchasedItemIDs.Remove(item.ID);
		if(!String.IsNullOrEmpty(item.UnmodifiedCost.iapID)) {
			purchasedIAPs.Remove(item.UnmodifiedCost.iapID);
		}
		KoPurchaseItemContext context = GetPurchaseItemContext(item);
		if(context != null) {
			context.lastTimeInteracted = context.lastTimePurchased = new DateTime();
			context.timesPurchased = context.timesInteracted = 0;
		}
	}

	/// <summary>
	/// Searches shopItems first and then summonItems, returning the first item with a matching id,
	/// or null.
	/// </summary>
	public ShopItemData GetShopItemData (string shopItemID) {
		ShopItemData shopItemData = null;

		for (int i = 0; i < shopItems.Count; i++) {
			var itemData = shopItems [i];

			if (itemData != null && itemData.id == shopItemID) {
				shopItemData = itemData;
				break;
			}
		}

		if (shopItemData == null) {
			for (int i = 0; i < summonItems.Count; i++) {
				var itemData = summonItems [i];

				if (itemData != null && itemData.id == shopItemID) {
					shopItemData = itemData;
					break;
				}
			}
		}

		return shopItemData;
	}

	public ShopItemData GetSummonShopItemData (string shopItemID) {
		ShopItemData shopItemData = null;

		for (int i = 0; i < summonItems.Count; i++) {
			var itemData = summonItems [i];

			if (itemData != null && itemData.id == shopItemID) {
				shopItemData = itemData;
				break;
			}
		}

		return shopItemData;
	}

	/// <summary>
	/// Returns the first category entry that matches, or null.
	/// </summary>
	public ShopCategoryData GetShopCategoryData (ShopCategory category) {
		ShopCategoryData categoryData = null;
		for (int i = 0; i < shopCategories.Count; i++) {
			var itemData = shopCategories [i];

			if (itemData != null && itemData.category == category) {
				categoryData = itemData;
				break;
			}
		}

		return categoryData;
	}
	/// <summary>
	/// Returns a new list on each call, so callers can change it without touching purchaseItems.
	/// </summary>
	public List<KoPurchaseItem> GetPurchaseItems {
		get { return new List<KoPurchaseItem> (purchaseItems.Values); }
	}

	/// <summary>
	/// A null or unknown id gives null, and GetCostAfterModifiers treats a null window as always
	/// active.
	/// </summary>
	public KoTimeWindow GetTimeWindow (string itemWindowID) {
		KoTimeWindow timeWindow = null;
		if (itemWindowID != null) {
			timeWindows.TryGetValue (itemWindowID.StringToUInt (), out timeWindow);
		}
		return timeWindow;
	}

	/// <summary>
	/// Regular items take precedence; if both maps use the same key, the cooldown item is never
	/// returned here.
	/// </summary>
	public KoPurchaseItem GetPurchaseItem (string purchaseItemID) {
		KoPurchaseItem item = null;
		this.purchaseItems.TryGetValue (purchaseItemID.StringToUInt (), out item);
		if (item == null) {
			CoolDownPurchaseItem cd = null;
			this.cdPurchaseItems.TryGetValue (purchaseItemID.StringToUInt (), out cd);
			item = cd;
		}
		return item;
	}

	public CoolDownPurchaseItem GetCoolDownItem (string purchaseItemID) {
		CoolDownPurchaseItem cd = null;
		this.cdPurchaseItems.TryGetValue (purchaseItemID.StringToUInt (), out cd);
		return cd;
	}

	/// <summary>
	/// An item qualifies only if it has a cooldown and the current local time has reached
	/// lastTimePurchased plus that many hours, e.g. bought at 10:00 with cooldown 6, it qualifies
	/// from 16:00. One qualifying item is then picked at random, weighted by each item's weight.
	/// </summary>
	public CoolDownPurchaseItem GetAnAvailableCoolDownItem () {

		CoolDownPurchaseItem cd = null;

		List<int> weights = new List<int> ();
		List<CoolDownPurchaseItem> validOptions = new List<CoolDownPurchaseItem> ();

		cdPurchaseItems.ForEachValue (value => {

			var available = false;

			if (value.cooldown != null) {
				var pdata = CatPurchaseManager.Get.GetPurchaseItemContext (value);
				var unlockDT = pdata.lastTimePurchased.AddHours (value.cooldown.Value);
				available = unlockDT <= System.DateTime.Now;
			}

			if (available) {
				weights.Add (value.weight);
				validOptions.Add (value);
			}
		});

		cd = MathTools.GetRandom<CoolDownPurchaseItem> (validOptions, weights);

		return cd;
	}


	/// <summary>
	/// The scalar is not passed to the base call; it multiplies the result only once, at the end.
	/// </summary>
	public override Cost GetCostAfterModifiers (KoPurchaseItem purchaseItem, double scalar = 1) {
		Cost cost = new Cost (base.GetCostAfterModifiers (purchaseItem));
		for (int i = 0; i < purchaseDiscounts.Count; i++) {
			KoPurchaseDiscount discount = this.purchaseDiscounts [i];
			KoTimeWindow window = GetTimeWindow (discount.timeWindowID);
			bool isActive = (window == null || window.IsActive (MainGame.GameNow));
			bool isInternetRequirementsMet = (window == null || !window.requiresInternet || KoAssetLoader.HasInternetConnectionViaSideloader);
			// A discount applies when its window is missing or active, its internet requirement is
			// met and it lists the item; every matching discount works on the cost left by earlier
			// ones.
			if (isActive && isInternetRequirementsMet && discount.purchaseItemIDs.Contains (purchaseItem.ID)) {
				Cost newCost = new Cost ();
				cost.Currencies.ForEach ((key, value) => {
					Modifier tempMod = Modifier.Identity ();
					// Each currency amount goes through a fresh modifier, with its amount as Flat
					// and compounding reset to 1, and any negative result is clamped to 0.
					tempMod.PercentCompounding = 1;
					tempMod.Flat += value;
					switch(discount.op) {
					case (DISCOUNT_OP_FLAT):
						tempMod.Flat += discount.value;
						break;
					case (DISCOUNT_OP_PERCENT_COMPOUND):
						tempMod.PercentCompounding *= discount.value;
						break;
					case (DISCOUNT_OP_PERCENT_INCREMENTAL):
						tempMod.PercentIncrementing += discount.value;
						break;
					default:
						Debug.LogErrorFormat ("[CatPurchaseManager] Unknown discount operator \"{0}\"", discount.op);
						break;
					}
					newCost[key] = Math.Max (tempMod.Result, 0);
                });
				cost = newCost;
			}
		}
		return cost * scalar;
	}

	/// <summary>
	/// Enum.Parse throws on a name that is not a CurrencyType; a negative balance is reported as 0.
	/// </summary>
	public double GetCurrencyAmount (string currency) {
		CurrencyType type = (CurrencyType)Enum.Parse (typeof(CurrencyType), currency);
		double amount = PlayerInfo.Get.GetCurrency (type);
		return Math.Max (amount, 0);
	}

	/// <summary>
	/// Every CurrencyType gets an "amount_&lt;type&gt;" entry of 0. A free cost sets "amount" to 0
	/// and adds the FREE macro; otherwise each currency sets its own entry, "amount" and a macro of
	/// its key. With several currencies, "amount" and "currency" keep the last one enumerated. A
	/// null cost leaves only the zero entries.
	/// </summary>
	public static void GetReplacementsForCost (Cost cost, out Dictionary<string, string> replacements, out Dictionary<string, double> numbers, out HashSet<string> macros) {
		Dictionary<string, double> defaultNumbers = new Dictionary<string, double> ();
		replacements = new Dictionary<string, string> ();
		macros = new HashSet<string> ();
		numbers = null;

		KoMathTools.EnumForEach<CurrencyType> (delegate (CurrencyType currencyType) {
			defaultNumbers ["amount_" + currencyType.ToString ()] = 0;
		});
		numbers = defaultNumbers;

		if (cost != null) {
			if (cost.IsFree ()) {
				numbers ["amount"] = 0;
				macros.Add ("FREE");
			} else {
				foreach (KeyValuePair<string, double> currency in cost.Currencies) {
					switch (currency.Key) {
					case "Soft":
						replacements ["currency"] = CatLocalizationManager.Get.Translate ("soft_currency");
						break;
					case "Hard":
						replacements ["currency"] = CatLocalizationManager.Get.Translate ("hard_currency");
						break;
					case "Prestige":
						replacements ["currency"] = CatLocalizationManager.Get.Translate ("prestige_currency");
						break;
					case "AdCurrency":
						replacements ["currency"] = CatLocalizationManager.Get.Translate ("media_currency");
						break;
					case "Event":
						replacements ["currency"] = CatLocalizationManager.Get.Translate ("event_currency");
						break;
					}

					numbers ["amount_" + currency.Key] = currency.Value;
					numbers ["amount"] = currency.Value;
					macros.Add (currency.Key);
				}
			}
		}
	}

	public static bool ConvertPriceToDouble (string price, out double priceDouble, out string newPriceString, double scalar = 1, int precision = 2) {
		bool parsed = false;
		double value = 0;
		string digits = String.Empty;
		string prefix = String.Empty;
		string suffix = String.Empty;
		bool foundDigit = false;
		bool foundSeparator = false;
		// Scans right to left: characters before the first digit go to the suffix, other non-digit
		// characters after it go to the prefix, and only the rightmost comma or dot becomes the
		// decimal point. For "1.234,50 €" the digits are "1234.50" and the suffix is " €"; for
		// "$1,234.99" they are "1234.99" and the prefix is "$".
		for (int i = price.Length - 1; i >= 0; i--) {
			if (char.IsDigit (price [i])) {
				digits = price [i] + digits;
				foundDigit = true;
			} else if (price [i] == ',' || price [i] == '.') {
				if (!foundSeparator) {
					digits = '.' + digits;
					foundSeparator = true;
				}
			} else if (foundDigit) {
				prefix = price [i] + prefix;
			} else {
				suffix = price [i] + suffix;
			}
		}
		// With no digits the parse is skipped, and the method returns false with a value of 0.
		if (!String.IsNullOrEmpty (digits)) {
			parsed = double.TryParse (digits, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
		priceDouble = value * scalar;
		// "N" formatting uses the current culture, so the rebuilt string may use different
		// separators from the input.
		newPriceString = prefix + priceDouble.ToString ("N" + precision) + suffix;
		return parsed;
	}

	public override bool GiveItem (KoPurchaseItem item, int flags) {
		bool returnVal = false;
		if (item.RewardBehaviour == KoPurchaseRewardBehaviour.Regular)
		{
			for (int i = 0; i < item.Rewards.Count; i++) {
				KoReward reward = item.Rewards [i];
				RewardCategory rewardCategory = StringTools.ParseEnum<RewardCategory> (reward.Category, RewardCategory.NotAwardable);
                // Only cat-tier rewards from IAP items that are not being restored get the
                // GachaStar bonus, added to the enum value and capped at CatTier5, e.g. CatTier2
                // with a bonus of 2 becomes CatTier4 and CatTier4 becomes CatTier5. This depends
                // on CatTier1 to CatTier5 being consecutive enum values, and the raised tier is
                // written back into reward.Category.
                if ((rewardCategory == RewardCategory.CatTier1 || rewardCategory == RewardCategory.CatTier2 || rewardCategory == RewardCategory.CatTier3 || rewardCategory == RewardCategory.CatTier4 || rewardCategory == RewardCategory.CatTier5) && (flags & CatRewardManager.FLAG_RESTORED) == 0) {
					if (!String.IsNullOrEmpty (item.UnmodifiedCost.iapID)) {
						var gachaModifier = ModifierManager.Get.GetGlobalModifiers ("GachaStar");
						int gachaValue = (int)gachaModifier.Result;
						rewardCategory += gachaValue;
						if (rewardCategory > RewardCategory.CatTier5) {
							rewardCategory = RewardCategory.CatTier5;
						}
						reward.Category = rewardCategory.ToString ();
					}
				}
				if (!CatRewardManager.Get.Award (reward, flags)) {
					Debug.LogErrorFormat ("[CatPurchaseManager] GiveItem: Could not give the reward \"{0}\"", reward.ID ?? "[???]");
				}
			}
		} else {
			returnVal = base.GiveItem (item,flags);
		}
        // Ownership is recorded and the inventory event sent in both branches, whether or not each
        // award succeeded.
        MarkPurchaseItemAsOwned(item.ID);
        KoEvents.DispatchEvent (STORE_ITEM_ADDED_TO_INVENTORY, item);
		return returnVal;
	}

	public override void PurchaseItem (KoPurchaseItem item, string purchaseLocation, KoPurchaseManager.PurchaseCompleteCallback callback, double scalar = 1) {

		if (callback != null) {
			if (item != null) {
				// Purchases with an iapID need a PlayFab login to validate the transaction;
				// currency purchases go ahead without one.
				if (String.IsNullOrEmpty (item.UnmodifiedCost.iapID) || CatPlayFabManager.Get.IsLoggedIn) {
					KoEvents.DispatchEvent ("Purchase_Attempted", item, purchaseLocation);
					// Delegates combined with + run in order, so PurchaseCompleteIntercept records
					// the result before the caller's callback runs.
					base.PurchaseItem (item, purchaseLocation, (KoPurchaseManager.PurchaseCompleteCallback)PurchaseCompleteIntercept + callback, scalar);
				} else {
					// Error
					KoLogger.LogError ("Shop", "[CatPurchaseManager] PurchaseItem: PlayFab is not connected and can not validate transactions");
					callback.Invoke (item, purchaseLocation, new KoPurchaseResult () { resultCode = PurchaseResultConstants.RESULT_PLAYFAB_NOT_CONNECTED }, scalar);
				}
			} else {
				callback.Invoke (item, purchaseLocation, new KoPurchaseResult () { resultCode = PurchaseResultConstants.RESULT_UNKNOWN_PURCHASE_ITEM }, scalar);
			}
		} else {
			// A null callback only logs an error; no purchase is attempted.
			KoLogger.LogError ("CatPurchaseManager.PuchaseItem called with a null callback");
		}
	}

	/// <summary>
	/// Returns a copy, so callers cannot change the owned list directly.
	/// </summary>
	public List<string> GetPurchasedItemIDs () {
		return new List<string> (purchasedItemIDs);
	}

	public void MarkPurchaseItemAsOwned (string purchaseItemID) {
		if (!purchasedItemIDs.Contains (purchaseItemID)) {
			purchasedItemIDs.Add (purchaseItemID);
		}
	}

	/// <summary>
	/// A null id, an unknown id or a count of 0 all give false.
	/// </summary>
	public bool HasPurchasedIAP (string iapID) {
		int times = 0;
		if (iapID != null) {
			purchasedIAPs.TryGetValue (iapID, out times);
		}
		return times > 0;
	}

	/// <summary>
	/// Only regular purchase items are searched, and the first with a matching iapID is returned.
	/// </summary>
	public override KoPurchaseItem GetItemForIAPID (string iapMasterID) {
		KoPurchaseItem foundItem = null;
		foreach (var item in purchaseItems.Values) {
			if (item.UnmodifiedCost != null && item.UnmodifiedCost.iapID == iapMasterID) {
				foundItem = item;
				break;
			}
		}
		return foundItem;
	}

	public void AddToRestoredCats (CatInstance lastAwardedCat) {
		mRestoredCats.Add (lastAwardedCat);
	}

	List<CatInstance> mRestoredCats = new List<CatInstance> ();
	/// <summary>
	/// Collects cats awarded during a restore, which GiveItem leaves without the GachaStar bonus.
	/// </summary>
	protected void PurchaseCompleteIntercept (KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar = 1) {
		bool isIAP = !String.IsNullOrEmpty (item.UnmodifiedCost.iapID);

		CurrencyType currencyType = CurrencyType.Null;
		double cost = 0;
		// With several currencies, the type and the scaled amount of the last one enumerated are
		// reported.
		item.UnmodifiedCost.Currencies.ForEach (delegate (string key, double amount) {
			currencyType = (CurrencyType)Enum.Parse (typeof(CurrencyType), key);
			cost = amount * scalar;
		});

		if (!isIAP) {
			AnalyticsManager.EconomyPurchaseAttempted(item.ID, item.AnalyticsContext, currencyType, cost);
		}
		if (result.IsSuccessful) {
			if (!purchasedItemIDs.Contains (item.ID)) {
				purchasedItemIDs.Add (item.ID);
			}
			if (isIAP) {
				// Checked before the count is raised, so the flag is true on the first IAP ever
				// bought.
				bool isFirstIAP = !Get.HasMadeIAP ();
				IncrementIAPCount (item.UnmodifiedCost.iapID);
				KoEvents.DispatchEvent ("Purchase_Made", item, result, isFirstIAP, purchaseLocation);
			} else {
				AnalyticsManager.EconomyPurchaseSuccessful(item.ID, currencyType, cost);
			}
		} else {
			if (isIAP) {
				KoEvents.DispatchEvent ("Purchase_Failed", item, result.resultCode, purchaseLocation);
			} else {
				string resultValue = PurchaseResultConstants.GetResultCodeName (result.resultCode);
				AnalyticsManager.EconomyPurchaseFailed(item.ID, resultValue, currencyType, cost);
				if(result.resultCode == PurchaseResultConstants.RESULT_NOT_ENOUGH_CURRENCY) {
					KoEvents.DispatchEvent(NOT_ENOUGH_CURRENCY_EVENT, item, result, scalar);
				}					
			}
		}
	}

	protected override void RestorePurchasesStarted () {
		base.RestorePurchasesStarted ();
		// Clears cats left from an earlier restore so that only this restore's cats get stars.
		mRestoredCats.Clear ();
	}

	protected override void RestorePurchasesEnded () {
		base.RestorePurchasesEnded ();
		if (mRestoredCats.Count > 0) {
			// Apply the GachaStar by hand to the recently restored Cats
			ApplyStarsToRecentlyRestoredCats (mRestoredCats);
			mRestoredCats.Clear ();
		}
	}

	// Is there at least one IAP that we've purchased?
	public bool HasMadeIAP () {
		if (purchasedIAPs != null && purchasedIAPs.Count > 0) {
			foreach (var iap in purchasedIAPs) {
				if (iap.Value > 0) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A missing id starts at 1; after each increment the whole dictionary is serialized and pushed
	/// to PlayFab.
	/// </summary>
	protected void IncrementIAPCount (string iap) {
		int value = 0;
		if (purchasedIAPs.TryGetValue (iap, out value)) {
			purchasedIAPs [iap] = ++value;
		} else {
			purchasedIAPs [iap] = 1;
		}
		CatPlayFabManager.Get.PushSaveAtPath ("PurchasedIAPs", JsonConvert.SerializeObject (purchasedIAPs, Formatting.Indented));
	}


	private void ApplyStarsToRecentlyRestoredCats(List<CatInstance> restoredCats) {
		Modifier gachaStarMod = ModifierManager.Get.GetGlobalModifiers("GachaStar");
		// The modifier result is truncated to an int, and a result of 0 or less adds no stars.
		int gachaStarMod_result = (int)gachaStarMod.Result;
		if (gachaStarMod_result > 0) {
			// Apply the GachaStar by hand to the recently restored Cats
			for (int i = 0; i < restoredCats.Count; i++) {
				CatInstance restoredCat = restoredCats[i];
				restoredCat.NumberOfUnboostedStars += gachaStarMod_result;
			}
		}
	}
}
