/*
 * Single-item store popup that implements the shop manager interface, so its shop entry can route
 * purchases back through it. OnInitialize takes a shop item ID and a title localization key, loads
 * the item data, and instantiates that item's entry prefab centred in the content area. Buy
 * forwards to the first entry's purchase click. StartPurchase opens a wait popup for real-money
 * items, starts the purchase, and passes a delegate built by OnPurchaseComplete. That delegate
 * closes the wait popup, shows result popups, runs the caller's callback, dispatches shop events
 * and can rebuild buffs. The scroll and summon interface members do nothing here.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Catastrophe;

using Quavarel;
using Quavarel.Core;
using Quavarel.Store;
using Quavarel.Tuning;
using Quavarel.UI;
using Quavarel.Managers;


namespace Quavarel.UI
{
	// A minimal store that shows up a single purchase item.
	public class PopupMiniStore : UIPopupBase, IShopManager
	{
		[SerializeField]
		private GameObject content;

		[SerializeField]
		private Text title;

		private List<ShopItemEntry> items = new List<ShopItemEntry>();

		private ShopItemData data;


		protected KoPurchaseManager.PurchaseCompleteCallback purchaseCallback;

		protected UITHandle<UIEntityBase> waitHandle;


		public override void OnInitialize(params object[] args)
		{
			base.OnInitialize(args);

			// args[0] is the shop item ID and args[1] is the title key. With fewer than two
			// arguments, nothing is loaded and no entry is created.
			if ( args != null && args.Length >= 2 )
			{

				this.title.text = CatLocalizationManager.Get.Translate((string)args[1]);

				this.data = CatPurchaseManager.Get.GetShopItemData((string)args[0]);

				this.CreateShopItem(this.data);

			}
		}

		/// <summary>
		/// Gives shop entries the popup's own Manager through the interface.
		/// </summary>
		public IUIManager UIManager { get { return Manager; } }

		public void ScrollToObject(int indexOfParent, int indexOfSelf)
		{

		}

		public void SummonCat(List<CatInstance> cats, GachaBoxData data)
		{

		}

		public void Buy()
		{
			// Only the first entry is used, and it exists only if OnInitialize found the prefab.
			this.items[0].OnClickPurchase();
		}

		private void CreateShopItem(ShopItemData itemData)
		{
			// The prefab is loaded from Resources by the item's prefab ID. If it is missing, an
			// error is logged and no entry is added.
			GameObject prefab_shopEntry = Resources.Load<GameObject>(itemData.prefabID);

			if ( prefab_shopEntry )
			{
				GameObject shopEntry = GameObject.Instantiate(prefab_shopEntry, Vector3.zero, Quaternion.identity);

				// Parenting with worldPositionStays set to false keeps the prefab's local layout
				// instead of its world position.
				shopEntry.transform.SetParent(this.content.transform, false);
				
				// The entry takes the popup's own height and its LayoutElement minimum width, and
				// is anchored at the parent's centre, so a popup 600 high with a minimum width of
				// 400 gives a 400 by 600 entry.
				float height = GetComponent<RectTransform>().sizeDelta.y;

				float width = shopEntry.GetComponent<LayoutElement>().minWidth;

				RectTransform rect = shopEntry.GetComponent<RectTransform>();

				rect.sizeDelta = new Vector2(width, height);

				rect.anchorMax = new Vector2(.5f, .5f);

				rect.anchorMin = new Vector2(.5f, .5f);

				ShopItemEntry item = shopEntry.GetComponent<ShopItemEntry>();

				this.items.Add(item);

				// The entry is added to items before Initialize and receives this popup as its
				// shop manager.
				item.Initialize(this, itemData);

				item.ButtonActive = false;
			}
			else
			{
				KoLogger.LogError(string.Format("[ShopScrollEntry] CreateShopItem: Unable to find prefab \"{0}\" for item \"{1}\"", itemData.prefabID, itemData.id));
			}
		}

		/// <summary>
		/// Read at the end of every purchase completion. When it is true, buffs and abilities are
		/// rebuilt and a global damage update event is sent.
		/// </summary>
		public virtual bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }

		public void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null)
		{
			// The caller's callback is stored in a field and run from the completion delegate, so
			// a second purchase started before the first completes replaces it.
			this.purchaseCallback = callback;

			// A non-empty IAP ID marks a real-money purchase. Only those get the wait popup, whose
			// handle is kept for the completion delegate to close.
			if ( !string.IsNullOrEmpty(item.UnmodifiedCost.iapID) )
			{
				IUIPrototype proto = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");

				this.waitHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(proto, CatLocalizationManager.Get.Translate("ui_please_wait"));
			}

			// OnPurchaseComplete is called now to build the delegate, which captures shopItem for
			// when the result arrives.
			CatPurchaseManager.Get.PurchaseItem(item, this.GetType().Name, this.OnPurchaseComplete(shopItem), purchaseScaler);
		}

		protected KoPurchaseManager.PurchaseCompleteCallback OnPurchaseComplete(ShopItemData shopItem)
		{
			return delegate(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar)
			{
				// Close the wait window
				if ( waitHandle != null )
				{
					waitHandle.Entity.Close();	
				}

				if ( item != null )
				{
					KoLogger.Log( "Store", string.Format("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, PurchaseResultConstants.GetResultCodeName(result.resultCode)) );

					if ( !string.IsNullOrEmpty(item.UnmodifiedCost.iapID) )
					{
						string title = CatLocalizationManager.Get.Translate("shop_result");

						string desc = CatLocalizationManager.Get.Translate((result.IsSuccessful) ? "shop_successful" : "shop_failed");

						string uiName = (result.IsSuccessful) ? "ui_popup_purchase_result" : "ui_popup_simple_okay";

						if ( result.IsSuccessful )
						{
							// Hard-currency packs show the upper-cased text in the purchase result
							// popup with the item's purchase sprite, falling back to its regular
							// atlas sprite when no purchase atlas is set.
							if ( shopItem.category == ShopCategory.Hard )
							{
								Dictionary<string, string> replacements = new Dictionary<string, string>();

								// Reward quantities become number substitutions for
								// shop_purchased_item, while the string replacements stay empty.
								Dictionary<string, double> substitutions = CatRewardManager.GetNumberTableFromRewards(item.Rewards);

								desc = CatLocalizationManager.Get.Translate("shop_purchased_item", replacements, substitutions);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", desc.ToUpper(), ( string.IsNullOrEmpty(shopItem.purchaseAtlasID) ) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID) );
							}
							else if ( item.Rewards.Count > 1 )
							{
								bool spawned = false;

								// On success, uiName is the purchase result layout, so
								// multi-reward items show the shop_result title and
								// shop_successful text in it.
								IUIPrototype proto = KoSingletonManager<GlobalUI>.Get.MainUI.GetPrototype(uiName);

								if ( !spawned )
								{
									KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(proto, title, desc);
								}
							}

							this.AnimateAndClose();
						}
						else
						{
							Dictionary<string, double> substitutions = new Dictionary<string, double>();

							substitutions["resultCode"] = result.resultCode;

							// The result code is padded to four digits to pick a specific key, so
							// code 12 looks up purchase_failed_code_0012. If that key is missing,
							// the unknown-code message is used, and the code is still passed as
							// the resultCode substitution.
							string translationPath = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));

							if ( !CatLocalizationManager.Get.HasKey(translationPath) )
							{
								translationPath = "purchase_failed_unknown_code";
							}

							desc = CatLocalizationManager.Get.Translate(translationPath, null, substitutions);

							if ( KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel") )
							{
								KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
							}

							KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(uiName, title, desc);
						}
					}
				}

				// The caller's callback runs after the real-money popups and before the shop
				// events and the remaining result popups. It also runs when item is null.
				if ( this.purchaseCallback != null )
				{
					this.purchaseCallback(item, purchaseLocation, result, scalar);
				}

				if ( item != null )
				{
					if ( result.IsSuccessful )
					{
						// Listeners receive the first item, the item ID, the IAP ID and the
						// currency spent.
						KoEvents.DispatchEvent("shopEntryItemPurchased", item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);

						Dictionary<string, string> replacements = new Dictionary<string, string>();

						Dictionary<string, double> substitutions = CatRewardManager.GetNumberTableFromRewards(item.Rewards);

						string resultMessage = string.Empty;

						// Single-reward items pick their message by checking, in order, for an
						// Event reward item, the RainGold category, the PrestigeBuff analytics
						// context and the PermanentBuff category. A reward that matches none of
						// these shows no popup here.
						if ( item.Rewards.Count <= 1 )
						{
							if ( item.Rewards[0].Item.ToString() == "Event" )
							{
								replacements["amount"] = CatLocalizationManager.Get.FormatNumber(item.Rewards[0].Quantity, "N0");

								resultMessage = "shop_purchased_item_event";

								resultMessage = CatLocalizationManager.Get.Translate(resultMessage, replacements, substitutions);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", resultMessage.ToUpper(), (string.IsNullOrEmpty(shopItem.purchaseAtlasID)) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("arena_title"));
							}
							else if ( item.Rewards[0].Category.ToString() == "RainGold" )
							{
								// RainGold amounts are scaled by the curve value for the current
								// location number, so a curve value of 1500 and a quantity of 2
								// shows 3000 formatted with N0.
								replacements["amount"] = CatLocalizationManager.Get.FormatNumber(KoSingletonManager<ModifierManager>.Get.GetCurveValue("RainGold", KoSingletonManager<LocationManager>.Get.LocationNumber) * item.Rewards[0].Quantity, "N0");

								resultMessage = "shop_purchased_item_soft";

								resultMessage = CatLocalizationManager.Get.Translate(resultMessage, replacements, substitutions);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", resultMessage.ToUpper(), (string.IsNullOrEmpty(shopItem.purchaseAtlasID)) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("arena_title"));
							}
							else if ( item.AnalyticsContext == "PrestigeBuff" )
							{
								resultMessage = CatLocalizationManager.Get.Translate(shopItem.descriptionLoc, replacements, substitutions);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", resultMessage.ToUpper(), (string.IsNullOrEmpty(shopItem.purchaseAtlasID)) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("arena_title"));
							}
							else if ( item.Rewards[0].Category.ToString() == "PermanentBuff" )
							{
								// The buff text key is the item ID with shop_buff_ removed, so
								// shop_buff_damage becomes damage.
								string buffKey = item.ID;

								buffKey = buffKey.Replace("shop_buff_", string.Empty);

								resultMessage = CatLocalizationManager.Get.Translate(buffKey, replacements);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", resultMessage.ToUpper(), (string.IsNullOrEmpty(shopItem.purchaseAtlasID)) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("arena_title"));
							}
						}

						this.AnimateAndClose();
					}
					else
					{
						KoEvents.DispatchEvent("shopEntryItemFailedToPurchase", item.FirstItem, item.ID);
						// Not-enough-currency results and results in the IAP-failure family show
						// no popup here. Other failures show the generic failure popup only when
						// an internet connection is reported.
						if ( result.resultCode == PurchaseResultConstants.RESULT_NOT_ENOUGH_CURRENCY || PurchaseResultConstants.AreSameResultFamily(result.resultCode, PurchaseResultConstants.RESULT_IAP_FAILED) )
						{
						}
						else
						{
							if ( KoAssetLoader.HasInternetConnectionViaSideloader )
							{
								string resultMessage = CatLocalizationManager.Get.Translate("shop_result");

								string desc2 = CatLocalizationManager.Get.Translate("shop_failed");

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", resultMessage, desc2);
							}
						}

						if ( KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel") )
						{
							KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
						}
					}
				}

				// This runs for every completion, including failures and a null item.
				if ( ShouldReconstructBuffsAndAbilitiesOnPurchase )
				{
					CatInventoryManager.Get.ReconstructBuffsAndAbilities();

					KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
				}
			};
		}

		private void OnEnable()
		{
			PureSingletonNoUpdate<GamePhases>.Get.Push(GamePhase.Popup, true);
		}

		private void OnDisable()
		{
			PureSingletonNoUpdate<GamePhases>.Get.Pop(true);
		}
	}
}
