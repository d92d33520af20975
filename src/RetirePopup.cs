/*
 * Confirms retiring one cat of a given star number in exchange for Enhance currency. OnInitialize
 * shows the cat's name, starNumber star objects, and the retire value for its rarity and stars.
 * Retire removes the first matching cat, adds that same value, rebuilds the panel's promote view
 * and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;
using Quavarel.UI;
using Catastrophe;

public class RetirePopup : UIPopupBase 
{
	[SerializeField]
	private Text	shardsGiven;

	[SerializeField]
	private Text	catName;

	[SerializeField]
	private List<GameObject> stars = new List<GameObject>();

	private int			starNumber = 1;

	private CatData		data;

	private CatabasePanel
						catabase;

	public override void OnInitialize (object[] args)
	{
		data = (CatData)args [0];
		starNumber = (int)args [1];
		catabase = (CatabasePanel)args [2];

		catName.text = KoSingletonManager<KoLocalizationManager>.Get.Translate ("retire_cat_question", new Dictionary<string, string>() 
			{
				{"cat", CatLocalizationManager.Get.Translate(data.name).ToUpper() }
			}
		);

		for (int i = 0; i < stars.Count; ++i)
		{
			// Using i < starNumber shows exactly starNumber stars, for example 3 when starNumber
			// is 3.
			stars [i].SetActive (i < starNumber);
		}

		string format = string.Empty;
		string value  = string.Empty;
		MathTools.CreateFriendlyNumString (PlayerInfo.Get.GetRetireValue (data.defaultRarity, starNumber), out value, out format);

		shardsGiven.text = CatLocalizationManager.Get.Translate ("shards_currency", new Dictionary<string, string>() {
			{ "amount", value },
			{ "scale", format }
		});
	}

	public void Retire ()
	{
		var oldInst = CatInventoryManager.Get.GetItemsOfType<CatInstance>(
			new CatActorIDRestriction(data.actorID),
			new CatStarRestriction(starNumber)
		);

		// If no matching cat is found, nothing is removed, but the currency below is still added.
		if (oldInst.Count > 0) {
			CatInventoryManager.Get.RemoveItem(oldInst [0]);
		}

		double value  = PlayerInfo.Get.GetRetireValue (data.defaultRarity, starNumber);
		PlayerInfo.Get.AddCurrency (CurrencyType.Enhance, value);

		catabase.RebuildPromote (false);
		Close ();
	}
}
