// Stand-in for the PlayFab title's player account as the backend keeps it (part of the in-process backend, see PlayFabBackend).
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab
{
	public class PlayFabAccount
	{
		public string PlayFabId;
		public string CustomId;
		public string FacebookId;
		public string Username;
		public string DisplayName;
		/// <summary>A banned account's log-ins fail with AccountBanned.</summary>
		public bool Banned;
		/// <summary>User data (the client reads and writes it).</summary>
		public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
		/// <summary>Data only the cloud-script functions touch (e.g. claimed compensations).</summary>
		public Dictionary<string, string> InternalData = new Dictionary<string, string>();
		public List<GenericServiceId> GenericIds = new List<GenericServiceId>();
		/// <summary>Ids on this player's friend list (one-way, as PlayFab friend lists are).</summary>
		public List<string> Friends = new List<string>();
		/// <summary>Ids of players who asked to be this player's friend.</summary>
		public List<string> FriendRequests = new List<string>();
	}
}
