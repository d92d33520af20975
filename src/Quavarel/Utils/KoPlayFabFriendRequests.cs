/*
 * Gives each player a short share code registered as a PlayFab generic ID under ServiceName and
 * saved in PlayerPrefs, so other players can find them by code. Loading runs Initialize as a
 * coroutine: it needs KoPlayFabManager, reads the saved code, and creates a new one when none is
 * saved or the server no longer maps the code to this player. The asynchronous callbacks report
 * through the shared loadResponse, and the coroutine polls loadResponse.loadComplete once per
 * frame until a callback sets it. Code creation retries with fresh random codes through stored
 * callbacks, so only one creation should run at a time. The rest wraps friend cloud scripts and
 * the PlayFab friends API.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Quavarel;

namespace Quavarel.Utils
{
    // REQUIRES the Generic ID Service to be set. This makes a unique PlayFab ID key system
    // that will not interfer with other services.
    public class KoPlayFabFriendRequests : KoLoadableManager<KoPlayFabFriendRequests>, ILoadable
    {
        /// <summary>
        /// Filled from PlayerPrefs during loading, and replaced by OnSuccessCallback whenever a new
        /// code is accepted.
        /// </summary>
        [Header("System generated share Id used for Friends system lookup.")]
        public string ShareId = string.Empty;

        /// <summary>
        /// Used as the generic ID service name and as the PlayerPrefs key prefix (ServiceName +
        /// "_ShareId"). Changing it means the saved code is no longer found, so a new one is
        /// created.
        /// </summary>
        [Header("GenericID requires a Service Name identifier.")]
        public string ServiceName = "QUAVAREL";

        [Header("Player's PlayFab ID")]
        public string PlayFabID;


        /// <summary>
        /// Counts retries only. With a maximum of 8, a run makes at most 9 AddGenericID calls: the
        /// first try plus 8 retries.
        /// </summary>
        private int attemptCount;
        private int attemptCountMax = 8;
        /// <summary>
        /// Holds the code currently being submitted, so the success callback can report which code
        /// was accepted.
        /// </summary>
        private string tempShareId = string.Empty;
        /// <summary>
        /// Stored per creation run. Starting another run before one finishes replaces these
        /// callbacks and resets the attempt count.
        /// </summary>
        private Action<AddGenericIDResult, string> onSuccessAction;
        private Action<PlayFabError> onFailureAction;


        #region KoLoadableManager<KoPlayFabFriendRequests> implementation

        public override int LoadPrority { get { return 10; } } 
                
        /// <summary>
        /// Finishes only when Initialize finishes, so the loader sees the final loadResponse.
        /// </summary>
        public IEnumerator BeginLoad()
        {
            yield return StartCoroutine(Initialize());
        }

        private LoadResponse loadResponse = new LoadResponse();
        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        /// <summary>
        /// loadComplete = true is the signal that ends the wait loops in Initialize, so every
        /// callback path must call this.
        /// </summary>
        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        public void ResetData()
        {

        }

        /// <summary>
        /// Maps the interface property onto the base class's IsLoaded.
        /// </summary>
        bool ILoadable.IsLoaded
        {
            get { return IsLoaded; }
            set { IsLoaded = value; }
        }
        
        #endregion


        protected List<string> FriendRequestList = new List<string>();

        //Make sure Quavarel.KoPlayFabManager.Initiatlize has been called before we use this class.
        protected virtual IEnumerator Initialize()
        {
            // Cleared first so the wait loops below wait for this run's callbacks rather than an
            // earlier result.
            loadResponse.loadComplete = false;

            // Without the manager there is no PlayFab ID, so loading ends at once as a failure.
            if (KoPlayFabManager.Get == null) {
                KoLogger.LogError("PlayFab", "[KoPlayFabFriendRequests] KoPlayFabFriendRequests requires KoPlayFabManager. KoPlayFabManager is not loaded yet.");
                SetLoadResponse(true, false, "KoPlayFabManager is not loaded yet.");
                yield break;
            }

            // Read here so later comparisons have this player's PlayFab ID.
            PlayFabID = KoPlayFabManager.Get.playfabID;

            // Returns an empty string when nothing is saved, which leads into the creation branch.
            ShareId = LoadShareId();
            if (string.IsNullOrEmpty(ShareId) == true)
            {
                CreateAndSubmitPlayShareId((AddGenericIDResult createResult, string shareId) =>
                {
                    SaveShareId(shareId);
                    SetLoadResponse(true, true);
                },
                (PlayFabError error) =>
                {
                    KoLogger.LogError("PlayFab", string.Format("[KoPlayFabFriendRequests] Error submitting new generic ID: ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
                    SetLoadResponse(true, false, "[PlayFabFriends] Error submitting new generic ID " + error.ErrorMessage);
                });
                // Waits for registration to finish; a new code needs no lookup check below.
                while (loadResponse.loadComplete == false)
                {
                    yield return new WaitForEndOfFrame();
                }
                yield break;
            }

            // A saved code exists, so the server is asked which PlayFab account it belongs to.
            GetPlayerShareId(ShareId, (GetPlayFabIDsFromGenericIDsResult result) =>
            {
                bool shouldCreateNewId = false;
                // A new code is made when the lookup returns no entry, no generic ID, an empty
                // user ID, or an account other than this player's, because in each case the saved
                // code cannot be used to find this player.
                if (result.Data.Count == 0)
                {
                    shouldCreateNewId = true;
                }
                else if (result.Data[0].GenericId == null)
                {
                    shouldCreateNewId = true;
                }
                else if (string.IsNullOrEmpty(result.Data[0].GenericId.UserId))
                {
                    shouldCreateNewId = true;
                }
                else if (result.Data[0].PlayFabId != KoPlayFabManager.Get.playfabID)
                {
                    shouldCreateNewId = true;
                }

                // Creation saves the new code only after the server accepts it, so PlayerPrefs
                // never holds a code that failed to register.
                if (shouldCreateNewId == true)
                {
                    CreateAndSubmitPlayShareId((AddGenericIDResult createResult, string shareId) =>
                    {
                        SaveShareId(shareId);
                        SetLoadResponse(true, true);
                    },
                    (PlayFabError error) =>
                    {
                        KoLogger.LogError("PlayFab", string.Format("[KoPlayFabFriendRequests] Error submitting new generic ID: ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
                        SetLoadResponse(true, false, "[KoPlayFabFriendRequests] Error submitting new generic ID " + error.ErrorMessage);
                    });
                }
                else
                {
                    SetLoadResponse(true, true);
                }
            },
            (PlayFabError error) =>
            {
                KoLogger.LogError("PlayFab", string.Format("[KoPlayFabFriendRequests] Error requesting player shareID: ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage));
                SetLoadResponse(true, false, "[KoPlayFabFriendRequests] Error requesting player shareId " + error.ErrorMessage);
            });

            // Waits until either callback path sets loadComplete.
            while (loadResponse.loadComplete == false)
            {
                yield return new WaitForEndOfFrame();
            }
            // Keeps the result reported by the callback, so callers see a failure as a failure.
            SetLoadResponse(true, loadResponse.success, loadResponse.message);
        }

        /// <summary>
        /// Runs the "PullFriendRequestList" cloud script with no arguments and deserializes its
        /// result text as a list of FriendInfo. The empty list made first is replaced on success
        /// and is never passed to a failure callback.
        /// </summary>
        public virtual void PullFriendRequestList(Action<List<FriendInfo>> onSuccess, Action<PlayFabError> onFailure)
        {
            List<FriendInfo> info = new List<FriendInfo>();
            KoPlayFabManager.Get.RunCloudScript("PullFriendRequestList", null, result =>
            {
                info = JsonConvert.DeserializeObject<List<FriendInfo>>(result.FunctionResult.ToString());
                if (onSuccess != null)
                    onSuccess.Invoke(info);
            },
            error =>
            {
                if (onFailure != null)
                    onFailure.Invoke(error);
            });
        }
                
        /// <summary>
        /// Send, reject, approve and remove all use the same two-ID cloud script call and differ
        /// only in the function name.
        /// </summary>
        public virtual void SendFriendRequestByPlayFabId(string playerPlayFabID, string friendPlayFabID, Action onSuccess, Action<PlayFabError> onFailure)
        {
            executeCloudScript("SubmitFriendRequest", playerPlayFabID, friendPlayFabID, onSuccess, onFailure);
        }
        
        public virtual void RejectFriendRequest(string playerPlayFabID, string friendPlayFabID, Action onSuccess, Action<PlayFabError> onFailure)
        {
            executeCloudScript("RejectFriendRequest", playerPlayFabID, friendPlayFabID, onSuccess, onFailure);
        }
        
        public virtual void ApproveFriendRequest(string playerPlayFabID, string friendPlayFabID, Action onSuccess, Action<PlayFabError> onFailure)
        {
            executeCloudScript("ApproveFriendRequest", playerPlayFabID, friendPlayFabID, onSuccess, onFailure);
        }
        
        public virtual void RemoveTwoWayFriendLink(string playerPlayFabID, string friendPlayFabID, Action onSuccess, Action<PlayFabError> onFailure)
        {
            executeCloudScript("RemoveTwoWayFriendLink", playerPlayFabID, friendPlayFabID, onSuccess, onFailure);
        }
        
        /// <summary>
        /// Sends both IDs under the keys "playerPlayFabId" and "friendPlayFabId". On success the
        /// script's result is discarded and only the caller's callback runs.
        /// </summary>
        private void executeCloudScript(string functionName, string playerPlayFabID, string friendPlayFabID, Action onSuccess, Action<PlayFabError> onFailure)
        {
            KoPlayFabManager.Get.RunCloudScript(functionName, new Dictionary<string, string>(){
                {"playerPlayFabId", playerPlayFabID},
                {"friendPlayFabId", friendPlayFabID}
            }, result =>
            {
                if (onSuccess != null)
                    onSuccess.Invoke();
            },
            error =>
            {
                if (onFailure != null)
                    onFailure.Invoke(error);
            });
        }

        /// <summary>
        /// Account lookup by PlayFab ID, used by SearchByShareIdFullInfo to fill in the display
        /// name and username.
        /// </summary>
        private void RequestFriendAccountInfo(string friendId, Action<GetAccountInfoResult> onSuccess, Action<PlayFabError> onFailure)
        {
            GetAccountInfoRequest request = new GetAccountInfoRequest()
            {
                PlayFabId = friendId
            };
            PlayFabClientAPI.GetAccountInfo(request, onSuccess, onFailure);
        }

        /// <summary>
        /// Sends the same request as GetPlayerShareId and returns the raw result, but subclasses
        /// can override it.
        /// </summary>
        public virtual void SearchByShareId(string shareId, Action<GetPlayFabIDsFromGenericIDsResult> onSuccess, Action<PlayFabError> onFailure)
        {
            GenericServiceId serviceId = new GenericServiceId()
            {
                ServiceName = ServiceName,
                UserId = shareId
            };

            GetPlayFabIDsFromGenericIDsRequest searchRequest = new GetPlayFabIDsFromGenericIDsRequest()
            {
                GenericIDs = new List<GenericServiceId>() { serviceId }
            };

            PlayFabClientAPI.GetPlayFabIDsFromGenericIDs(searchRequest, onSuccess, onFailure);
        }
        
        /// <summary>
        /// Chains two calls: code to PlayFab ID, then PlayFab ID to account info. Only the first
        /// match is used.
        /// </summary>
        public virtual void SearchByShareIdFullInfo(string shareId, Action<FriendInfo> onSuccess, Action<PlayFabError> onFailure)
        {
            GenericServiceId serviceId = new GenericServiceId()
            {
                ServiceName = ServiceName,
                UserId = shareId
            };

            GetPlayFabIDsFromGenericIDsRequest searchRequest = new GetPlayFabIDsFromGenericIDsRequest()
            {
                GenericIDs = new List<GenericServiceId>() { serviceId }
            };

            PlayFabClientAPI.GetPlayFabIDsFromGenericIDs(searchRequest, result =>
            {
                if (result.Data.Count > 0 && string.IsNullOrEmpty(result.Data[0].PlayFabId) == false)
                {
                    RequestFriendAccountInfo(result.Data[0].PlayFabId, (accountInfoResult) =>
                    {
                        onSuccess(new FriendInfo()
                        {
                            FriendPlayFabId = accountInfoResult.AccountInfo.PlayFabId,
                            TitleDisplayName = accountInfoResult.AccountInfo.TitleInfo.DisplayName,
                            Username = accountInfoResult.AccountInfo.Username
                        });
                    }, onFailure);
                }
                else
                {
                    // When nothing matches, a locally built PlayFabError carrying only a message
                    // is passed to onFailure, so no HTTP code is set.
                    onFailure(new PlayFabError()
                    {
                        ErrorMessage = "No user information found."
                    });
                }
            }, onFailure);
        }

        public void GetPlayerShareId(string shareId, Action<GetPlayFabIDsFromGenericIDsResult> onSuccess, Action<PlayFabError> onFailure)
        {
            GenericServiceId serviceId = new GenericServiceId()
            {
                ServiceName = ServiceName,
                UserId = shareId
            };

            GetPlayFabIDsFromGenericIDsRequest searchRequest = new GetPlayFabIDsFromGenericIDsRequest()
            {
                GenericIDs = new List<GenericServiceId>() { serviceId }
            };

            PlayFabClientAPI.GetPlayFabIDsFromGenericIDs(searchRequest, onSuccess, onFailure);
        }

        /// <summary>
        /// Stores the callbacks and resets the counter before the first attempt. The attempt
        /// callbacks read these fields later.
        /// </summary>
        public virtual void CreateAndSubmitPlayShareId(Action<AddGenericIDResult, string> onSuccess, Action<PlayFabError> onFailure)
        {
            onSuccessAction = onSuccess;
            onFailureAction = onFailure;
            attemptCount = 0;
            _createAndSubmitPlayShareIdMultAttempt();
        }
        private void _createAndSubmitPlayShareIdMultAttempt()
        {
            // Each attempt draws a new code, so any failure is retried with a different code
            // rather than the same one.
            tempShareId = GenerateShareId();
            GenericServiceId serviceId = new GenericServiceId()
            {
                ServiceName = ServiceName,
                UserId = tempShareId
            };

            AddGenericIDRequest request = new AddGenericIDRequest()
            {
                GenericId = serviceId
            };

            PlayFabClientAPI.AddGenericID(request, OnSuccessCallback, OnFailureCallback);
        }
        
        protected virtual string GenerateShareId()
        {
            // Five characters from the 31-character alphabet give 31^5 = 28,629,151 possible
            // codes.
            return GenerateRandomString(5);
        }

        public void OnSuccessCallback(AddGenericIDResult result)
        {
            // ShareId is updated before the caller's callback runs. tempShareId is cleared
            // afterwards, so the callback gets the code through its parameter.
            ShareId = tempShareId;

            if (onSuccessAction != null)
            {
                onSuccessAction.Invoke(result, tempShareId);
            }
            tempShareId = string.Empty;
        }

        public void OnFailureCallback(PlayFabError error)
        {
            KoLogger.LogError("PlayFab", string.Format("[KoPlayFabFriendRequests] Generate New ShareID failure attempt {2}. Error ({0}) \"{1}\"", error.HttpCode, error.ErrorMessage, attemptCount));
            // The retry continues while attemptCount < attemptCountMax. Only the final error
            // reaches onFailureAction; earlier errors are only logged.
            if (attemptCount < attemptCountMax)
            {
                attemptCount++;
                _createAndSubmitPlayShareIdMultAttempt();
            }
            else
            {
                if (onFailureAction != null)
                {
                    onFailureAction.Invoke(error);
                }
            }
        }

        public void GetFriendsList(Action<GetFriendsListResult> onSuccess, Action<PlayFabError> onFailure)
        {
            // Asks for PlayFab friends only, leaving out Steam and Facebook friends.
            GetFriendsListRequest request = new GetFriendsListRequest()
            {
                IncludeSteamFriends = false,
                IncludeFacebookFriends = false
            };

            PlayFabClientAPI.GetFriendsList(request, onSuccess, onFailure);
        }
        
        public void AddFriendByPlayFabId(string friendPlayFabID, Action<AddFriendResult> onSuccess, Action<PlayFabError> onFailure)
        {
            AddFriendRequest request = new AddFriendRequest()
            {
                FriendPlayFabId = friendPlayFabID
            };
            PlayFabClientAPI.AddFriend(request, onSuccess, onFailure);
        }

        public void RemoveFriendByPlayFabId(string friendPlayFabID, Action<RemoveFriendResult> onSuccess, Action<PlayFabError> onFailure)
        {
            RemoveFriendRequest request = new RemoveFriendRequest()
            {
                FriendPlayFabId = friendPlayFabID
            };
            PlayFabClientAPI.RemoveFriend(request, onSuccess, onFailure);
        }

        //Implemntation Functions (Virtuals could mean differnet implemtations save load)
        #region virtual functions

        protected virtual string LoadShareId()
        {
            // On first use the key is created from the current ShareId, which is empty unless set
            // in the inspector. An empty result makes Initialize create a new code.
            if (!PlayerPrefs.HasKey(ServiceName + "_ShareId"))
            {
                if (string.IsNullOrEmpty(ShareId))
                {
                    ShareId = string.Empty;
                }
                SaveShareId(ShareId);
            }
            return PlayerPrefs.GetString(ServiceName + "_ShareId");
        }

        protected virtual void SaveShareId(string sId)
        {
            // Stores the code under the same ServiceName-based key that LoadShareId reads.
            PlayerPrefs.SetString(ServiceName + "_ShareId", sId);
        }
        #endregion

        public static string GenerateRandomString(int length = 8)
        {
            string allowedChars = "abcdefghjkmnpqrstuvwxyz23456789"; // Removed "i", "l", "o", and "1" to eliminate visual ambiguity
            var builder = new System.Text.StringBuilder();
            for (var i = 0; i < length; i++)
            {
                // Unity's integer Range excludes the upper bound, so indexes run from 0 to 30 and
                // every allowed character can be picked.
                var randomChar = allowedChars[UnityEngine.Random.Range(0, allowedChars.Length)];
                builder.Append(randomChar);
            }
            return builder.ToString();
        }

    }


}
