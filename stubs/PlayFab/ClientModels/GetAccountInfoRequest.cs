// Stand-in for PlayFab.ClientModels.GetAccountInfoRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class GetAccountInfoRequest
	{
		/// <summary>The account to read; null reads the logged-in one.</summary>
		public string PlayFabId;
	}
}
