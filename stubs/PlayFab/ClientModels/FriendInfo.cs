// Stand-in for PlayFab.ClientModels.FriendInfo (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class FriendInfo
	{
		public string FriendPlayFabId;
		public string Username;
		public string TitleDisplayName;
	}
}
