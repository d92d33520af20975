// Stand-in for PlayFab.ClientModels.UserDataRecord (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class UserDataRecord
	{
		public string Value;
	}
}
