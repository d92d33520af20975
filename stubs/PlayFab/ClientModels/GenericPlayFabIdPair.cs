// Stand-in for PlayFab.ClientModels.GenericPlayFabIdPair (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class GenericPlayFabIdPair
	{
		public GenericServiceId GenericId;
		public string PlayFabId;
	}
}
