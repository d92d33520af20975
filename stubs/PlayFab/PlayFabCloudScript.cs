// Stand-in for the title's CloudScript functions on the PlayFab servers (part of the in-process
// backend, see PlayFabBackend): the functions the client calls, written in C# over the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
	public static class PlayFabCloudScript
	{
		private class Context
		{
			public PlayFabStore store;
			public PlayFabAccount currentPlayer;
			public JObject args;
			public List<LogStatement> logs;

			public PlayFabAccount Account(string key)
			{
				string id = (string)args[key];
				PlayFabAccount account;
				if (id == null || !store.Accounts.TryGetValue(id, out account))
				{
					throw new InvalidOperationException(string.Format("Player \"{0}\" ({1}) not found", id, key));
				}
				return account;
			}

			public void Log(string message)
			{
				logs.Add(new LogStatement { Level = "Info", Message = message });
			}
		}

		private static readonly Dictionary<string, Func<Context, JToken>> Functions = new Dictionary<string, Func<Context, JToken>>
		{
			{ "PullFriendRequestList", PullFriendRequestList },
			{ "SubmitFriendRequest", SubmitFriendRequest },
			{ "ApproveFriendRequest", ApproveFriendRequest },
			{ "RejectFriendRequest", RejectFriendRequest },
			{ "RemoveTwoWayFriendLink", RemoveTwoWayFriendLink },
			{ "ClaimCompensation", ClaimCompensation },
		};

		/// <summary>
		/// Runs a function as the given player. An unknown function or one that throws reports
		/// through the result's Error, as PlayFab does.
		/// </summary>
		internal static ExecuteCloudScriptResult Run(PlayFabStore store, PlayFabAccount currentPlayer, string functionName, object parameter)
		{
			ExecuteCloudScriptResult result = new ExecuteCloudScriptResult();
			Func<Context, JToken> function;
			if (functionName == null || !Functions.TryGetValue(functionName, out function))
			{
				result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + functionName + " was found to execute" };
				return result;
			}

			Context context = new Context
			{
				store = store,
				currentPlayer = currentPlayer,
				args = parameter == null ? new JObject() : JObject.FromObject(parameter),
				logs = result.Logs
			};
			try
			{
				result.FunctionResult = function(context);
			}
			catch (Exception e)
			{
				result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message };
			}
			return result;
		}

		internal static FriendInfo ToFriendInfo(PlayFabStore store, string playFabId)
		{
			PlayFabAccount account;
			store.Accounts.TryGetValue(playFabId, out account);
			return new FriendInfo
			{
				FriendPlayFabId = playFabId,
				Username = account != null ? account.Username : null,
				TitleDisplayName = account != null ? account.DisplayName : null
			};
		}

		#region Functions
		/// <summary>The players who asked to befriend the caller, as a FriendInfo list.</summary>
		private static JToken PullFriendRequestList(Context context)
		{
			return JArray.FromObject(context.currentPlayer.FriendRequests.ConvertAll(id => ToFriendInfo(context.store, id)));
		}

		/// <summary>Puts the player on the friend's request list, once; nothing if they are friends already.</summary>
		private static JToken SubmitFriendRequest(Context context)
		{
			PlayFabAccount player = context.Account("playerPlayFabId");
			PlayFabAccount friend = context.Account("friendPlayFabId");
			if (!friend.FriendRequests.Contains(player.PlayFabId) && !friend.Friends.Contains(player.PlayFabId))
			{
				friend.FriendRequests.Add(player.PlayFabId);
				context.Log(string.Format("{0} asked {1} to be friends", player.PlayFabId, friend.PlayFabId));
			}
			return null;
		}

		/// <summary>Takes the friend's request off the player's list and links the two both ways.</summary>
		private static JToken ApproveFriendRequest(Context context)
		{
			PlayFabAccount player = context.Account("playerPlayFabId");
			PlayFabAccount friend = context.Account("friendPlayFabId");
			if (!player.FriendRequests.Remove(friend.PlayFabId))
			{
				throw new InvalidOperationException(string.Format("{0} has no friend request from {1}", player.PlayFabId, friend.PlayFabId));
			}
			Link(player, friend);
			Link(friend, player);
			context.Log(string.Format("{0} and {1} are friends", player.PlayFabId, friend.PlayFabId));
			return null;
		}

		private static JToken RejectFriendRequest(Context context)
		{
			PlayFabAccount player = context.Account("playerPlayFabId");
			PlayFabAccount friend = context.Account("friendPlayFabId");
			player.FriendRequests.Remove(friend.PlayFabId);
			return null;
		}

		private static JToken RemoveTwoWayFriendLink(Context context)
		{
			PlayFabAccount player = context.Account("playerPlayFabId");
			PlayFabAccount friend = context.Account("friendPlayFabId");
			player.Friends.Remove(friend.PlayFabId);
			friend.Friends.Remove(player.PlayFabId);
			return null;
		}

		/// <summary>
		/// Marks the compensation with args.guid claimed by the caller: {"claimed": true} the first
		/// time for a guid listed in the title data "Compensations", false otherwise.
		/// </summary>
		private static JToken ClaimCompensation(Context context)
		{
			uint guid = (uint)context.args["guid"];
			string listed;
			bool exists = context.store.TitleData.TryGetValue("Compensations", out listed)
				&& JArray.Parse(listed).Children<JObject>().Any(c => (uint)c["guid"] == guid);

			string claimedJson;
			List<uint> claimed = context.currentPlayer.InternalData.TryGetValue("claimedCompensations", out claimedJson)
				? JArray.Parse(claimedJson).ToObject<List<uint>>() : new List<uint>();
			bool granted = exists && !claimed.Contains(guid);
			if (granted)
			{
				claimed.Add(guid);
				context.currentPlayer.InternalData["claimedCompensations"] = JArray.FromObject(claimed).ToString();
			}
			return new JObject(new JProperty("claimed", granted));
		}
		#endregion

		private static void Link(PlayFabAccount from, PlayFabAccount to)
		{
			if (!from.Friends.Contains(to.PlayFabId))
			{
				from.Friends.Add(to.PlayFabId);
			}
		}
	}
}
