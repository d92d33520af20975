// Stand-in for PlayFab.ClientModels.LoginWithFacebookRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class LoginWithFacebookRequest
	{
		public string AccessToken;
		public bool? CreateAccount;
	}
}
