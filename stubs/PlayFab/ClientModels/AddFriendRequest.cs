// Stand-in for PlayFab.ClientModels.AddFriendRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class AddFriendRequest
	{
		public string FriendPlayFabId;
	}
}
