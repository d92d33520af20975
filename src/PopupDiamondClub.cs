/*
 * Offers a shop item, given directly or looked up by ID, with its rewards in description lines,
 * its cost and a purchase flow. OnInitialize collects reward numbers into one dictionary, which is
 * passed to the translator both raw and formatted as replacements. OnClickPurchase records the
 * interaction, then calls StartPurchase directly or after a successful rewarded ad. StartPurchase
 * shows a wait popup only for items with an iapID. OnPurchaseFinished closes that popup, reports
 * failures, records successful purchases and closes this popup.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Core;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class PopupDiamondClub : UIPopupBase
{
	[SerializeField]
	private Text[] descriptionLines;

	[Header("Cost")]
	[SerializeField]
	protected CostComponent cost;

	[SerializeField]
	protected Button purchaseButton;

	protected ShopItemData data;

	protected UITHandle<UIEntityBase> waitHandle;

	public override void OnInitialize(params object[] args)
	{
		base.OnInitialize(args);

		// args[0] is either the item itself or its ID string; any other type gives a null ID for
		// the lookup.
		if(args[0] is ShopItemData){
			data = args[0] as ShopItemData;
		}
		else{
			data = CatPurchaseManager.Get.GetShopItemData(args[0] as string);
		}

		//If its valid
		if(data != null){
			//Reward
			Dictionary<string, string> replacements = new Dictionary<string, string>();

			//Rewards
			Dictionary<string, double> rewards = new Dictionary<string, double>
			{
				{"soft", 0 },
				{"hard", 0 },
				{"prestige", 0 },
				{"media", 0 },
				{"box", 0 },
				{"scope", data.PurchaseItem != null ? data.PurchaseItem.Scope : 0 }
			};

			// The reward numbers, description and cost are all filled only inside this check.
			if (data.PurchaseItem != null)
			{
				for (int i = 0; i < data.PurchaseItem.Rewards.Count; ++i)
				{
					KoReward reward = data.PurchaseItem.Rewards[i];
					// Each reward gets an indexed key, so two rewards give amount0 and amount1,
					// besides the category totals added next.
					rewards["amount" + i.ToString()] = reward.Quantity;
					CatRewardManager.AddRewardToNumbers(rewards, reward.Category, reward.Quantity, reward.Item);
				}

				// Every number, including the zero defaults, is formatted with N0 under the same
				// key as a text replacement.
				rewards.ForEach((key, value) => {
					replacements[key] = CatLocalizationManager.Get.FormatNumber(value, "N0");
				});

				//UI Wrap
				{
					//Description
					if (descriptionLines != null)
					{
						// The translated text is split on newlines and line i goes to label i;
						// extra lines or extra labels are ignored, and null labels are skipped.
						string[] lines = CatLocalizationManager.Get.Translate("diamondclub_popup_desc", replacements, rewards).Split('\n');
						for (int i = 0; i < descriptionLines.Length && i < lines.Length; ++i)
						{
							Text text = descriptionLines[i];
							if (text)
							{
								//Fetch
								text.text = lines[i];
							}
						}
					}

					//Cost
					if (cost){
						if (data.PurchaseItem != null)
						{
							cost.gameObject.SetActive(true);
							cost.SetCost(data.PurchaseItem, 1);
						}
						else
						{
							cost.gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}

	public void OnClickPurchase()
	{
		if(data != null && data.PurchaseItem != null){
			ShopItemContext context = PlayerInfo.Get.GetShopItemContext(data);
			// Counted on click, before any ad or purchase result.
			++context.timesInteracted;
			context.lastTimeInteracted = MainGame.GameNow;

			if (data.requiresAd)
			{
				// The purchase starts only after a successful ad, but the AdEnded event is sent
				// either way.
				CatAds.Get.ShowAd(delegate (bool successful){
					if (successful)
					{
						StartPurchase();
					}

					//ANALYTIC
					KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
				}, GetType().Name);
			}
			else{
				StartPurchase();
			}
		}
	}

	public void StartPurchase()
	{
		if (data != null && data.PurchaseItem != null)
		{
			//Wait
			if (!string.IsNullOrEmpty(data.PurchaseItem.UnmodifiedCost.iapID))
			{
				// Only items with an iapID get a wait popup; otherwise waitHandle keeps whatever
				// it held.
				IUIPrototype waitPrototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
				waitHandle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(waitPrototype, CatLocalizationManager.Get.Translate("ui_please_wait"));
			}

			CatPurchaseManager.Get.PurchaseItem(data.PurchaseItem, GetType().Name, OnPurchaseFinished, 1);
		}
	}

	private void OnPurchaseFinished(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scaler)
	{
		//Kill popup
		if(waitHandle != null){
			waitHandle.Entity.Close();
		}

		if (item != null)
		{
			//Analytic log
			KoLogger.Log("Store", string.Format("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, PurchaseResultConstants.GetResultCodeName(result.resultCode)));

			//Not successful and from iap
			if(!string.IsNullOrEmpty(item.UnmodifiedCost.iapID) && !result.IsSuccessful){
				//Result
				string purchaseResultTitle = CatLocalizationManager.Get.Translate("shop_result");
				IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_purchase_result");
				// Uses the purchase sprite when purchaseAtlasID is set, and the regular shop
				// sprite otherwise.
				GlobalUI.Get.FullscreenUI.Spawn(prototype, purchaseResultTitle, (string.IsNullOrEmpty(data.purchaseAtlasID))? KoAssetLoader.LoadSpriteFromAtlas(data.atlasID, data.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(data.purchaseAtlasID, data.purchaseSpriteID), KoLocalizationManager.Get.Translate("ui_shop_title"));
			}

			//Successful
			if (result.IsSuccessful)
			{
				//Analytics
				KoEvents.DispatchEvent("shopEntryItemPurchased", item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);

				//Purchase history
				ShopItemContext context = PlayerInfo.Get.GetShopItemContext(data);
				// Purchase history is updated only on success and uses DateTime.Now, whereas the
				// interaction time uses MainGame.GameNow.
				++context.timesPurchased;
				context.lastTimePurchased = DateTime.Now;

				//Exit
				AnimateAndClose();
			}
			//Failed
			else
			{
				//Analytics
				KoEvents.DispatchEvent("shopEntryItemFailedToPurchase", item.FirstItem, item.ID);
			}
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
