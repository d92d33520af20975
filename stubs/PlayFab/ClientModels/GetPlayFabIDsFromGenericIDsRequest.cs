// Stand-in for PlayFab.ClientModels.GetPlayFabIDsFromGenericIDsRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetPlayFabIDsFromGenericIDsRequest
	{
		public List<GenericServiceId> GenericIDs;
	}
}
