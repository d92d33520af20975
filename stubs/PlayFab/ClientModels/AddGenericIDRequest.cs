// Stand-in for PlayFab.ClientModels.AddGenericIDRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class AddGenericIDRequest
	{
		public GenericServiceId GenericId;
	}
}
