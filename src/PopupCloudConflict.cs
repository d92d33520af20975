/*
 * Shows the local save and a cloud save side by side so the player can choose one, and returns the
 * choice as a bool. OnInitialize takes the cloud save as a string dictionary in args[0]. It reads
 * local values from PlayerInfo and cloud values through a KoLoadingContext, filling a row only
 * when its label is assigned. CloseYes returns true and CloseNo returns false through returnValues
 * before closing.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupCloudConflict : UIPopupBase
{
	[Header("Local Save")]
	[SerializeField]
	private Text localRow1Text;

	[SerializeField]
	private Text localRow2Text;

	[SerializeField]
	private Text localRow3Text;

	[SerializeField]
	private Text localRow4Text;

	[SerializeField]
	private Text localTime;

	[Header("Cloud Save")]

	[SerializeField]
	private Text cloudRow1Text;

	[SerializeField]
	private Text cloudRow2Text;

	[SerializeField]
	private Text cloudRow3Text;

	[SerializeField]
	private Text cloudRow4Text;

	[SerializeField]
	private Text cloudTime;


	public override void OnInitialize(params object[] args)
	{
		base.OnInitialize(args);

		// The as cast yields null if the argument is not a string dictionary.
		Dictionary<string, string> saveData = args[0] as Dictionary<string, string>;
		KoLoadingContext koLoadingContext = new KoLoadingContext(saveData);

		//Rows refresh
		{
			if (localRow1Text != null)
			{
				localRow1Text.text = PlayerInfo.Get.seenCats.Count.ToString();
			}
			if (localRow2Text != null)
			{
				localRow2Text.text = MathTools.CreateFriendlyNumString(PlayerInfo.Get.HardCurrency);
			}
			if (localRow3Text != null)
			{
				localRow3Text.text = CatLocalizationManager.Get.Translate(PlayerInfo.Get.currentQuestInstance.Data.titleLocalizationID);
			}
			if (localRow4Text != null)
			{
				localRow4Text.text = CalcTimeStringFromMinutes(PlayerInfo.Get.totalMinutesPlayed);
			}

			if (localTime != null)
			{
				// The slashes are escaped so they print literally instead of as the culture's date
				// separator.
				localTime.text = MainGame.GameNow.ToString("yyyy\\/MM\\/dd HH:mm");
			}

			if (cloudRow1Text != null)
			{
				// Missing cloud keys fall back to defaults: an empty list shows "0", currency and
				// minutes show 0, and a missing lastTimePlayed shows the current time.
				List<ActorID> scs = koLoadingContext.LoadObject<List<ActorID>>("seenCats", new List<ActorID>());
				cloudRow1Text.text = scs.Count.ToString();
			}
			if (cloudRow2Text != null)
			{
				cloudRow2Text.text = MathTools.CreateFriendlyNumString(koLoadingContext.LoadDouble("hard currency", 0));
			}
			if (cloudRow3Text != null)
			{
				QuestData lqd = Quavarel.Managers.KoSingletonManager<CatQuestManager>.Get.GetQuestData(koLoadingContext.LoadString("currentQuestID"));
				cloudRow3Text.text = CatLocalizationManager.Get.Translate(lqd.titleLocalizationID);
			}
			if (cloudRow4Text != null)
			{
				cloudRow4Text.text = PopupCloudConflict.CalcTimeStringFromMinutes(koLoadingContext.LoadDouble("TOTAL_MINUTES_PLAYED", 0));
			}

			if (cloudTime != null)
			{
				DateTime dt = koLoadingContext.LoadDateTime("lastTimePlayed", DateTime.Now);
				cloudTime.text = dt.ToString("yyyy\\/MM\\/dd HH:mm");
			}
		}
	}

	/// <summary>
	/// Under 60 minutes, minutes are rounded up, so 12.2 gives 13. Otherwise whole days are floored
	/// and the remaining hours rounded up: 1500 gives 1 day and 1 hour, while 90 gives no day
	/// phrase and 2 hours. The day phrase is added only when days &gt; 0.
	/// </summary>
	public static string CalcTimeStringFromMinutes(double minutes)
	{
		string text = string.Empty;

		Dictionary<string, string> replacements = new Dictionary<string, string>();

		if (minutes < 60d)
		{
			replacements["mins"] = ((int)Math.Ceiling(minutes)).ToString();
			text += CatLocalizationManager.Get.Translate("num_minutes", replacements);
		}
		else
		{
			int days = (int)Math.Floor(minutes / (60 * 24));
			// The rounding up can give 24 hours; for example, 1439 minutes gives 0 days and 24
			// hours.
			int hours = (int)Math.Ceiling((minutes - (60 * 24 * days)) / 60);

			if (days > 0)
			{
				replacements["day"] = days.ToString();
				text += CatLocalizationManager.Get.Translate("stats_time_since_first", replacements) + " ";
			}

			replacements["hour"] = hours.ToString();
			text += CatLocalizationManager.Get.Translate("stats_time_since_prestige", replacements);
		}

		return text;
	}

	public void CloseYes()
	{
		Debug.Log("TRUE");
		// returnValues is set before closing so the caller receives the choice.
		returnValues = new List<object>
		{
			true
		};
		AnimateAndClose();
	}

	public void CloseNo()
	{
		Debug.Log("FALSE");
		returnValues = new List<object>
		{
			false
		};
		AnimateAndClose();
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
