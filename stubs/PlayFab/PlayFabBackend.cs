// Stand-in for the PlayFab title backend (servers and CloudScript): an in-process store of accounts,
// generic ids, user data, friends and title data, kept in persistentDataPath/services/playfab.json
// (read before and written after every call, so the host may edit it between calls).
// This class is also the tests' handle on it: read an account, ban it, end the session.
using System;
using HeadlessServices;

namespace PlayFab
{
	public static class PlayFabBackend
	{
		public const string FILE_NAME = "playfab";

		/// <summary>The account this client is logged in as; null before a log-in.</summary>
		public static string SessionPlayFabId { get; internal set; }

		public static PlayFabStore Load()
		{
			return ServiceFiles.Load<PlayFabStore>(FILE_NAME);
		}

		public static void Save(PlayFabStore store)
		{
			ServiceFiles.Save(FILE_NAME, store);
		}

		#region Test controls
		/// <summary>The stored account, or null.</summary>
		public static PlayFabAccount GetAccount(string playFabId)
		{
			PlayFabAccount account;
			Load().Accounts.TryGetValue(playFabId ?? string.Empty, out account);
			return account;
		}

		public static void SetBanned(string playFabId, bool banned)
		{
			PlayFabStore store = Load();
			store.Accounts[playFabId].Banned = banned;
			Save(store);
		}

		/// <summary>Ends this client's session, as closing the app does.</summary>
		public static void EndSession()
		{
			SessionPlayFabId = null;
		}
		#endregion

		internal static PlayFabAccount CreateAccount(PlayFabStore store)
		{
			string id;
			do
			{
				id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
			} while (store.Accounts.ContainsKey(id));

			PlayFabAccount account = new PlayFabAccount { PlayFabId = id };
			store.Accounts[id] = account;
			return account;
		}

		internal static PlayFabAccount Find(PlayFabStore store, Func<PlayFabAccount, bool> match)
		{
			foreach (PlayFabAccount account in store.Accounts.Values)
			{
				if (match(account))
				{
					return account;
				}
			}
			return null;
		}
	}
}
