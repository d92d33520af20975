// Stand-in for PlayFab.ClientModels.UserAccountInfo (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class UserAccountInfo
	{
		public string PlayFabId;
		public string Username;
		public UserTitleInfo TitleInfo;
	}
}
