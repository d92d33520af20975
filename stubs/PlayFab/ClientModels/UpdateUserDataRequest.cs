// Stand-in for PlayFab.ClientModels.UpdateUserDataRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
	}
}
