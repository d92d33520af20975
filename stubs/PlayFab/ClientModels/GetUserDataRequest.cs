// Stand-in for PlayFab.ClientModels.GetUserDataRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetUserDataRequest
	{
		/// <summary>The account to read; null reads the logged-in one.</summary>
		public string PlayFabId;
		/// <summary>The keys to read; null reads them all.</summary>
		public List<string> Keys;
	}
}
