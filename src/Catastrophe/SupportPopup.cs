/*
 * Backs a support menu. OnInitialize shows the delete-save button only when the isSaveClearEnabled
 * static variable is set, and hides the restore button. ClickTicket builds an email body with the
 * PlayFab ID, build version and device details, writes the log content to attachment.txt in the
 * persistent data path, and opens an Android email composer with that file attached. ClickRestore
 * starts the inventory-based restore and asks the store to restore purchases. ClickClearSave
 * confirms through a yes/no popup and restarts the game on Yes.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using Quavarel;
using Quavarel.Tabs;
using Quavarel.Utils;
using Quavarel.Debugging;
using Quavarel.Audio;
using Quavarel.TabPopup;
using Quavarel.Gacha;
using Quavarel.View;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Tweaks;
using Prime31;

namespace Catastrophe
{
	public class SupportPopup : UIPopupBase
	{
		[SerializeField]
		private Button		restorePurchasesButton;

		[SerializeField]
		private Button		deleteSaveButton;

		public override void OnInitialize (object[] args)
		{
			deleteSaveButton.gameObject.SetActive (KoSingletonManager<StaticVariables>.Get.GetBool ("isSaveClearEnabled"));

			if (restorePurchasesButton) {
				restorePurchasesButton.gameObject.SetActive (false);
			}
		}

		public void ClickTicket ()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat ("\n\n-------------\n");
			// The ID is read only when the PlayFab manager singleton exists; otherwise the line
			// shows an empty string.
			sb.AppendFormat ("PID: {0}\n", KoSingletonManager<KoPlayFabManager>.Exists ? CatPlayFabManager.Get.ClientAPI.PlayFabID : string.Empty);
			sb.AppendFormat ("Version: {0}\n", BuildConstants.buildVersion.AsString);
			sb.AppendFormat ("Device Type: {0}\n", SystemInfo.deviceType);
			sb.AppendFormat ("Device OS: {0}\n", SystemInfo.operatingSystem);

			var saveContent = new StringBuilder ();
			saveContent.AppendFormat ("\n\n====LOG====\n\n{0}", KoSingletonManager<KoLogToFile>.Get.GetSaveContent ());

			// The file is overwritten on each ticket. It is written before the composer opens
			// because the composer is given its path.
			File.WriteAllText (Application.persistentDataPath + "/attachment.txt", saveContent.ToString ());

			EtceteraAndroid.showEmailComposer("support@tapcats.example", "Tap Cats - Ticket", sb.ToString(), false, Application.persistentDataPath + "/attachment.txt");
		}

		public void ClickRestore ()
		{			
			StartCoroutine (CatPurchaseManager.Get.RestorePurchasesFromInventory ());

			CatPurchaseManager.Get.IAPStore.RestorePurchases (null);
		}

		public void ClickClearSave ()
		{
			StartCoroutine (PresentClearSave ());
		}

		protected IEnumerator PresentClearSave ()
		{
			IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype ("ui_popup_simple_yesno");

			string title  = CatLocalizationManager.Get.Translate ("ui_clear_save_title");
			string desc   = CatLocalizationManager.Get.Translate ("ui_clear_save_body");
			string button = CatLocalizationManager.Get.Translate ("ui_clear_save_confirmation");

			UITHandle<UIPopupBase> handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<UIPopupBase> (prototype, title, desc, button);
			handle.Entity.gameObject.name = "ClearSavePopUp";

			// Waits each frame until the confirmation popup closes, then reads its Yes result. Any
			// other answer leaves the save untouched.
			while (handle.isAlive) {
				yield return new WaitForEndOfFrame ();
			}

			if (handle.Entity.GetReturnValue<bool> (UIReturnFrom.Yes)) {
				KoSingletonManager<MainGameBehaviour>.Get.RestartGame (true);
			}
		}
	}
}
