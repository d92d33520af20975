// Stand-in for PlayFab.ClientModels.GetTitleDataResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetTitleDataResult
	{
		public Dictionary<string, string> Data;
	}
}
