// Stand-in for PlayFab.ClientModels.GetPlayFabIDsFromGenericIDsResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetPlayFabIDsFromGenericIDsResult
	{
		public List<GenericPlayFabIdPair> Data;
	}
}
