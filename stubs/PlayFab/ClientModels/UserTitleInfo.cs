// Stand-in for PlayFab.ClientModels.UserTitleInfo (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class UserTitleInfo
	{
		public string DisplayName;
	}
}
