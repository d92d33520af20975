// Stand-in for PlayFab.ClientModels.GetFriendsListRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class GetFriendsListRequest
	{
		public bool? IncludeSteamFriends;
		public bool? IncludeFacebookFriends;
	}
}
