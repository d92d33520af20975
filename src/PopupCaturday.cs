/*
 * Lists the cats that can be bought on Caturdays in a scroll area, with a details panel, and runs
 * the purchase of the selected cat. OnInitialize creates one entry per qualifying CatData and an
 * optional preview, then clicks the entry matching a CatData passed in args[0], or the first
 * entry. Entry clicks reach OnCaturdayEntryClicked, which moves the highlight and fills the
 * preview, cost and labels. ClickPurchase records the cat, shows a wait popup and, when the
 * purchase reports back, either refreshes and announces the new cat or shows a localized failure
 * message.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class PopupCaturday : UIPopupBase
{
	[SerializeField, Header("Scroll Area")]
	protected Transform scrollContainer;

	[SerializeField]
	protected GameObject scrollItemPrefab;

	[SerializeField]
	protected ScrollRect scrollRect;

	[SerializeField]
	protected GridLayoutGroup grid;


	[SerializeField, Header("Details Area")]
	protected Transform previewContainer;

	[SerializeField]
	protected GameObject previewPrefab;

	[SerializeField]
	protected Text catTitleLabel;

	[SerializeField]
	protected Text catDescriptionLabel;

	[SerializeField]
	protected CostComponent costComponent;

	//Runtime
	protected ShopCatPreview preview;
	/// <summary>
	/// Set only by OnCaturdayEntryClicked; ClickPurchase does nothing while it is null.
	/// </summary>
	protected CaturdayEntry selectedEntry;
	/// <summary>
	/// Holds the wait popup between the start of a purchase and its result callback, which despawns
	/// it and clears the field.
	/// </summary>
	protected UIHandle waitHandle;
	protected List<CaturdayEntry> entries;

	public override void OnInitialize(params object[] args)
	{
		base.OnInitialize(args);

		CatData preselectedCat = null;
		// Any other argument leaves preselectedCat null, so the first entry is selected.
		if (args.Length > 0 && args[0] is CatData){
			preselectedCat = args[0] as CatData;
		}

		//UI Wrap
		{
			List<CatData> allCats = KoSingletonManager<CharacterManager>.Get.GetAllCatData();
			// Sized for every cat, although only the purchasable ones are added.
			entries = new List<CaturdayEntry>(allCats.Count);

			int indexToSelect = 0;

			//Preview
			if(previewContainer != null && previewPrefab != null){
				GameObject previewCopy = Instantiate(previewPrefab);
				previewCopy.transform.SetParent(previewContainer, false);
				preview = previewCopy.GetComponent<ShopCatPreview>();
			}

			//Add entries
			for(int i = 0; i < allCats.Count; ++i){
				CatData currentCat = allCats[i];

				if(currentCat != null && currentCat.IsPurchasableOnCaturdays()){
					GameObject scrollCopy = Instantiate(scrollItemPrefab);
					scrollCopy.transform.SetParent(scrollContainer, false);

					//Entry Manager
					CaturdayEntry entry = scrollCopy.GetComponent<CaturdayEntry>();
					entry.Initialize(currentCat);
					// Entry clicks are routed through this handler, which is where selectedEntry
					// gets set.
					entry.onClickEntry += OnCaturdayEntryClicked;
					entries.Add(entry);

					if(currentCat == preselectedCat){
						// The index is a position in entries, not in allCats, because skipped cats
						// have no entry. Example: allCats [A not purchasable, B, C] with C
						// preselected gives entries [B, C] and indexToSelect 1.
						indexToSelect = entries.Count - 1;
					}
				}
			}

			//Select entry
			if(entries.Count > 0){
				entries[indexToSelect].ClickEntry();
			}
		}
	}

	public void ClickPurchase(){
		// Purchasability is checked again at click time, not only when the list was built.
		if(selectedEntry && selectedEntry.catData.IsPurchasableOnCaturdays()){
			//Mem.
			CatPurchaseManager.Get.caturdayCatToPurchase = selectedEntry.catData.actorID;

			//Wait
			waitHandle = Manager.Spawn("ui_popup_simple_wait", CatLocalizationManager.Get.Translate("ui_please_wait"));

			//Attempt purchase
			KoPurchaseItem purchaseItem = CatPurchaseManager.Get.GetPurchaseItem(selectedEntry.catData.caturdayPurchaseItemID);
			// The purchase finishes asynchronously; the wait popup is despawned first, whatever
			// the outcome.
			KoSingletonManager<KoPurchaseManager>.Get.PurchaseItem(purchaseItem, GetType().Name, delegate(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar) {
				//Kill wait
				Manager.DespawnHandle(waitHandle);
				waitHandle = null;

				//Success
				if(result.IsSuccessful){
					//Refresh
					preview.Refresh(ActorID.Null);
					selectedEntry.Refresh();

					//Feedback
					Manager.Spawn("ui_popup_new_cat_in_inventory");
				}
				//Failed
				else{
					//Prepare params.
					Dictionary<string, double> analyticsArgs = new Dictionary<string, double>();
					analyticsArgs["resultCode"] = result.resultCode;

					//Fetch messasge
					string localizationKey = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));
					// The key uses the result code padded to four digits, e.g. code 12 gives
					// "purchase_failed_code_0012"; codes with no translation fall back to the
					// unknown-code key.
					if(!CatLocalizationManager.Get.HasKey(localizationKey)){
						localizationKey = "purchase_failed_unknown_code";
					}

					//Localize stuff
					string title = CatLocalizationManager.Get.Translate("shop_result");
					string description = CatLocalizationManager.Get.Translate(localizationKey, null, analyticsArgs);

					//Feedback
					Manager.Spawn("ui_popup_simple_okay", title, description);
				}
			}, 1d);
		}
	}

	/// <summary>
	/// The old entry is unhighlighted before the new one is set, so only one entry shows as
	/// selected; each details widget is filled only if it is assigned.
	/// </summary>
	protected void OnCaturdayEntryClicked(CaturdayEntry entry){
		//Mem.
		if(selectedEntry){
			selectedEntry.SetSelected(false);
		}
		selectedEntry = entry;
		selectedEntry.SetSelected(true);

		//Preview
		if(preview){
			preview.Refresh(entry.catData.actorID);

			//Color?
			preview.SaturateImages(entry.catData.IsPurchasableOnCaturdays());
		}

		//Cost
		if(costComponent){
			KoPurchaseItem purchaseItem = CatPurchaseManager.Get.GetPurchaseItem(entry.catData.caturdayPurchaseItemID);
			// The cost is always shown for a quantity of 1.
			costComponent.SetCost(purchaseItem, 1);
		}

		//Description
		if(catTitleLabel){
			catTitleLabel.text = CatLocalizationManager.Get.Translate(entry.catData.name);
			catTitleLabel.color = entry.catData.rarityColor;
		}
		if(catDescriptionLabel){
			Dictionary<string, string> replacements = new Dictionary<string, string>();
			// The faction enum name is lowercased and appended to "faction_" to form the
			// translation key.
			replacements["faction"] = CatLocalizationManager.Get.Translate("faction_" + entry.catData.Faction.ToString().ToLower());
			catDescriptionLabel.text = CatLocalizationManager.Get.Translate("cat_faction", replacements);
		}
	}

	private void OnEnable()
	{
		GamePhases.Get.Push(GamePhase.Popup, true);
	}

	private void OnDisable()
	{
		GamePhases.Get.Pop(true);
	}
}
