/*
 * Shows damage-per-second stats for the best roster. Refresh runs from OnInitialize and again on
 * every OnEnable. It reads unbuffed and buffed DPS from the player's roster stats, formats each
 * into an amount and a scale with FriendlyNum, and fills three stat entries through the
 * soft-currency text template. GoToQuest switches navigation to the Quests tab.
 */
using System.Collections.Generic;

using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using UnityEngine.Analytics;
using UnityEngine;

namespace Catastrophe
{
	public class WaitingStatPopup : UIPopupBase
	{
		[SerializeField]
		private StatEntry unbuffedEntry;

		[SerializeField]
		private StatEntry buffedEntry;

		[SerializeField]
		private StatEntry totalDps;

		public override void OnInitialize (object[] args)
		{
			Refresh ();
		}

		public void OnEnable ()
		{
			Refresh ();
		}

		public void GoToQuest ()
		{
			KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs ((int)NavTab.Quests);
		}

		private void Refresh ()
		{
			double unbuffedDPS, buffedDPS;
			
			var information = PlayerInfo.Get.RosterStats (PopupStats.Rosters.Best);
			// TryGetValue leaves 0 when a key is missing, so an absent stat is shown as zero.
			information.TryGetValue(PopupStats.RosterStats.UnbuffedDPS, out unbuffedDPS);
			information.TryGetValue(PopupStats.RosterStats.BuffedDPS, out buffedDPS);

			string amount = string.Empty;
			string scale = string.Empty;
			// A single formatter is reused. Each CreateString call overwrites amount and scale
			// before the next entry reads them.
			FriendlyNum number = new FriendlyNum (false);

			number.CreateString (unbuffedDPS, out amount, out scale);
			unbuffedEntry.SetInformation (
				KoSingletonManager<KoLocalizationManager>.Get.Translate ("stat_" + PopupStats.RosterStats.UnbuffedDPS.ToString()),
				KoSingletonManager<KoLocalizationManager>.Get.Translate ("main_panel_soft_currency", new Dictionary<string, string> () 
					{
						{ "amount", amount },
						{ "scale", scale },
					}
				),
				string.Empty, true);

			number.CreateString (buffedDPS, out amount, out scale);
			buffedEntry.SetInformation (
				KoSingletonManager<KoLocalizationManager>.Get.Translate ("stat_" + PopupStats.RosterStats.BuffedDPS.ToString()),
				KoSingletonManager<KoLocalizationManager>.Get.Translate ("main_panel_soft_currency", new Dictionary<string, string> () 
					{
						{ "amount", amount },
						{ "scale", scale },
					}
				),
				string.Empty, false);

			// The total entry is formatted from buffedDPS, so it shows the same number as the
			// buffed entry.
			number.CreateString (buffedDPS, out amount, out scale);
			totalDps.SetInformation (
				KoSingletonManager<KoLocalizationManager>.Get.Translate ("stat_totaldps"),
				KoSingletonManager<KoLocalizationManager>.Get.Translate ("main_panel_soft_currency", new Dictionary<string, string> () 
					{
						{ "amount", amount },
						{ "scale", scale },
					}
				),
				string.Empty, true);
		}
	}
}
