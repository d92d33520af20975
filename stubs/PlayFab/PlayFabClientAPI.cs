// Stand-in for PlayFab.PlayFabClientAPI (PlayFab client SDK): each call is answered by the
// in-process backend (PlayFabBackend) and its callback runs before the call returns.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		#region Log-in
		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Login(store => PlayFabBackend.Find(store, a => a.CustomId == request.CustomId), request.CreateAccount == true,
				account => account.CustomId = request.CustomId, resultCallback, errorCallback);
		}

		/// <summary>The token must be one the sign-in stand-in (Facebook.Unity.FB) handed out and still holds.</summary>
		public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			string facebookId = Facebook.Unity.FacebookLocalUser.UserIdForToken(request.AccessToken);
			if (facebookId == null)
			{
				errorCallback?.Invoke(new PlayFabError(400, PlayFabErrorCode.InvalidFacebookToken, "The Facebook access token is not valid"));
				return;
			}
			Login(store => PlayFabBackend.Find(store, a => a.FacebookId == facebookId), request.CreateAccount == true,
				account => account.FacebookId = facebookId, resultCallback, errorCallback);
		}

		/// <summary>
		/// Unlike the PlayFab SDK, which throws when no TitleId is set in its settings, these
		/// log-ins ask for no title id.
		/// </summary>
		private static void Login(Func<PlayFabStore, PlayFabAccount> find, bool create, Action<PlayFabAccount> link, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<LoginResult>(false, (store, none) =>
			{
				PlayFabAccount account = find(store);
				bool newlyCreated = false;
				if (account == null)
				{
					if (!create)
					{
						return new PlayFabError(400, PlayFabErrorCode.AccountNotFound, "User not found");
					}
					account = PlayFabBackend.CreateAccount(store);
					link(account);
					newlyCreated = true;
				}
				if (account.Banned)
				{
					return new PlayFabError(400, PlayFabErrorCode.AccountBanned, "The account making this request is currently banned");
				}
				PlayFabBackend.SessionPlayFabId = account.PlayFabId;
				return new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = newlyCreated };
			}, resultCallback, errorCallback);
		}
		#endregion

		#region Accounts and generic ids
		public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<GetAccountInfoResult>(true, (store, me) =>
			{
				PlayFabAccount account;
				if (!store.Accounts.TryGetValue(request.PlayFabId ?? me.PlayFabId, out account))
				{
					return new PlayFabError(400, PlayFabErrorCode.AccountNotFound, "User not found");
				}
				return new GetAccountInfoResult
				{
					AccountInfo = new UserAccountInfo
					{
						PlayFabId = account.PlayFabId,
						Username = account.Username,
						TitleInfo = new UserTitleInfo { DisplayName = account.DisplayName }
					}
				};
			}, resultCallback, errorCallback);
		}

		public static void AddGenericID(AddGenericIDRequest request, Action<AddGenericIDResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<AddGenericIDResult>(true, (store, me) =>
			{
				if (OwnerOf(store, request.GenericId) != null)
				{
					return new PlayFabError(400, PlayFabErrorCode.GenericIdAlreadyInUse, "This generic id is already linked to a player");
				}
				me.GenericIds.Add(new GenericServiceId { ServiceName = request.GenericId.ServiceName, UserId = request.GenericId.UserId });
				return new AddGenericIDResult();
			}, resultCallback, errorCallback);
		}

		/// <summary>One pair per id asked for, in order; an id no player holds gets a null PlayFabId.</summary>
		public static void GetPlayFabIDsFromGenericIDs(GetPlayFabIDsFromGenericIDsRequest request, Action<GetPlayFabIDsFromGenericIDsResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<GetPlayFabIDsFromGenericIDsResult>(true, (store, me) =>
			{
				List<GenericPlayFabIdPair> pairs = new List<GenericPlayFabIdPair>();
				foreach (GenericServiceId id in request.GenericIDs)
				{
					PlayFabAccount owner = OwnerOf(store, id);
					pairs.Add(new GenericPlayFabIdPair { GenericId = id, PlayFabId = owner != null ? owner.PlayFabId : null });
				}
				return new GetPlayFabIDsFromGenericIDsResult { Data = pairs };
			}, resultCallback, errorCallback);
		}

		private static PlayFabAccount OwnerOf(PlayFabStore store, GenericServiceId id)
		{
			return PlayFabBackend.Find(store, a => a.GenericIds.Exists(g => g.ServiceName == id.ServiceName && g.UserId == id.UserId));
		}
		#endregion

		#region Friends
		public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<GetFriendsListResult>(true, (store, me) => new GetFriendsListResult { Friends = me.Friends.ConvertAll(id => PlayFabCloudScript.ToFriendInfo(store, id)) },
				resultCallback, errorCallback);
		}

		public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<AddFriendResult>(true, (store, me) =>
			{
				if (request.FriendPlayFabId == null || !store.Accounts.ContainsKey(request.FriendPlayFabId))
				{
					return new PlayFabError(400, PlayFabErrorCode.AccountNotFound, "User not found");
				}
				if (me.Friends.Contains(request.FriendPlayFabId))
				{
					return new PlayFabError(400, PlayFabErrorCode.UsersAlreadyFriends, "The users are already friends");
				}
				me.Friends.Add(request.FriendPlayFabId);
				return new AddFriendResult();
			}, resultCallback, errorCallback);
		}

		public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<RemoveFriendResult>(true, (store, me) =>
			{
				me.Friends.Remove(request.FriendPlayFabId);
				return new RemoveFriendResult();
			}, resultCallback, errorCallback);
		}
		#endregion

		#region Data and CloudScript
		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<GetUserDataResult>(true, (store, me) =>
			{
				PlayFabAccount account;
				if (!store.Accounts.TryGetValue(request.PlayFabId ?? me.PlayFabId, out account))
				{
					return new PlayFabError(400, PlayFabErrorCode.AccountNotFound, "User not found");
				}
				Dictionary<string, UserDataRecord> data = new Dictionary<string, UserDataRecord>();
				foreach (KeyValuePair<string, UserDataRecord> pair in account.UserData)
				{
					if (request.Keys == null || request.Keys.Contains(pair.Key))
					{
						data[pair.Key] = new UserDataRecord { Value = pair.Value.Value };
					}
				}
				return new GetUserDataResult { Data = data };
			}, resultCallback, errorCallback);
		}

		/// <summary>A null value removes its key.</summary>
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<UpdateUserDataResult>(true, (store, me) =>
			{
				if (request.Data != null)
				{
					foreach (KeyValuePair<string, string> pair in request.Data)
					{
						if (pair.Value == null)
						{
							me.UserData.Remove(pair.Key);
						}
						else
						{
							me.UserData[pair.Key] = new UserDataRecord { Value = pair.Value };
						}
					}
				}
				return new UpdateUserDataResult();
			}, resultCallback, errorCallback);
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<GetTitleDataResult>(true, (store, me) =>
			{
				Dictionary<string, string> data = new Dictionary<string, string>();
				foreach (KeyValuePair<string, string> pair in store.TitleData)
				{
					if (request.Keys == null || request.Keys.Contains(pair.Key))
					{
						data[pair.Key] = pair.Value;
					}
				}
				return new GetTitleDataResult { Data = data };
			}, resultCallback, errorCallback);
		}

		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Call<ExecuteCloudScriptResult>(true, (store, me) => PlayFabCloudScript.Run(store, me, request.FunctionName, request.FunctionParameter),
				resultCallback, errorCallback);
		}
		#endregion

		/// <summary>
		/// Reads the store, runs the work as the session's account (a PlayFabError answer fails the
		/// call), writes the store back and hands the answer to the callback.
		/// </summary>
		private static void Call<TResult>(bool needsSession, Func<PlayFabStore, PlayFabAccount, object> work, Action<TResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			PlayFabStore store = PlayFabBackend.Load();
			PlayFabAccount me = null;
			// Unlike the PlayFab SDK, which throws a PlayFabException with this message when a
			// call that needs a log-in is made without one, this stub reports it through
			// errorCallback as a 401 NotAuthenticated error. If errorCallback is null, nothing is
			// reported at all.
			if (needsSession && (PlayFabBackend.SessionPlayFabId == null || !store.Accounts.TryGetValue(PlayFabBackend.SessionPlayFabId, out me)))
			{
				errorCallback?.Invoke(new PlayFabError(401, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method"));
				return;
			}

			object answer = work(store, me);
			PlayFabError error = answer as PlayFabError;
			if (error != null)
			{
				errorCallback?.Invoke(error);
				return;
			}
			PlayFabBackend.Save(store);
			resultCallback?.Invoke((TResult)answer);
		}
	}
}
