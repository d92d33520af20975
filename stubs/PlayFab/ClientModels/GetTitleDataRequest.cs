// Stand-in for PlayFab.ClientModels.GetTitleDataRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetTitleDataRequest
	{
		/// <summary>The keys to read; null reads them all.</summary>
		public List<string> Keys;
	}
}
