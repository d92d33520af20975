using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using PlayFab;
using PlayFab.ClientModels;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Social;
using Quavarel.Utils;
using UnityEngine;

/// <summary>
/// The game's PlayFab manager and cloud save source: the player's user data on the backend,
/// downloaded after log-in into userData and written through PushSaveData/PushSaveAtPath. Logs in
/// with the signed-in social account, else with the device id.
/// </summary>
public class CatPlayFabManager : KoPlayFabManager, ICloudSource
{
	#region Constants
	public const string NEW_CLOUD_SAVE_AVAILABLE = "newCloudSaveAvailable";
	public const string UPDATE_REQUIRED_POPUP = "ui_popup_update_required";
	#endregion

	#region Member Variables
	/// <summary>
	/// The player's user data as last downloaded, with this device's pushes applied.
	/// </summary>
	public Dictionary<string, string> userData = new Dictionary<string, string>();

	/// <summary>
	/// Pushes made while logged out; they are sent after the next log-in.
	/// </summary>
	protected Dictionary<string, string> pendingPushes = new Dictionary<string, string>();
	#endregion

	public static new CatPlayFabManager Get
	{
		get { return KoSingletonManager<KoPlayFabManager>.Get as CatPlayFabManager; }
	}

	public bool IsLoggedIn
	{
		get { return ClientAPI.IsLoggedIn; }
	}

	public bool IsBanned
	{
		get { return ClientAPI.IsBanned; }
	}

	protected override void Start()
	{
		base.Start();
		StartCoroutine(PresentUpdateRequired());
	}

	#region Log-in
	protected override IEnumerator Login()
	{
		yield return StartCoroutine(PlatformSpecificLogin());
		yield return StartCoroutine(DownloadSaveData());
	}

	/// <summary>
	/// Logs in with the social sign-in's token when there is one (so the account follows the
	/// player across devices), else with the device id; then sends pushes made while logged out.
	/// </summary>
	public IEnumerator PlatformSpecificLogin()
	{
		if (KoFacebookAPI.Token != null)
		{
			yield return StartCoroutine(ClientAPI.LoginWithFacebook(KoFacebookAPI.Token.TokenString));
		}
		else
		{
			yield return StartCoroutine(ClientAPI.LoginWithCustomID(SystemInfo.deviceUniqueIdentifier));
		}

		if (IsLoggedIn && pendingPushes.Count > 0)
		{
			Dictionary<string, string> pending = pendingPushes;
			pendingPushes = new Dictionary<string, string>();
			PushSaveData(pending);
		}
	}

	/// <summary>
	/// Replaces userData with the player's user data on the backend; leaves it as it is when
	/// logged out or when the call fails.
	/// </summary>
	public IEnumerator DownloadSaveData()
	{
		if (!IsLoggedIn)
		{
			yield break;
		}

		bool done = false;
		PlayFabClientAPI.GetUserData(new GetUserDataRequest(), result =>
		{
			userData = new Dictionary<string, string>();
			foreach (KeyValuePair<string, UserDataRecord> pair in result.Data)
			{
				userData[pair.Key] = pair.Value.Value;
			}
			done = true;
		},
		error =>
		{
			LogError("GetUserData", error);
			done = true;
		});

		while (!done)
		{
			yield return null;
		}
	}
	#endregion

	#region ICloudSource
	public Dictionary<string, string> GetSaveData()
	{
		return userData;
	}

	public string GetSaveAtPath(string path)
	{
		string value;
		userData.TryGetValue(path, out value);
		return value;
	}

	public void PushSaveAtPath(string path, string value)
	{
		PushSaveData(new Dictionary<string, string> { { path, value } });
	}

	/// <summary>
	/// Writes the values (a null value removes its key) to userData and to the backend, or keeps
	/// them for the next log-in.
	/// </summary>
	public void PushSaveData(Dictionary<string, string> data)
	{
		foreach (KeyValuePair<string, string> pair in data)
		{
			if (pair.Value == null)
			{
				userData.Remove(pair.Key);
			}
			else
			{
				userData[pair.Key] = pair.Value;
			}
		}

		if (!IsLoggedIn)
		{
			foreach (KeyValuePair<string, string> pair in data)
			{
				pendingPushes[pair.Key] = pair.Value;
			}
			KoLogger.LogWarning(LOG_CATEGORY, "[CatPlayFabManager] Not logged in; the cloud save is sent after the next log-in");
			return;
		}

		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data }, null, error => LogError("UpdateUserData", error));
	}
	#endregion

	/// <summary>
	/// On coming back to the game, downloads the cloud save again; if another device changed it,
	/// sends newCloudSaveAvailable.
	/// </summary>
	protected void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus && IsLoaded && IsLoggedIn)
		{
			StartCoroutine(CheckForNewCloudSave());
		}
	}

	protected IEnumerator CheckForNewCloudSave()
	{
		Dictionary<string, string> known = new Dictionary<string, string>(userData);
		yield return StartCoroutine(DownloadSaveData());

		bool changed = known.Count != userData.Count;
		foreach (KeyValuePair<string, string> pair in userData)
		{
			string value;
			changed |= !known.TryGetValue(pair.Key, out value) || value != pair.Value;
		}
		if (changed)
		{
			KoEvents.DispatchEvent(NEW_CLOUD_SAVE_AVAILABLE);
		}
	}

	/// <summary>
	/// Once the main game is up, shows the update popup if this build is older than the title's
	/// minimum version (read while loading).
	/// </summary>
	protected IEnumerator PresentUpdateRequired()
	{
		yield return new WaitUntil(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized);
		if (MinimumVersion != null && BuildConstants.buildVersion < new Quavarel.Version(MinimumVersion.version))
		{
			GlobalUI.Get.FullscreenUI.Spawn(UPDATE_REQUIRED_POPUP, MinimumVersion);
		}
	}
}
