// Stand-in for PlayFab.ClientModels.GetAccountInfoResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class GetAccountInfoResult
	{
		public UserAccountInfo AccountInfo;
	}
}
