// Stand-in for PlayFab.ClientModels.AddFriendResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class AddFriendResult
	{
	}
}
