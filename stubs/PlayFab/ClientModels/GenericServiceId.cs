// Stand-in for PlayFab.ClientModels.GenericServiceId (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class GenericServiceId
	{
		public string ServiceName;
		public string UserId;
	}
}
