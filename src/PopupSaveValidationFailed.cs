/*
 * Yes/no popup shown when save validation fails. Its CreateTicket action gathers device details
 * and the saved log and opens the Android email composer with them. The popup holds the Popup game
 * phase while enabled.
 */
using Catastrophe;
using Quavarel.Core;
using Quavarel.UI;
using Quavarel.Managers;
using Quavarel.Debugging;
using Quavarel.Utils;
using Prime31;


using System.Text;

using System.IO;

using UnityEngine;
using UnityEngine.UI;

public class PopupSaveValidationFailed : KoSimpleYesNoPopup {

	public void CreateTicket()
	{
		StringBuilder deviceInfo = new StringBuilder();

		deviceInfo.AppendFormat("\n\n-------------\n");
		// The player ID is left empty when the manager singleton does not exist.
		deviceInfo.AppendFormat("PID: {0}\n", KoSingletonManager<KoPlayFabManager>.Exists ? CatPlayFabManager.Get.ClientAPI.PlayFabID : string.Empty);
		deviceInfo.AppendFormat("Version: {0}\n", BuildConstants.buildVersion.AsString);
		deviceInfo.AppendFormat("Device Type: {0}\n", SystemInfo.deviceType);
		deviceInfo.AppendFormat("Device OS: {0}\n", SystemInfo.operatingSystem);
		
		StringBuilder log = new StringBuilder();

		log.AppendFormat("\n\n====LOG====\n\n{0}", KoSingletonManager<KoLogToFile>.Get.GetSaveContent());

		// The log goes into a file in the persistent data path, and the same path is given to the
		// composer as the attachment, while the device details form the message body.
		File.WriteAllText(Application.persistentDataPath + "/attachment.txt", log.ToString());

		EtceteraAndroid.showEmailComposer( "support@gamestudio.example", "Tap Cats - Failed To Save", deviceInfo.ToString(), false, Application.persistentDataPath + "/attachment.txt");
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
