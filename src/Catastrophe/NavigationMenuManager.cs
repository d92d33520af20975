/*
 * Drives a bottom tab bar where each child Button's index is a tab number: tab 0 is the home
 * screen and tab N shows the UI entity spawned from prototypes[N-1]. LoadAllTabs spawns those
 * entities and puts them to sleep. ChangeTabs requests then run one at a time through the
 * Transition coroutine, which swaps game phases, wakes the new panel, sleeps the old one and
 * restyles the selected button. A once-a-second Update tick and several event listeners keep
 * badges current for free gacha, shop cooldown, boss fight, ad availability and the free crate
 * grid. The ticker list is visible only on the default tab and is raised above a cat card popup
 * while that popup is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System;
using Quavarel.Core;

namespace Catastrophe
{
	public class NavigationMenuManager : KoSingletonManager<NavigationMenuManager>, IEventListener
	{
		/// <summary>
		/// Dispatched with the old and new tab numbers when a transition begins;
		/// TAB_TRANSITION_COMPLETE carries only the new tab, and ALL_TABS_SPAWNED has no
		/// parameters.
		/// </summary>
		public const string TAB_TRANSITION_STARTED = "TAB_TRANSITION_STARTED";
		public const string TAB_TRANSITION_COMPLETE = "TAB_TRANSITION_COMPLETE";
		public const string ALL_TABS_SPAWNED = "ALL_TABS_SPAWNED";

		public const int QUEST_TAB_NUM = 3;
		[Header("The GameObject.name of the 'selected' sprite")]
		public string SelectImageObjectName = "Braces";
		[Header("Size to expand selected button")]
		public float SelectedSize = 95f;

		[Header("Ticker List Canvas Group Component")]
		public CanvasGroup TickerGroup;

		[Header("The Button selected by Default")]
		public Button DefaultButton;

		/// <summary>
		/// Filled in Awake in hierarchy order; a button's index here is its tab number, and
		/// SelectImages and LayoutElements are parallel arrays that use the same index.
		/// </summary>
		List<Button> MenuButtons = new List<Button>();
		GameObject[] SelectImages;
		LayoutElement[] LayoutElements;
		/// <summary>
		/// Set when a Transition coroutine starts and cleared when it ends; tab change requests
		/// made in between are dropped, not queued.
		/// </summary>
		bool inTransition;
		/// <summary>
		/// Last ad readiness seen by CheckAdNotification; CheckIfAdAvailable also reads it to
		/// decide whether the ad flash pulses.
		/// </summary>
		bool mPrevAdsReady;
		/// <summary>
		/// Crate count last laid out; it starts at 0 and the computed count is at least 1, so the
		/// first CheckFreeGachaAndSetIcons call always applies a layout.
		/// </summary>
		int mPreviousCrateCount;

		[SerializeField]
		private string[] prototypes;
		[SerializeField]
		private Animator anim;
		[SerializeField]
		private GameObject notification;
		[SerializeField]
		private GameObject bossNotification;
		[SerializeField]
		private GameObject shopNotification;
		[SerializeField]
		private CanvasGroup adFlash;
		[SerializeField]
		private UnityEngine.UI.GridLayoutGroup crateGridLayout;
		[SerializeField]
		private GameObject crateEvent;
		[SerializeField]
		private GameObject cratePremium;
		[SerializeField]
		private GameObject crateMedia;
		[SerializeField]
		private GameObject cratePrestige;
		[SerializeField]
		private GameObject crateCommon;
		[SerializeField]
		private GameObject crateGift;

		/// <summary>
		/// Handles added by LoadAllTabs in prototypes order, so tabHandles[tab - 1] belongs to tab;
		/// this list must be filled before any non-zero tab is opened or hidden.
		/// </summary>
		private List<UITHandle<UIEntityBase>> tabHandles = new List<UITHandle<UIEntityBase>>();
		/// <summary>
		/// Counts down to the next once-a-second poll in Update; starting at 0 makes the first poll
		/// run on the first frame.
		/// </summary>
		private float mTaskTimer;
		/// <summary>
		/// True once the ticker has been raised during the current popup; RetriggerForeground
		/// clears it so the next loop pass raises it again.
		/// </summary>
		private bool isTickerListSetToForeground = false;
		/// <summary>
		/// 0 is the home tab; it starts there and only Transition changes it.
		/// </summary>
		public int currentTab { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			// GetComponentsInChildren skips inactive buttons, so a button inactive at Awake gets
			// no tab number and the buttons after it take lower indexes.
			MenuButtons = new List<Button>(gameObject.GetComponentsInChildren<Button>());
			SelectImages = new GameObject[MenuButtons.Count];
			LayoutElements = new LayoutElement[MenuButtons.Count];

			for (int i = 0; i < MenuButtons.Count; i++)
			{
				// Transform.Find with a plain name looks only at direct children; when none
				// matches, the slot stays null.
				var SelectImage = MenuButtons[i].gameObject.transform.Find(SelectImageObjectName);
				if (SelectImage != null)
				{
					SelectImages[i] = SelectImage.gameObject;
				}

				LayoutElements[i] = MenuButtons[i].GetComponent<LayoutElement>();
			}

			KoEvents.RegisterEventListener("k101", this, OnKTPlayChangeTab);
			KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, (EventParamsInfo epi) => { CheckFreeGachas();});
			KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, (EventParamsInfo epi) => { CheckFreeTreasure();});
			KoEvents.RegisterEventListener("EARNED_FREE_GACHA", this, (EventParamsInfo epi) => { CheckFreeGachas();});
			KoEvents.RegisterEventListener("bossFightStarted", this, (EventParamsInfo epi) => {CheckBossBattle();});
			// opened_cat_card has two listeners: one starts a foreground coroutine, the other
			// clears the foreground flag so a loop that is already running raises the ticker
			// again.
			KoEvents.RegisterEventListener("opened_cat_card", this, (EventParamsInfo epi) => {TickerListCheck();});
			KoEvents.RegisterEventListener("WELCOME_BACK_CLOSE", this, RetriggerForeground);
			KoEvents.RegisterEventListener("opened_cat_card", this, RetriggerForeground);
			// Highlights DefaultButton while currentTab is still 0.
			resetAllButtons();
			ActivateButton(DefaultButton);

			// The ad flash coroutine never exits on its own; the other two each run once after a
			// short delay.
			StartCoroutine(CheckGachasAvailable());
			StartCoroutine(CheckIfAdAvailable());
			StartCoroutine(CheckRainbowAvailable());
			if(CatDialogueManager.Get.IsCoreTutorialComplete)
			{
				CheckFreeGachaAndSetIcons();
			}
		}

		IEnumerator CheckGachasAvailable()
		{
			// Waits half a second before reading the free gacha count, then applies the same rule
			// as CheckFreeGachas.
			yield return new WaitForSeconds(0.5f);
			if (CatDialogueManager.Get.IsCoreTutorialComplete)
			{
				notification.SetActive(PlayerInfo.Get.TotalFreeGachasAvailable() > 0);
			}
			else
			{
				notification.SetActive(false);
			}
		}

		public void TickerListCheck()
		{
			StartCoroutine(BringTickerListToForeground());

		}

		private IEnumerator BringTickerListToForeground()
		{
			// Loops once per frame while the cat card popup is spawned and no dialogue runs; later
			// siblings draw over earlier ones, so being the last sibling puts the ticker on top.
			while (GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_cat_card") && !CatDialogueManager.Get.IsDialogueRunning)
			{
				if (!isTickerListSetToForeground)
				{
					TickerGroup.gameObject.transform.SetAsLastSibling();
					isTickerListSetToForeground = true;
				}
				yield return null;
			}

			// Once the popup closes or a dialogue starts, the ticker goes to the back of its
			// siblings and the flag resets for the next popup.
			isTickerListSetToForeground = false;
			TickerGroup.gameObject.transform.SetAsFirstSibling();
			yield return null;
		}

		public void RetriggerForeground(EventParamsInfo epi)
		{
			isTickerListSetToForeground = false;
		}

		public void CheckFreeTreasure()
		{
			StartCoroutine(CheckRainbowAvailable());
		}

		private IEnumerator CheckRainbowAvailable()
		{
            // If a cooldown item is available, its ID is written into the shop_cooldown data
            // before the purchase context is looked up.
            CoolDownPurchaseItem item = CatPurchaseManager.Get.GetAnAvailableCoolDownItem();
            ShopItemData data = CatPurchaseManager.Get.GetShopItemData("shop_cooldown");
            if(item != null)
            {
                data.purchaseItemID = item.ID;
            }

			ShopItemContext shopContext = PlayerInfo.Get.GetShopItemContext(data);

			// Example: a purchase at 10:00 with a 4 hour cooldown gives 14:00, so the badge shows
			// from 14:00 local time on. Availability is computed before the half-second wait and
			// is not rechecked after it.
			DateTime minTimeTillPurchase = shopContext.lastTimePurchased.AddHours(data.cooldownHours.Value);

			bool itemIsAvailable = minTimeTillPurchase <= System.DateTime.Now;

			yield return new WaitForSeconds(0.5f);

			if (itemIsAvailable && CatDialogueManager.Get.IsCoreTutorialComplete)
			{
				shopNotification.SetActive(true);
			}
			else
			{
				shopNotification.SetActive(false);
			}
		}

		/// <summary>
		/// While ads are ready, alpha moves by deltaTime each frame and bounces between 0 and 1, so
		/// each fade takes about one second. When they are not ready, it checks once a second and
		/// leaves alpha where it stopped.
		/// </summary>
		public IEnumerator CheckIfAdAvailable()
		{
			float multiplier = 1.0f;

			while (true)
			{
				if (mPrevAdsReady)
				{
					adFlash.alpha += Time.deltaTime * multiplier;
					// Clamping before flipping the sign keeps alpha in 0..1; for example, 0.98
					// plus 0.05 gives 1.03, which clamps to 1, and alpha then falls.
					if (adFlash.alpha >= 1.0f || adFlash.alpha <= 0.0f)
					{
						adFlash.alpha = Mathf.Clamp01(adFlash.alpha);
						multiplier = -multiplier;
					}
					yield return new WaitForEndOfFrame();
				}
				else
				{
					yield return new WaitForSeconds(1.0f);
				}

			}
		}

		public void CheckFreeGachas()
		{
			if (CatDialogueManager.Get.IsCoreTutorialComplete)
			{
				notification.SetActive(PlayerInfo.Get.TotalFreeGachasAvailable() > 0);
			}
			else
			{
				notification.SetActive(false);
			}
		}

		IEnumerator CheckBossNotification()
		{
			bossNotification.SetActive(true);

			// Keeps the boss badge lit, checking each frame, until the combat screen takes focus
			// or the location number stops matching the quest's end location.
			while (!GlobalUI.Get.IsCombatScreenInFocus && LocationManager.Get.LocationNumber == CatQuestManager.Get.CurrentQuest.Data.endLocation)
			{
				yield return null;
			}

			bossNotification.SetActive(false);
		}

		public void CheckBossBattle()
		{
			// The coroutine is started on KoLoader rather than on this component.
			KoLoader.Get.StartCoroutine(CheckBossNotification());
		}

		/// <summary>
		/// Relies on the button index equalling the tab number; the ticker is fully visible only
		/// when the tab's button is DefaultButton.
		/// </summary>
		void setTickerGroupAlpha(int tab)
		{
			setTickerGroupAlpha(MenuButtons[tab]);
		}

		void setTickerGroupAlpha(Button b)
		{
			if (b == DefaultButton)
			{
				TickerGroup.alpha = 1;

			}
			else
			{
				TickerGroup.alpha = 0;
			}
		}

		/// <summary>
		/// Every button gets flexible height 1 and no preferred height, so they share height
		/// evenly; ActivateButton then raises one button's preferred height to SelectedSize.
		/// </summary>
		void resetAllButtons()
		{
			for (int i = 0; i < MenuButtons.Count; i++)
			{
				SelectImages[i].SetActive(false);
				LayoutElements[i].flexibleHeight = 1f;
				LayoutElements[i].preferredHeight = 0f;
			}
		}

		void ForceRebuildLayoutAllButtons()
		{
			if (MenuButtons.Count > 0)
			{
				// Rebuilds the first button's parent RectTransform, which holds all the buttons
				// when they are siblings, so new heights take effect immediately instead of at the
				// next layout pass.
				LayoutRebuilder.ForceRebuildLayoutImmediate(MenuButtons[0].transform.parent as RectTransform);
			}
		}

		void ActivateButton(Button b)
		{
			resetAllButtons();

			// A button that is not in MenuButtons gives -1, which leaves every button reset with
			// none selected.
			int index = MenuButtons.IndexOf(b);
			if (index > -1)
			{
				SelectImages[index].SetActive(true);
				LayoutElements[index].preferredHeight = SelectedSize;
			}

			ForceRebuildLayoutAllButtons();
		}

		/// <summary>
		/// ChangeTabs, ForceChangeTabs and ChangeTabsWithoutAnim all go through ChangeTabsWithArgs
		/// and its guards.
		/// </summary>
		public void ChangeTabs(int tab)
		{
			ChangeTabsWithArgs(tab);
		}

		public void ForceChangeTabs(int tab, params object[] args)
		{
			ChangeTabsWithArgs(tab, args);
		}

		public void ChangeTabsWithArgs(int tab, params object[] args)
		{
			// A request for the current tab, or one made while a transition runs, does nothing,
			// and the caller is not told it was dropped.
			if (currentTab != tab)
			{
				if (!inTransition)
				{
					inTransition = true;

					StartCoroutine(Transition(tab, args));
				}
			}
		}

		public void ChangeTabsWithoutAnim(int tab)
		{
			ChangeTabsWithArgs(tab);
		}

		IEnumerator Transition(int tab, params object[] args)
		{
			// Both the old and new tab numbers go out before anything changes.
			KoEvents.DispatchEvent(TAB_TRANSITION_STARTED, currentTab, tab);

			if (currentTab != tab)
			{
				//hide current ui panel if applicable (e.g. hiding cats if currently in cats tab)
				GamePhases.Get.PopUntil(GamePhase.Arena, tab == 0);

				// show new screen if applicable.
				// ignore if returning back to combat.
				if (tab != 0)
				{
					// Any exception from the parse, push or handle setup is logged and the
					// transition carries on, so currentTab still becomes tab.
					try
					{
						// Example: for tab 2, prototypes[1] is parsed as a GamePhase name and
						// tabHandles[1] is woken with the caller's args.
						GamePhase phase = (GamePhase)System.Enum.Parse(typeof(GamePhase), prototypes[tab - 1]);
						GamePhases.Get.Push(phase, true);

						var handle = tabHandles[tab - 1];
						handle.Entity.transform.localPosition = Vector3.zero;
						handle.Entity.EnableCanvasGroup();
						handle.Entity.OnReInitialize(args);
					}
					catch (Exception ex)
					{
						Debug.LogError("exception occurred " + ex.ToString());
					}
					// The new panel is shown, and a frame passes, before the old one is hidden.
					yield return new WaitForEndOfFrame();
				}

				// set tickert group off if moving out of home screen
				setTickerGroupAlpha(tab);

				// hide old panel if applicable
				// ignore if currently in combat.
				if (currentTab != 0)
				{
					// Tab 0 has no handle, so leaving home hides nothing; leaving tab N sleeps and
					// hides tabHandles[N-1].
					HideTab(currentTab);
					yield return new WaitForEndOfFrame();
				}

				currentTab = tab;
			}
			inTransition = false;

			// Highlights the new button and reports the finished change with the new tab number
			// only.
			ActivateButton(MenuButtons[tab]);
			KoEvents.DispatchEvent(TAB_TRANSITION_COMPLETE, currentTab);

			yield return null;
		}

		void HideTab(int tab)
		{
			if (tab > 0)
			{
				var handle = tabHandles[tab - 1];
				handle.Entity.OnSleep();
				handle.Entity.DisableCanvasGroup();
			}
		}

		public IEnumerator LoadAllTabs()
		{
            // Spawns each prototype, records its handle in the same order and puts it to sleep,
            // one per frame.
            for (int i = 0; i < prototypes.Length; i++)
            {
                UITHandle<UIEntityBase> handle = null;
                handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(prototypes[i]);

                tabHandles.Add(handle);
                handle.Entity.OnSleep();

                yield return new WaitForEndOfFrame();
            }

            for (int i = prototypes.Length - 1; i >= 0; --i)
            {
                Transition(i);
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }

            KoEvents.DispatchEvent(ALL_TABS_SPAWNED);
		}

		IEnumerator HideAllTabs()
		{
			foreach (UITHandle<UIEntityBase> handle in tabHandles)
			{
				handle.Entity.DisableCanvasGroup();
			}

			yield return null;
		}

		void OnKTPlayChangeTab(EventParamsInfo epi)
		{
			// Parameter 0 is read as a tab index; it is ignored if it is out of range for the
			// buttons or if the UI cannot navigate away.
			int index = epi.GetParameter<int>(0);
			if (index >= 0 && index < MenuButtons.Count && GlobalUI.Exists && GlobalUI.Get.CanNavigateAway)
			{
				ChangeTabs(index);
			}
		}

		public void UdpateEverySecond()
		{
			if (CatDialogueManager.Get.IsCoreTutorialComplete)
			{
				CheckFreeGachaAndSetIcons();
			}
		}

		private void CheckFreeGachaAndSetIcons()
		{
			var order = 0;

			// Each of five crate icons shows only while its gacha type has a free box, and order
			// counts the visible ones; SetActive is called only when the state differs.
			bool hasFreeBox = PlayerInfo.Get.GetFreeGachaBoxCount("gacha_common") > 0;
			if (crateCommon.activeSelf != hasFreeBox)
			{
				crateCommon.SetActive(hasFreeBox);
			}

			if (hasFreeBox)
			{
				order++;
			}

			hasFreeBox = PlayerInfo.Get.GetFreeGachaBoxCount("gacha_premium") > 0;
			if (cratePremium.activeSelf != hasFreeBox)
			{
				cratePremium.SetActive(hasFreeBox);
			}

			if (hasFreeBox)
			{
				order++;
			}

			hasFreeBox = PlayerInfo.Get.GetFreeGachaBoxCount("gacha_prestige_uncommon") > 0;
			if (cratePrestige.activeSelf != hasFreeBox)
			{
				cratePrestige.SetActive(hasFreeBox);
			}

			if (hasFreeBox)
			{
				order++;
			}

			hasFreeBox = PlayerInfo.Get.GetFreeGachaBoxCount("gacha_box_media") > 0;
			if (crateMedia.activeSelf != hasFreeBox)
			{
				crateMedia.SetActive(hasFreeBox);
			}

			if (hasFreeBox)
			{
				order++;
			}

			hasFreeBox = PlayerInfo.Get.GetFreeGachaBoxCount("gacha_box_event") > 0;
			if (crateEvent.activeSelf != hasFreeBox)
			{
				crateEvent.SetActive(hasFreeBox);
			}

			if (hasFreeBox)
			{
				order++;
			}

			// With no free crates, one placeholder stays visible (common during a Tutorial quest,
			// otherwise event) and the count becomes 1, so order is 1 to 5 below.
			if (order == 0)
			{
				order = 1;
				if (PlayerInfo.Get.currentQuestInstance != null && PlayerInfo.Get.currentQuestInstance.Data.eventType == QuestData.QuestType.Tutorial)
				{
					if (!crateCommon.activeSelf)
					{
						crateCommon.SetActive(true);
					}
				}
				else
				{
					if (!crateEvent.activeSelf)
					{
						crateEvent.SetActive(true);
					}
				}
			}

			// The grid layout is redone only when the visible count changes, so a change of aspect
			// ratio alone does not refresh it.
			if (mPreviousCrateCount != order)
			{
				mPreviousCrateCount = order;

				// The defaults are the 16:9 and 16:10 values, which that case keeps; unknown
				// ratios log an error and also fall back to them.
				float size1 = 140;
				float size2 = 80;
				float size3 = 80;
				float size4 = 80;
				float size5 = 50;
				float size6 = 50;

				var anchor1 = TextAnchor.MiddleCenter;
				var anchor2 = TextAnchor.MiddleCenter;
				var anchor3 = TextAnchor.MiddleCenter;
				var anchor4 = TextAnchor.MiddleCenter;
				var anchor5 = TextAnchor.MiddleCenter;
				var anchor6 = TextAnchor.MiddleCenter;

				var aspectRatio = AspectRatioMover.CalcClosestAspect(0f);
				switch (aspectRatio)
				{
					case AspectRatio.Landscape_2_1:
					case AspectRatio.Landscape_37_18:
						size1 = 140;
						size2 = 80;
						size3 = 70;
						size4 = 70;
						size5 = 50;
						size6 = 40;

						anchor1 = TextAnchor.MiddleCenter;
						anchor2 = TextAnchor.MiddleCenter;
						anchor3 = TextAnchor.UpperCenter;
						anchor4 = TextAnchor.UpperCenter;
						anchor5 = TextAnchor.MiddleCenter;
						anchor6 = TextAnchor.MiddleCenter;
						break;

					case AspectRatio.Landscape_16_9:
					case AspectRatio.Landscape_16_10:
						break;

					case AspectRatio.Landscape_3_2:
					case AspectRatio.Landscape_4_3:
					case AspectRatio.Landscape_5_4:
						size1 = 140;
						size2 = 100;
						size3 = 80;
						size4 = 80;
						size5 = 70;
						size6 = 70;

						anchor1 = TextAnchor.MiddleCenter;
						anchor2 = TextAnchor.MiddleCenter;
						anchor3 = TextAnchor.MiddleCenter;
						anchor4 = TextAnchor.MiddleCenter;
						anchor5 = TextAnchor.MiddleCenter;
						anchor6 = TextAnchor.MiddleCenter;
						break;

					default:
						Debug.LogError("unhandled case " + aspectRatio);
						break;
				}

				Vector2 size = crateGridLayout.cellSize;
				TextAnchor anchor = TextAnchor.MiddleCenter;

				// Cell size and alignment come from the count: three crates get 70 by 70 cells
				// aligned upper center on a 2:1 screen, and 80 by 80 centered on 16:9.
				switch (order)
				{
					case 0: // 0 case deliberately skips default
						Debug.LogError("Unexpected case " + order);
						break;
					case 1:
						anchor = anchor1;
						size = new Vector2(size1, size1);
						break;
					case 2:
						anchor = anchor2;
						size = new Vector2(size2, size2);
						break;
					case 3:
						anchor = anchor3;
						size = new Vector2(size3, size3);
						break;
					case 4:
						anchor = anchor4;
						size = new Vector2(size4, size4);
						break;
					case 5:
						anchor = anchor5;
						size = new Vector2(size5, size5);
						break;
					case 6:
						anchor = anchor6;
						size = new Vector2(size6, size6);
						break;
					default:
						Debug.LogError("Unhandled case " + order);
						anchor = anchor6;
						size = new Vector2(size6, size6);
						break;
				}

				if (crateGridLayout.childAlignment != anchor)
				{
					crateGridLayout.childAlignment = anchor;
				}

				if (crateGridLayout.cellSize != size)
				{
					crateGridLayout.cellSize = size;
				}
			}
		}

		void CheckAdNotification()
		{
			// Ads count as ready only after the core tutorial and with a current quest; Normal
			// quests need a reward other than heal, while other quest types accept any reward.
			bool ready = CatAds.Get.IsAdReady && CatDialogueManager.Get.IsCoreTutorialComplete && CatQuestManager.Get.CurrentQuest && ((CatQuestManager.Get.CurrentQuest.Data.eventType == QuestData.QuestType.Normal && CatAds.Get.AreAnyRewardsReadyExcludingHeal) || ((CatQuestManager.Get.CurrentQuest.Data.eventType != QuestData.QuestType.Normal && CatAds.Get.AreAnyRewardsReady)));
			// The event fires only on a change, and the stored value also switches the ad flash
			// pulse on or off.
			if (mPrevAdsReady != ready)
			{
				mPrevAdsReady = ready;
				KoEvents.DispatchEvent("AD_NOTIFICATION", ready);
			}
		}

		void Update()
		{
			mTaskTimer -= Time.deltaTime;
			if (mTaskTimer <= 0.0f)
			{
				// Ad readiness and the free crate icons are polled once a second, not every frame.
				mTaskTimer = 1.0f;
				CheckAdNotification();
				UdpateEverySecond();
			}
		}

		public bool IsIDActive(string ui_ID)
		{
			// Home has no prototype, so it never matches an ID.
			if (currentTab == 0) // 0 tab is the default
			{
				return false;
			}

			// Compares only against the open tab's prototype ID, not against other spawned tabs.
			if (prototypes[currentTab - 1] == ui_ID)
			{
				return true;
			}

			return false;
		}
	}
}
