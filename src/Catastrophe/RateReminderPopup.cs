/*
 * Asks the player to rate the app with a row of stars. A star at or above the threshold counts as
 * positive and one below it counts as negative. A positive rating turns the reminder off for good,
 * sets the shown count to the configured limit, opens the rate link from static variables and
 * dispatches APP_RATED. A negative rating only suppresses the reminder for this session and opens
 * a feedback email. Starting a dialogue entity closes the popup.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Quavarel;
using Quavarel.Tabs;
using Quavarel.Utils;
using Quavarel.Audio;
using Quavarel.TabPopup;
using Quavarel.Gacha;
using Quavarel.View;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Tweaks;

namespace Catastrophe
{
	public class RateReminderPopup : UIPopupBase, IEventListener
	{
		public const string APP_RATED = "APP_RATED";

		[SerializeField]
		private List<Image> _stars;

		[SerializeField]
		private int _rateAllowThreshold = 4;

		protected override void Start ()
		{
			base.Start ();

			KoEvents.RegisterEventListener("dialogueEntityStarted", this, delegate(EventParamsInfo epi) {
				AnimateAndClose();
			});
		}

		public void StarPressed (Image star)
		{
			if (_stars.Contains (star))
			{
				int index = _stars.IndexOf (star);
				// Indices are zero-based, so with the default threshold of 4, the stars at indices
				// 3 and 4 count as Yes. A star that is not in the list is ignored.
				if (index >= (_rateAllowThreshold - 1)) {
					Yes ();
				} else {
					No ();
				}
			}
		}

		public void Close ()
		{
			KoSingletonManager<PlayerInfo>.Get.showReminderThisTime = false;
			AnimateAndClose ();
		}

		public void Yes ()
		{
			KoSingletonManager<PlayerInfo>.Get.showReminder = false;
			KoSingletonManager<PlayerInfo>.Get.showReminderThisTime = false;

			KoSingletonManager<PlayerInfo>.Get.remindersShown = KoSingletonManager<StaticVariables>.Get.GetInt ("reminderLimit");

			Application.OpenURL(KoSingletonManager<StaticVariables>.Get.GetString ("androidRateUsLink"));
			KoEvents.DispatchEvent (APP_RATED);
			AnimateAndClose();
		}

		public void No ()
		{
			// No does not close the popup. It clears the session flag and then opens the feedback
			// email.
			KoSingletonManager<PlayerInfo>.Get.showReminderThisTime = false;
			Application.OpenURL("mailto:support@tapcats.example?subject=Feedback%20Tap%20Cats");
		}

		/// <summary>
		/// Shows a yes/no popup and polls each frame until it is gone. It opens the feedback email
		/// only on Yes and closes this popup either way.
		/// </summary>
		protected IEnumerator LeaveFeedback ()
		{
			IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype ("ui_popup_simple_yesno");

			string title = CatLocalizationManager.Get.Translate ("ui_leave_feedback_title");
			string desc  = CatLocalizationManager.Get.Translate ("ui_leave_feedback_desc");

			UITHandle<UIPopupBase> handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<UIPopupBase> (prototype, title, desc);

			while (handle.isAlive) {
				yield return new WaitForEndOfFrame ();
			}

			if (handle.Entity.GetReturnValue<bool>(UIReturnFrom.Yes)) {
				Application.OpenURL("mailto:support@tapcats.example?subject=Feedback%20Tap%20Cats");
			}

			AnimateAndClose ();
		}
	}
}
