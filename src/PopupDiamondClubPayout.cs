/*
 * Shows a repeatable reward's remaining time and amounts, then closes itself after a delay.
 * OnInitialize takes the reward in args[0] and the delay in args[1], calls Refresh once and starts
 * the close coroutine. Refresh fills a numbers dictionary that the localized templates read.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupDiamondClubPayout : UIPopupBase
{
	[SerializeField]
	protected Text descriptionLabel;

	[SerializeField]
	protected Text timeLeftLabel;

	public RepeatableRewardByDate RepeatableReward{get;protected set;}

	/// <summary>
	/// args[1] is unboxed as a float, so it must be a boxed float; a boxed double or int throws
	/// InvalidCastException.
	/// </summary>
	public override void OnInitialize(params object[] args)
	{
		base.OnInitialize(args);

		//Fetch params
		RepeatableReward = args[0] as RepeatableRewardByDate;

		//Refresh
		Refresh();

		//Close automatically.
		StartCoroutine(CloseInSeconds((float)args[1]));
	}

	public void Refresh()
	{
		//Replacements
		Dictionary<string, string> replacements = null;

		//Numbers
		Dictionary<string, double> numbers = new Dictionary<string, double>();
		HashSet<string> modifiers = null;
		if(RepeatableReward != null)
		{
			// Measured from now to ExpireDate, so the values go negative once expired. Example:
			// 1.5 days left gives totalDays 1.5 and totalHours 36.
			TimeSpan remainingTime = RepeatableReward.ExpireDate - DateTime.Now;
			numbers["totalDays"] = remainingTime.TotalDays;
			numbers["totalHours"] = remainingTime.TotalHours;
			numbers["totalMinutes"] = remainingTime.TotalMinutes;
			numbers["totalSeconds"] = remainingTime.TotalSeconds;
			for (int i = 0; i < RepeatableReward.Content.Length; ++i)
			{
				numbers["amount" + i.ToString()] = RepeatableReward.Content[i].Quantity;
			}
		}

		//Labels.
		if (descriptionLabel)
		{
			// replacements and modifiers are passed as null; only the numbers dictionary carries
			// values.
			descriptionLabel.text = KoLocalizationManager.Get.Translate("diamondclub_desc", replacements, numbers, modifiers);
		}
		if (timeLeftLabel)
		{
			timeLeftLabel.text = KoLocalizationManager.Get.Translate("diamondclub_timeleft", replacements, numbers, modifiers);
		}
	}

	protected IEnumerator CloseInSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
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
