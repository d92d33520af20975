// Stand-in for PlayFab.ClientModels.RemoveFriendResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class RemoveFriendResult
	{
	}
}
