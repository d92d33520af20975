// Stand-in for PlayFab.ClientModels.LoginResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class LoginResult
	{
		public string PlayFabId;
		public bool NewlyCreated;
	}
}
