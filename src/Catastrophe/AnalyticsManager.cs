using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;

namespace Catastrophe
{
	/// <summary>
	/// The game's analytics events (economy, quests, loyalty, cloud-save choices, UI clicks),
	/// recorded through KoAnalyticsManager. The economy events are static so that they can be sent
	/// from anywhere.
	/// </summary>
	public class AnalyticsManager : KoAnalyticsManager, IEventListener
	{
		protected override void Awake()
		{
			base.Awake();
			KoEvents.RegisterEventListener(AnalyticUINotifier.UI_CLICKED, this, OnUIClicked);
		}

		protected override void OnDestroy()
		{
			KoEvents.RemoveListener(this);
			base.OnDestroy();
		}

		#region Economy
		public static void EconomyPurchaseAttempted(string itemID, string context, CurrencyType currencyType, double cost)
		{
			LogEvent("purchase_attempted", "item", itemID, "context", context, "currency", currencyType, "cost", cost);
		}

		public static void EconomyPurchaseFailed(string itemID, string reason, CurrencyType currencyType, double cost)
		{
			LogEvent("purchase_failed", "item", itemID, "reason", reason, "currency", currencyType, "cost", cost);
		}

		public static void EconomyPurchaseSuccessful(string itemID, CurrencyType currencyType, double cost)
		{
			LogEvent("purchase_successful", "item", itemID, "currency", currencyType, "cost", cost);
		}

		/// <summary>
		/// Currency and items given to the player from the source named by context; only the
		/// values given are recorded.
		/// </summary>
		public static void EconomyReward(string context, double soft, int hard, int eventCurrency = 0, int adCurrency = 0, int tickets = 0, int shards = 0,
			string gachaBox = null, string catID = null, float boostMinutes = 0f, bool fromAd = false, bool adSucceeded = false, string questID = null)
		{
			var values = new List<object> { "context", context, "soft", soft, "hard", hard };
			AddIfGiven(values, "event", eventCurrency != 0, eventCurrency);
			AddIfGiven(values, "ad_currency", adCurrency != 0, adCurrency);
			AddIfGiven(values, "tickets", tickets != 0, tickets);
			AddIfGiven(values, "shards", shards != 0, shards);
			AddIfGiven(values, "gacha", !string.IsNullOrEmpty(gachaBox), gachaBox);
			AddIfGiven(values, "cat", catID != null, catID);
			AddIfGiven(values, "boost_minutes", boostMinutes != 0f, boostMinutes);
			AddIfGiven(values, "ad", fromAd, adSucceeded ? "succeeded" : "failed");
			AddIfGiven(values, "quest", questID != null, questID);
			LogEvent("economy_reward", values.ToArray());
		}

		private static void AddIfGiven(List<object> values, string name, bool given, object value)
		{
			if (given)
			{
				values.Add(name);
				values.Add(value);
			}
		}

		public static void QuestRewards(KoReward reward)
		{
			LogEvent("quest_reward", "category", reward.Category, "item", reward.Item, "value", reward.Value);
		}
		#endregion

		/// <summary>Records this device's developer name, when it is a developer device.</summary>
		public static void LogDevName()
		{
			if (DevName != null)
			{
				LogEvent("dev_name", "name", DevName, "duid", SystemInfo.deviceUniqueIdentifier);
			}
		}

		/// <summary>Records the player as loyal, once: the flag is kept in the save.</summary>
		public void TriggerLoyalUser()
		{
			PlayerInfo.Get.hasSentLoyaltyEvent = true;
			LogEvent("loyal_user", "minutes_played", PlayerInfo.Get.totalMinutesPlayed);
		}

		/// <summary>Records which save the player kept in a cloud conflict.</summary>
		public void FacebookSaveContext(string choice, string saveNumber)
		{
			LogEvent("cloud_save_choice", "choice", choice, "save_number", saveNumber);
		}

		private void OnUIClicked(EventParamsInfo epi)
		{
			string analyticName = epi.GetParameter<string>(0);
			GameObject clicked = epi.GetParameter<GameObject>(1);
			AnalyticUILocation location = clicked != null ? clicked.GetComponentInParent<AnalyticUILocation>() : null;
			LogEvent("ui_click", "name", analyticName, "location", location != null ? location.analyticLocation : null);
		}
	}
}
