/*
 * Offers a choice between two rewards, each shown with a sprite, a rarity background and title, a
 * consolation text and a hidden full value. The player can double the offer by watching a rewarded
 * ad or by paying hard currency. Either path hides the double option and swaps each consolation
 * text for the full value. Picking an entry closes the popup with the doubled flag, the chosen
 * index and the ad flags as return values. A heartbeat coroutine started on initialize closes the
 * popup once the player has no current quest instance.
 */
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe {
	public class PopupFairyYesNo : UIPopupBase {
		[SerializeField] protected Image rewardImage;
		[SerializeField] protected Image rewardBG;
		[SerializeField] protected Text  rewardValue;
		[SerializeField] protected Text  rewardText;
		[SerializeField] protected Text  consolationRewardText;
		
		[SerializeField] protected Image rewardImage2;
		[SerializeField] protected Image rewardBG2;
		[SerializeField] protected Text  rewardValue2;
		[SerializeField] protected Text  rewardText2;
		[SerializeField] protected Text  consolationRewardText2;
		
		[SerializeField] protected Text doubleCost;
		[SerializeField] protected Text takeYourPickText;
		
		[SerializeField] protected Color commonColor;
		[SerializeField] protected Color unCommonColor;
		[SerializeField] protected Color rareColor;
		
		[SerializeField] protected GameObject doubleObject;
		[SerializeField] protected GameObject adButton;

		/// <summary>
		/// isWaitingOnAd is cleared by the ad callback to release the WatchAd loop; wasAdAttempted
		/// is reset on each initialize and set when an ad is started.
		/// </summary>
		protected bool isWaitingOnAd;
		protected bool isAdSuccessful;
		protected bool wasAdAttempted;

		/// <summary>
		/// Set by a successful ad or a paid double; returned first by both take methods.
		/// </summary>
		protected bool isDoubled;
		
		/// <summary>
		/// Expected args: [0] first sprite, [1] first value, [2] first rarity, [3] first
		/// consolation text, and [4] to [7] the same for the second entry; an entry whose strings
		/// are missing or of another type gets an empty title.
		/// </summary>
		public override void OnInitialize(object[] args) {
			base.OnInitialize(args);

			wasAdAttempted = false;
			StartCoroutine(HeartBeat());
			
			if (rewardImage) {
				if (args.Length >= 1 && args[0] is Sprite) {
					rewardImage.gameObject.SetActive(true);
					rewardImage.sprite = args[0] as Sprite;
				} else {
					rewardImage.gameObject.SetActive(false);
				}
			}
			
			if (rewardImage2) {
				if (args.Length >= 5 && args[4] is Sprite) {
					rewardImage2.gameObject.SetActive(true);
					rewardImage2.sprite = args[4] as Sprite;
				} else {
					rewardImage2.gameObject.SetActive(false);
				}
			}
			
			
			if (rewardText) {
				// All three strings must be present; the value text then takes the consolation
				// text's color so the later swap keeps the same tint.
				if (args.Length >= 4 && args[1] is string && args[2] is string && args[3] is string) {
					
					rewardValue.text = (string)args[1];
					
					BackgroundandTitleForRarity(rewardText, rewardBG, consolationRewardText, (string)args[2]);
					
					consolationRewardText.text = (string)args[3];
					
					rewardValue.color = consolationRewardText.color;
					
				} else {
					rewardText.text = string.Empty;
				}
			}
			
			if (rewardText2) {
				if (args.Length >= 8 && args[5] is string && args[6] is string && args[7] is string ) {
					
					rewardValue2.text = (string)args[5];
					
					BackgroundandTitleForRarity(rewardText2, rewardBG2, consolationRewardText2, (string)args[6]);
					
					consolationRewardText2.text = (string)args[7];
					
					rewardValue2.color = consolationRewardText2.color;
					
				} else {
					rewardText2.text = string.Empty;
				}
			}
			
			// Until a double is bought, each entry shows its consolation text and hides its full
			// value.
			consolationRewardText.gameObject.SetActive(true);
			rewardValue.gameObject.SetActive(false);
			
			consolationRewardText2.gameObject.SetActive(true);
			rewardValue2.gameObject.SetActive(false);


			// Ad readiness is checked only here, at initialize, to decide whether the ad button
			// appears.
			adButton.SetActive(KoSingletonManager<CatAds>.Get.IsAdReady);
			
			string friendlyDoubleString;
			string friendlyDoubleScaleString;
			
			// The cost is turned into a number and scale pair, which fill the amount and scale
			// fields of the localized currency label.
			int doubleCostValue = KoSingletonManager<StaticVariables>.Get.GetInt("blimpDoubleHardCost");
			
			MathTools.CreateFriendlyNumString(doubleCostValue, out friendlyDoubleString, out friendlyDoubleScaleString);
			var fields = new Dictionary<string, string>();
			fields.Add("amount", friendlyDoubleString);
			fields.Add("scale", friendlyDoubleScaleString);
			
			doubleCost.text = CatLocalizationManager.Get.Translate("main_panel_hard_currency", fields);
		}
		
		public void TakeFirstEntry() {
			int index = 0;
			// Return order is doubled, index, ad success, ad attempted; TakeSecondEntry uses the
			// same order with index 1.
			returnValues = new List<object>() { isDoubled , index, isAdSuccessful , wasAdAttempted };
			AnimateAndClose();
		}
		
		public void TakeSecondEntry() {
			int index = 1;
			returnValues = new List<object>() { isDoubled , index, isAdSuccessful, wasAdAttempted };
			AnimateAndClose();
		}
		
		public void WatchForDouble() {
			StartCoroutine(WatchAd());
		}
		
		/// <summary>
		/// Polls every two seconds and closes the popup once the current quest instance is null,
		/// including on the very first check.
		/// </summary>
		IEnumerator HeartBeat() {
			//inifinitly wait while quest is active
			while (PlayerInfo.Get.currentQuestInstance != null) {
				yield return new WaitForSeconds(2f);
			}
			
			AnimateAndClose();
			
			yield return null;
		}

		IEnumerator WatchAd() {
			isAdSuccessful = false;
			isWaitingOnAd = true;
			wasAdAttempted = true;
			
			// The callback records the outcome, marks the offer doubled only on success, and
			// dispatches an AdEnded event carrying the result.
			KoSingletonManager<CatAds>.Get.ShowAd((bool successful) => { 
				isWaitingOnAd = false;
				isAdSuccessful = successful;
				isDoubled = successful;
				KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
			}, GetType().Name);
		
			// Waits one physics step at a time until the callback clears isWaitingOnAd; a failed
			// ad leaves the display unchanged.
			while (isWaitingOnAd) {
				yield return new WaitForFixedUpdate();
			}
			
			if (isAdSuccessful) {
				doubleObject.SetActive(false);
				consolationRewardText.gameObject.SetActive(false);
				rewardValue.gameObject.SetActive(true);
				
				consolationRewardText2.gameObject.SetActive(false);
				rewardValue2.gameObject.SetActive(true);

				if (takeYourPickText) {
					takeYourPickText.gameObject.SetActive(true);
				}
			}
		}
		
		public void PayForDouble() {
			int doubleCostValue = KoSingletonManager<StaticVariables>.Get.GetInt("blimpDoubleHardCost");
			string item = "blimp_double";
			
			// The attempt is logged before the affordability check, so an unaffordable purchase
			// logs both an attempt and a failure.
			AnalyticsManager.EconomyPurchaseAttempted(item, "pay for double", CurrencyType.Hard, doubleCostValue);
			
			if (PlayerInfo.Get.CanAfford(CurrencyType.Hard, doubleCostValue)) {
				isDoubled = true;
				
				consolationRewardText.gameObject.SetActive(false);
				rewardValue.gameObject.SetActive(true);
				
				consolationRewardText2.gameObject.SetActive(false);
				rewardValue2.gameObject.SetActive(true);
				
				doubleObject.SetActive(false);
				
				PlayerInfo.Get.SubtractCurrency(CurrencyType.Hard, -doubleCostValue, item);							
			} else {
				
				AnalyticsManager.EconomyPurchaseFailed(item,"not enough currency", CurrencyType.Hard, doubleCostValue);
				// The shortfall is cost minus current balance, e.g. a cost of 50 with 20 held asks
				// for 30.
				StartCoroutine(GlobalUI.Get.NotEnoughCurrency("Hard", doubleCostValue - PlayerInfo.Get.GetCurrency(CurrencyType.Hard)));
			}
		}
		
		/// <summary>
		/// Epic and Legendary reuse the rare background with their own titles; an unknown rarity
		/// logs an error and leaves the background and title unchanged.
		/// </summary>
		void BackgroundandTitleForRarity(Text title, Image bg, Text desc, string rarity){
			switch (rarity) {
				case "Common":
					bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas" , "store_button_buff_common");
					title.text = CatLocalizationManager.Get.Translate("rarity_common");
					break;
				case "Uncommon":
					bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas" , "store_button_buff_uncommon");
					title.text = CatLocalizationManager.Get.Translate("rarity_uncommon_lighter");
					break;
				case "Rare":
					bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas" , "store_button_buff_rare");
					title.text = CatLocalizationManager.Get.Translate("rarity_rare");
					break;
				case "Epic":
					bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas" , "store_button_buff_rare");
					title.text = CatLocalizationManager.Get.Translate("rarity_epic");
					break;
				case "Legendary":
					bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas" , "store_button_buff_rare");
					title.text = CatLocalizationManager.Get.Translate("rarity_legendary");
					break;
				default:
					UnityEngine.Debug.LogError(rarity + "is not a valid rarity type");
					break;
			}
		}

		#region Phase Stuff
		/// <summary>
		/// Pushing on enable and popping on disable keeps the popup phase paired with the object's
		/// active state.
		/// </summary>
		private void OnEnable() {
			GamePhases.Get.Push(GamePhase.Popup, true);
		}
		private void OnDisable() {
			GamePhases.Get.Pop(true);
		}
		#endregion
	}
}
