// Stand-in for PlayFab.ClientModels.GetUserDataResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data;
	}
}
