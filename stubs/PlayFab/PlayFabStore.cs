// Stand-in for the PlayFab title's server-side state (part of the in-process backend, see PlayFabBackend): kept in persistentDataPath/services/playfab.json.
using System.Collections.Generic;

namespace PlayFab
{
	public class PlayFabStore
	{
		public Dictionary<string, PlayFabAccount> Accounts = new Dictionary<string, PlayFabAccount>();
		/// <summary>Title data every client can read (e.g. "Compensations", "ServerMinimumVersion").</summary>
		public Dictionary<string, string> TitleData = new Dictionary<string, string>();
	}
}
