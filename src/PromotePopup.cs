/*
 * Confirms promoting a cat to one more star, in one of two ways chosen by the optional fourth
 * argument. When that argument is absent or false, Confirm merges two cats of the current star
 * into a new one. When it is true, Confirm spends Enhance currency to upgrade a single cat.
 * OnInitialize shows the cost for the cat's rarity and star number, the reward text and the
 * matching description. Both paths add the new instance, remove the old ones, dispatch events and
 * play the fusion animation. WaitToClose then rebuilds the panel's promote view and closes the
 * popup once that animation is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.TabPopup;
using Quavarel.Utils;
using Quavarel.Managers;
using Quavarel.UI;
using Catastrophe;

using System.Collections;

public class PromotePopup : UIPopupBase
{
	[SerializeField]
	private List<GameObject> stars = new List<GameObject>();

	[SerializeField]
	private Text		promoteCost;

	[SerializeField]
	private Button		mergeButton;

	[SerializeField]
	private Button		enhanceButton;

	[SerializeField]
	private Text		catName;

	[SerializeField]
	private Text		recieveAmount;

	[SerializeField]
	private KoLocalizableText
						desc;

	private bool		cost;

	private int			starNumber = 1;

	private CatData		data;

	private Catastrophe.CatabasePanel
						catabase;

	public override void OnInitialize (object[] args)
	{
		data = (CatData)args [0];
		starNumber = (int)args [1];
		catabase = (Catastrophe.CatabasePanel)args [2];

		// With only three arguments, cost stays false, which selects the merge path.
		if (args.Length > 3)
		{
			cost = (bool)args[3];
		}

		catName.text = KoSingletonManager<KoLocalizationManager>.Get.Translate ("promote_agent", new Dictionary<string, string> () { { "cat", CatLocalizationManager.Get.Translate (data.name).ToUpper () } });

		for (int i = 0; i < stars.Count; ++i)
		{
			// Using i <= starNumber turns on starNumber + 1 objects, for example 2 when starNumber
			// is 1. This matches the NumberOfBoostedStars given to the new instance.
			stars [i].SetActive (i <= starNumber);
		}

		double value  = PlayerInfo.Get.GetEnhancmentValue (data.defaultRarity, starNumber);
		string format = string.Empty;
		string num    = string.Empty;

		MathTools.CreateFriendlyNumString (value, out num, out format);

		promoteCost.text = CatLocalizationManager.Get.Translate("promote_confirm_spend", new Dictionary<string, string>()
			{
				{"amount", num},
				{"scale", format}
			}
		);

		recieveAmount.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("achievement_reward_content", new Dictionary<string, string>()
			{
				{"amount", "1"}
			}
		);

		desc.LocalizationID = cost ? "promote_confirm_desc2" : "promote_confirm_desc";
	}

	public void Confirm ()
	{
		if (cost) {
			EnhanceClicked ();
		} else {
			MergeClicked ();
		}
	}

	public void MergeClicked ()
	{
		var inst = new CatInstance (data);
		// The new instance has one star more than the cats being merged.
		inst.NumberOfBoostedStars = (starNumber + 1);

		CatInventoryManager.Get.AddItem (inst, false);

		var oldInst = CatInventoryManager.Get.GetItemsOfType<CatInstance>(
			new CatActorIDRestriction(data.actorID),
			new CatStarRestriction(starNumber)
		);

		// The query must return at least two matching cats, or the indexing throws. Index 1 is
		// removed before index 0.
		CatInventoryManager.Get.RemoveItem(oldInst [1]);
		CatInventoryManager.Get.RemoveItem(oldInst [0]);

		KoEvents.DispatchEvent("INCREMENT_STAT", "CATS_MERGED", 1.0);
		KoEvents.DispatchEvent("CatsFused", inst, 0.0);

		StartCoroutine (WaitToClose (GlobalUI.Get.FullscreenUI.Spawn ("ui_tabpopup_fusion_animation", inst)));
	}

	private IEnumerator WaitToClose (UIHandle handle)
	{
		// Both promote paths pass their fusion animation handle here. The panel is rebuilt only
		// after that popup is gone.
		while (handle.isAlive)
		{
			yield return new WaitForEndOfFrame ();
		}

		catabase.RebuildPromote (true);
		Close ();
	}

	public void EnhanceClicked ()
	{
		// If the Enhance balance is below the cost for this rarity and star number, nothing
		// happens and the popup stays open.
		if (PlayerInfo.Get.EnhanceCurrency >= PlayerInfo.Get.GetEnhancmentValue(data.defaultRarity, starNumber))
		{
			var inst = new CatInstance (data);
			inst.NumberOfBoostedStars = (starNumber + 1);

			double value  = PlayerInfo.Get.GetEnhancmentValue(data.defaultRarity, starNumber);
			PlayerInfo.Get.SubtractCurrency (CurrencyType.Enhance, -value, "Enhance");

			CatInventoryManager.Get.AddItem (inst, false);

			var oldInst = CatInventoryManager.Get.GetItemsOfType<CatInstance>(
				new CatActorIDRestriction(data.actorID),
				new CatStarRestriction(starNumber)
			);

			// Only one old cat is consumed here, while MergeClicked consumes two.
			CatInventoryManager.Get.RemoveItem(oldInst [0]);

			KoEvents.DispatchEvent ("enhance_cat", data.actorID);
			StartCoroutine (WaitToClose (GlobalUI.Get.FullscreenUI.Spawn ("ui_tabpopup_fusion_animation", inst)));
		}
	}
}
