// Stand-in for PlayFab.ClientModels.GetFriendsListResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetFriendsListResult
	{
		public List<FriendInfo> Friends;
	}
}
