// Stand-in for PlayFab.ClientModels.RemoveFriendRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class RemoveFriendRequest
	{
		public string FriendPlayFabId;
	}
}
