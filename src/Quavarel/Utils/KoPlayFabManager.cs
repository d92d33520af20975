using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using Quavarel.Dashboard;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;
using Quavarel.PlayFab;
using UnityEngine;

namespace Quavarel.Utils
{
    /// <summary>
    /// The framework's door to the PlayFab backend. It logs in while the game loads (Login, which a
    /// game subclass overrides), then reads the title's minimum version. The game still loads when
    /// the log-in fails; IsLoggedIn stays false.
    /// </summary>
    public class KoPlayFabManager : KoLoadableManager<KoPlayFabManager>, ILoadable
    {
        public const string LOG_CATEGORY = "PlayFab";
        public const string TITLE_DATA_MINIMUM_VERSION = "ServerMinimumVersion";
        public const string TITLE_DATA_COMPENSATIONS = "Compensations";
        public const string TITLE_DATA_REDEEM_CODES = "RedeemCodes";

        /// <summary>
        /// The client session: log-in, title data, compensations.
        /// </summary>
        public class KoClientAPI
        {
            public string PlayFabID { get; private set; }
            public bool IsLoggedIn { get { return PlayFabID != null; } }
            /// <summary>Set when the last log-in was refused because the account is banned.</summary>
            public bool IsBanned { get; private set; }

            public IEnumerator LoginWithCustomID(string customId)
            {
                bool done = false;
                PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = customId, CreateAccount = true },
                    result => { OnLoggedIn(result); done = true; },
                    error => { OnLoginFailed(error); done = true; });
                while (!done)
                {
                    yield return null;
                }
            }

            public IEnumerator LoginWithFacebook(string accessToken)
            {
                bool done = false;
                PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = accessToken, CreateAccount = true },
                    result => { OnLoggedIn(result); done = true; },
                    error => { OnLoginFailed(error); done = true; });
                while (!done)
                {
                    yield return null;
                }
            }

            /// <summary>
            /// Hands the title data value of the key to the callback; null when it is missing or
            /// the call fails.
            /// </summary>
            public IEnumerator GetTitleData(string key, Action<string> callback)
            {
                bool done = false;
                string value = null;
                PlayFabClientAPI.GetTitleData(new GetTitleDataRequest { Keys = new List<string> { key } },
                    result => { result.Data.TryGetValue(key, out value); done = true; },
                    error => { LogError("GetTitleData " + key, error); done = true; });
                while (!done)
                {
                    yield return null;
                }
                callback(value);
            }

            /// <summary>
            /// Every compensation the title data lists ("Compensations", a JSON array); an empty
            /// array when there are none or the call fails.
            /// </summary>
            public IEnumerator GetCompensations(Action<KoCompensation[]> callback)
            {
                string json = null;
                yield return GetTitleData(TITLE_DATA_COMPENSATIONS, value => json = value);
                callback(string.IsNullOrEmpty(json) ? new KoCompensation[0] : JsonConvert.DeserializeObject<KoCompensation[]>(json));
            }

            /// <summary>
            /// Every redeem code the title data lists ("RedeemCodes", a JSON array; each code is
            /// known by the hash of its formatted text only); an empty array when there are none.
            /// </summary>
            public IEnumerator GetRedeemCodes(Action<KoRedeemCodeData[]> callback)
            {
                string json = null;
                yield return GetTitleData(TITLE_DATA_REDEEM_CODES, value => json = value);
                callback(string.IsNullOrEmpty(json) ? new KoRedeemCodeData[0] : JsonConvert.DeserializeObject<KoRedeemCodeData[]>(json));
            }

            /// <summary>
            /// Asks the backend to mark the compensation claimed by this player; true only the
            /// first time, so it is given once per account.
            /// </summary>
            public IEnumerator ClaimCompensation(KoCompensation compensation, Action<bool> callback)
            {
                bool done = false;
                bool claimed = false;
                KoPlayFabManager.Get.RunCloudScript("ClaimCompensation", new Dictionary<string, uint> { { "guid", compensation.guid } },
                    result =>
                    {
                        var answer = JsonConvert.DeserializeObject<Dictionary<string, bool>>(result.FunctionResult.ToString());
                        answer.TryGetValue("claimed", out claimed);
                        done = true;
                    },
                    error => done = true);
                while (!done)
                {
                    yield return null;
                }
                callback(claimed);
            }

            private void OnLoggedIn(LoginResult result)
            {
                PlayFabID = result.PlayFabId;
                IsBanned = false;
                KoLogger.Log(LOG_CATEGORY, string.Format("[KoPlayFabManager] Logged in as {0}{1}", result.PlayFabId, result.NewlyCreated ? " (new account)" : string.Empty));
            }

            private void OnLoginFailed(PlayFabError error)
            {
                PlayFabID = null;
                IsBanned = error.Error == PlayFabErrorCode.AccountBanned;
                LogError("Login", error);
            }
        }

        public KoClientAPI ClientAPI { get; private set; } = new KoClientAPI();

        public string playfabID { get { return ClientAPI.PlayFabID; } }

        /// <summary>The title's minimum version, read after log-in; null when it has none.</summary>
        public ServerMinimumVersion MinimumVersion { get; protected set; }

        #region ILoadable

        private LoadResponse loadResponse;

        public IEnumerator BeginLoad()
        {
            yield return StartCoroutine(Login());

            if (ClientAPI.IsLoggedIn)
            {
                yield return StartCoroutine(ClientAPI.GetTitleData(TITLE_DATA_MINIMUM_VERSION, json =>
                {
                    MinimumVersion = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<ServerMinimumVersion>(json);
                }));
            }

            SetLoadResponse(true);
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        public virtual void ResetData()
        {
        }

        bool ILoadable.IsLoaded
        {
            get { return IsLoaded; }
            set { IsLoaded = value; }
        }

        #endregion

        /// <summary>
        /// Logs in with the device id; games override this with their platform's log-in.
        /// </summary>
        protected virtual IEnumerator Login()
        {
            yield return StartCoroutine(ClientAPI.LoginWithCustomID(SystemInfo.deviceUniqueIdentifier));
        }

        /// <summary>
        /// Runs a CloudScript function as this player. A function that throws reports to onError
        /// with its log, as does a failed call.
        /// </summary>
        public void RunCloudScript(string functionName, object functionParameter, Action<ExecuteCloudScriptResult> onSuccess, Action<PlayFabError> onError)
        {
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { FunctionName = functionName, FunctionParameter = functionParameter };
            PlayFabClientAPI.ExecuteCloudScript(request, result =>
            {
                if (result.Error != null)
                {
                    PlayFabError error = new PlayFabError
                    {
                        ErrorMessage = string.Format("{0}: {1}\n{2}", result.Error.Error, result.Error.Message, result.GetEncodedLog())
                    };
                    LogError(functionName, error);
                    if (onError != null)
                    {
                        onError(error);
                    }
                }
                else
                {
                    KoLogger.Debug(LOG_CATEGORY, string.Format("[KoPlayFabManager] {0} ran:\n{1}", functionName, result.GetEncodedLog()));
                    if (onSuccess != null)
                    {
                        onSuccess(result);
                    }
                }
            },
            error =>
            {
                LogError(functionName, error);
                if (onError != null)
                {
                    onError(error);
                }
            });
        }

        protected static void LogError(string call, PlayFabError error)
        {
            KoLogger.LogError(LOG_CATEGORY, string.Format("[KoPlayFabManager] {0} failed: ({1}) {2}", call, error.HttpCode, error.ErrorMessage));
        }
    }
}
